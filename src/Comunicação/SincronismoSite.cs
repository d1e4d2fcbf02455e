/*
 * Checks whether a web page answers: ConectaSite sends one GET, records success in StatusSite,
 * reports it to the main window under "Site" and closes the response; Status returns the last
 * result.
 */
#region Using Directives
using System;
using System.Threading;
using System.Net;
using dorderen.GUI;
#endregion

namespace dorderen.Comunicação
{
    class SincronismoSite
    {
        string url;
        bool StatusSite;
        MainWin Mw;
        WebResponse myResponse;

        public SincronismoSite(string pagina, MainWin cw)
        {
            Mw = cw;
            url = pagina;
            StatusSite = false;
        }

        public void ConectaSite()
        {
            //Cria um Request
            WebRequest request = WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/x-www-form-urlencoded";
            // Timeout is in milliseconds, so the request gives up after ten seconds and lands in
            // the catch.
            request.Timeout = 10000;
            request.Credentials = CredentialCache.DefaultCredentials;

            try
            {
                //Envia o Request
                myResponse = request.GetResponse();
                StatusSite = true;
                Mw.MudaStatus("Site", true);

            }
            catch 
            {
                StatusSite = false;
                Mw.MudaStatus("Site", false);
            }
            finally
            {
                // The response is closed only on success, since a failed request obtained no new
                // response.
                if (StatusSite)
                {
                    myResponse.Close();
                    myResponse.Dispose();
                }
            }
        }
        public bool Status
        {
            get { return StatusSite; }
        }

    }
    
}
