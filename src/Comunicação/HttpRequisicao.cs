/*
 * Runs a background loop that links a remote web page to an EvverexControl device connection. The
 * constructor reads configuracao.xml twice: conectaEVVEREX gets the device password and lerTempo
 * gets the plugin password, the poll delay and the two page addresses. It then connects the device
 * and starts ThreadExecucao. That thread fetches pending commands as XML with lerXMLSite and
 * writes each one to the device. It blocks on aguarda_resp until myRetExecute, the device reply
 * callback, fills strCmd and State and sets the event, and enviaCmdSite posts the outcome to
 * paginaReceiver. myTable holds the "internet" config table first and the site's "Comando" table
 * after a successful poll.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Threading;
using System.Data;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using dorderen;


namespace dorderen.Comunicação
{
    /// <summary>
    /// Owns the device connection and the polling thread; KillHttp is the way to end the thread.
    /// </summary>
    class HttpRequisicao
    {
        //******************************************************

        DataTable myTable;
        /// <summary>
        /// Write index into buff while a command string is turned into bytes in ThreadExecucao case
        /// 2.
        /// </summary>
        int contador = 0;

        EvverexControl myEvverex;
        /// <summary>
        /// The same object as myEvverex, seen through Comunicador so the two callbacks can be
        /// registered.
        /// </summary>
        Comunicador myComm;

        String PostEnvia;
        String PostRetorno;
        /// <summary>
        /// Manual-reset event: it stays signaled after Set until Reset, so a wait that starts after
        /// a Set returns at once. myRetExecute and Connect set it; case 0 and case 2 of
        /// ThreadExecucao wait on it.
        /// </summary>
        System.Threading.EventWaitHandle aguarda_resp;
        DataSet myconf;

        /// <summary>
        /// Key given to TRijndael in lerTempo to decrypt the senhaPlugin value.
        /// </summary>
        public static byte[] mykey = new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
	                                             0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        //******************** MY VARS ************************
        MainWin Mw;
        Thread running;

        string aux;
        string strCmd;
        /// <summary>
        /// paginaReceiver is the page that receives the POSTed replies.
        /// </summary>
        string pagina; //End. da página de leitura de dados
        string paginaReceiver;
        string senha;
        string tag;
        /*********partes da string enviada para a página ******/
        string Cod_Es;
        string User;

        HttpWebResponse myResponse;
        Stream stream;

        /// <summary>
        /// Step of the ThreadExecucao loop: 0 waits for the device, 1 polls the site, 2 sends the
        /// loaded commands.
        /// </summary>
        int status;
        int k;
        int cont;
        /// <summary>
        /// Code posted as Status for each command: 1 while pending, 2 on success, 11 to 15 for the
        /// error cases set in myRetExecute and ThreadExecucao.
        /// </summary>
        int State;

        /// <summary>
        /// Checked at the top of each pass of the thread loop; KillHttp sets it.
        /// </summary>
        bool stopExec;
        bool temCertificado;

        byte[] buff;
        char[] ch;



        //********************************************************

        /*metodo construrtor da classe,faz as chamadas dos métodos que inicializam
         o arquivo evverex*/
        public HttpRequisicao(MainWin M)
        {
            Mw = M;
            cont = 0;
            myComm = null;
            myTable = new DataTable();
            myTable.Columns.Add("ID_Comando");
            myTable.Columns.Add("Versao");
            myTable.Columns.Add("Hora");
            myTable.Columns.Add("ID_Es");
            myTable.Columns.Add("Op");
            myTable.Columns.Add("Comando");
            myTable.Columns.Add("Resposta");
            myTable.Columns.Add("Hora_Exec");
            myTable.Columns.Add("Status");

            // Created unsignaled, so case 0 of the thread blocks until the first device reply or a
            // Connect call.
            aguarda_resp = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
            aguarda_resp.Reset();
            // ServicePointManager applies this callback to every HTTPS request in the process,
            // including the later GET and POST calls.
            ServicePointManager.ServerCertificateValidationCallback = my_RemoteCertificateValidationCallback;
            // Both config reads run before the thread starts, so pagina, paginaReceiver, senha and
            // Tempo are set before the loop uses them.
            conectaEVVEREX();
            status = 0;
            lerTempo();

            running = new Thread(this.ThreadExecucao);
            running.Start();
        }//------------------ constructor

        

        /*Método utilizado para exibir uma mensagem para informar em que estado a
         * conexão está*/
        private void myCurrentStatus(string msg)
        {
            Mw.MudaTexto(msg, Color.DarkGreen);
        }
        
        /* rotina responsavel por retornar  estado da execução do comando no site
           retornar a resposta e fazer outras operações*/
        private void myRetExecute(Byte[] resposta)
        {
            int cls;
            strCmd = "";
            int k = 0;
            int j;
            // The first two bytes hold the total length, high byte first; for example, 0x00 and
            // 0x0C give 12. The result is clipped to the array size so the loops below stay in
            // range.
            int tam = resposta.Length >= 2 ? resposta[0] * 256 + resposta[1] : 0;
            if (tam > resposta.Length)
                tam = resposta.Length;
            

            if (k + 6 >= tam) MessageBox.Show("BUG!");

            // Records start at offset 6 + k. The byte at 6 + k is the length, the byte at 7 + k is
            // the type, and for types above 10 other than 255 the byte at 8 + k is the high length
            // byte.
            for (k = 0; k + 7 < tam; )
            {
                // Stops when the high length byte of a long record would lie past tam.
                if ((resposta[7 + k] > 10) && (k + 8 >= tam))
                    break;

                if ((resposta[7 + k] > 10) && (resposta[7 + k] != 255))
                    cls = resposta[k + 8] * 256 + resposta[k + 6];
                else
                    cls = resposta[k + 6];

                Byte tipo = resposta[7 + k];

                if (tipo != 0xFF)
                {
                    Mw.MudaTexto("Comando Executado com Sucesso", Color.DarkGreen);
                    State = 2;
                }
                else
                {
                    // A 0xFF type carries its result code in the next byte. For example, with byte
                    // 6 = 2, byte 7 = 0xFF, byte 8 = 0x01 and tam = 10, this shows "módulo OFF
                    // LINE", sets State 12 and advances k by 2 + 2 = 4; 4 + 7 < 10 is false, so
                    // the loop ends.
                    tipo = resposta[8 + k];
                    switch (tipo)
                    {
                        case 0:
                           
                            Mw.MudaTexto("Comando executado com sucesso", Color.DarkRed);
                            State = 2;
                            break;
                        case 1:
                           
                            Mw.MudaTexto("Erro, módulo OFF LINE", Color.DarkRed);
                            State = 12;
                            break;
                        case 2:
                            
                            Mw.MudaTexto("Comando não suportado", Color.DarkRed);
                            State = 15;
                            break;
                        case 4:
                            
                            Mw.MudaTexto("Comando no formato inválido", Color.DarkRed);
                            State = 14;
                            break;
                        case 0x10:
                           
                            Mw.MudaTexto("Conectado", Color.DarkGreen);

                            break;
                        case 0x20:
                            
                            Mw.MudaTexto("Desconectado / Senha Errada", Color.DarkRed);
                            break;
                        case 0x30:

                            Mw.MudaTexto("Impossível conectar", Color.DarkRed);
                            break;
                        case 0x50:
                            
                            Mw.MudaTexto("Ping", Color.DarkRed);
                            break;
                        default:

                            Mw.MudaTexto("Resposta desconhecida", Color.DarkRed);
                            break;
                    }
                }

                // The advance adds the header bytes to the record length: 3 for long records, 2
                // otherwise.
                if ((resposta[7 + k] > 10) && (resposta[7 + k] != 255))
                    cls = cls + 3;
                else
                    cls = cls + 2;
                k = k + cls;
            }

            // strCmd becomes the decimal values of the bytes written back to back with no
            // separator; bytes 0, 12, 255 give "012255". This is the Resposta that enviaCmdSite
            // posts.
            for (j = 0; j < tam; j++)
            {
                strCmd = strCmd+resposta[j].ToString();
            }
            
            // State is still 1 only when no record changed it, so the reply is reported as code
            // 11.
            if (State == 1)
            {
                Mw.MudaTexto("Erro, timeout de lido", Color.DarkRed);
                State = 11;
            }
            // Releases ThreadExecucao, which is waiting in case 2 for this reply (or in case 0 for
            // the first one).
            aguarda_resp.Set();
        }//-------------- myRetExecute

        /* Método responsável por ler o arquivo de configuração*/
        public void lerTempo()
        {
            // Reads the file as a stream, remembering the last element name in tag and acting on
            // the text node that follows it.
            string xmlfile = Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml";
            XmlTextReader textReader = new XmlTextReader(xmlfile);

            while (textReader.Read())
            {
                if (textReader.NodeType == XmlNodeType.Element)
                {
                    tag = textReader.Name;
                }
                if (textReader.NodeType == XmlNodeType.Text)
                {

                    if (tag == "senhaPlugin")
                    {
                        senha = textReader.Value;

                        Byte[] key = new Byte[16];
                        int i;
                        for (i = 0; i < 16; i++)
                        {
                            // Turns 32 hex characters into 16 bytes; a value shorter than 32
                            // characters makes Substring throw, and nothing here catches it.
                            key[i] = Convert.ToByte(Convert.ToInt16(senha.Substring(i * 2, 2), 16));
                        }

                        TRijndael myrij = new TRijndael(mykey);

                        myrij.AESDecode(ref key);

                        // The decrypted block is read as ASCII, and trailing NUL padding is
                        // trimmed off.
                        senha = System.Text.Encoding.ASCII.GetString(key);
                        senha = senha.TrimEnd('\0');
                    }

                    if (tag == "tempo")
                    {
                        // The configured value is scaled by 300 to give milliseconds; a tempo of
                        // 10 gives a 3000 ms pause between polls.
                        Tempo = (Convert.ToInt32(textReader.Value)*300);
                    }


                    if (tag == "pagina")
                    {
                        pagina = textReader.Value;
                    }
                    if (tag == "paginaReceiver")
                    {
                        paginaReceiver = textReader.Value;
                    }  

                }
            }
            textReader.Close();
        }//-------------- lerTempo
       
        /// <summary>
        /// Poll pause in milliseconds, used by Thread.Sleep in case 1 of ThreadExecucao.
        /// </summary>
        int Tempo;

        /*metodo publico utilizado pela form log quando o site fica fora do ar
         * e será necessário reconectar a aplicação*/
        public bool Connect()
        {
            // Sends the loop back to waiting for the device, and sets the event so a case-0 wait
            // returns at once; the result is always true.
            status = 0;
            aguarda_resp.Set();
            
            return true;
        }//----------------- connect

        protected void ThreadExecucao()
        {
            // A pass ends after one switch case, so stopExec is checked again between steps.
            while (!stopExec)
            {

                switch (status)
                {
                    //EXECUTANDO - Espera o evverex conectar
                    case 0:
                        // While the device is offline or missing, the loop rechecks every 6 s;
                        // once it is online, it waits for the first reply or a Connect call before
                        // polling.
                        if (myEvverex != null && myEvverex.Online)
                        {
                            aguarda_resp.WaitOne();    //Espera o evverex conectar
                            status++;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(6000);
                            status = 0;
                        }
                        break;
                    //EXECUTANDO - Conectado
                    case 1: //lê os comandos do XML do site
                        // lerXMLSite returns 1 when a command table was read, 0 when there is
                        // nothing to do, -1 when the request failed and -2 to finish.
                        cont = lerXMLSite();
                        
                        if (cont > 0)
                        {
                            if (myTable != null)
                            {
                                for (k = 0; k < myTable.Rows.Count; k++)
                                {
                                    DataRow r = myTable.Rows[k];
                                    // Index 7 refers to the column order of the site's Comando
                                    // table. Month, day and time parts are padded to two digits;
                                    // the four-digit year is unchanged by PadLeft(2).
                                    r[7] = DateTime.Now.Year.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0') + " " + DateTime.Now.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":" + DateTime.Now.Second.ToString().PadLeft(2, '0');
                                    State = 1;
                                }
                                Mw.MudaTexto("Comando Lido/Executando", Color.DarkGreen);
                                status++;
                            }
                            else
                            {
                                // Reached when the site XML had no Comando table; the loop waits
                                // Tempo and polls again.
                                Mw.MudaTexto("Não há informações a serem processadas", Color.DarkRed);
                                System.Threading.Thread.Sleep(Tempo);
                                status = 1;
                            }
                            
                        }
                        else if (cont == 0)
                        {
                            Mw.MudaTexto("Aguarda... Para verificar se existem mais comandos", Color.DarkGreen);
                            System.Threading.Thread.Sleep(Tempo);
                            status = 1;

                        }
                        else if (cont == -1)
                        {
                           // After a failed request it waits 30 s, asks the main window to
                           // reconnect and rereads the config, so a changed page address is picked
                           // up before the next poll.
                           Mw.MudaTexto("URL Não Encontrada", Color.DarkRed);
                           System.Threading.Thread.Sleep(30000);
                           Mw.ReconectaSite();
                           lerTempo();
                           status = 1;
                        }
                        else if (cont == -2)
                        {
                            Mw.MudaTexto("Finalizando Comunicação...", Color.DarkGreen);
                            // Stops the device and sets stopExec, so the while loop exits after
                            // this pass.
                            Kill();
                            KillHttp();
                        }

                        break;
                    //EXECUTANDO - Enviando o comando para o evverex
                    case 2: //envia os comandos lidos para o evverex
                        
                        try
                        {
                            for (int t = 0; t < myTable.Rows.Count; t++)
                            {
                                // Each row starts as pending, so the first post reports State 1
                                // together with the strCmd left from the previous reply.
                                State = 1;
                                enviaCmdSite(t);
                                contador = 0;
                                // Column 5 holds the command as pairs of decimal digits, one pair
                                // per byte: "000512" gives bytes 0, 5, 12. An odd length makes
                                // ch[i + 1] throw, which sends control to the catch below.
                                string x = myTable.Rows[t][5].ToString();

                                ch = x.ToCharArray();
                                buff = new Byte[ch.Length/2];


                                for (int i = 0; i < ch.Length; i++)
                                {
                                    aux = ch[i].ToString() + ch[i + 1].ToString();
                                    buff[contador] = Convert.ToByte(aux);
                                    contador++; i++;

                                }

                                Mw.MudaTexto("Enviando Comando para o Servidor", Color.DarkGreen);

                                // The first two bytes give the length passed to the device, high
                                // byte first: 0 and 5 give 5.
                                myEvverex.WriteCriptoBuffer(buff, buff[0]*256+buff[1]);

                                Mw.MudaTexto("Aguarda Resposta do Servidor...", Color.DarkGreen);
                                // Reset comes before the wait so an earlier Set cannot release it
                                // at once; without a reply within 30 s, the row is marked 13.
                                aguarda_resp.Reset();
                                if (!aguarda_resp.WaitOne(30000))
                                {
                                    Mw.MudaTexto("Erro, falha ao executar", Color.DarkRed);
                                    State = 13;
                                }
                                    
                                System.Threading.Thread.Sleep(300);
                                // Second post for the row, now carrying the final State and
                                // strCmd.
                                enviaCmdSite(t);
                            }//for para percorrer todas as tabelas
                                // After every row has been handled, the loop goes back to polling.
                                status = 1;
                        }
                        catch
                        {
                            // Any exception (bad command string, failed POST) skips the remaining
                            // rows and returns to polling.
                            Mw.MudaTexto("Falha ao Executar e devolver a resposta para servidor", Color.DarkRed);
                            status = 1;
                        }

                        break;
                }//---------- Switch

            }//-------------- While

        }//------------ ThreadExecucao

        /*Método responsável por enviar a resposta dos comandos executados
         * para o site com o intuito de exibir na tabela Site_Comando e os que
         * finalizaram a execução ser removida na tabela Comando*/
        
        public void enviaCmdSite(int t)
        {
            // Each call opens a new POST to paginaReceiver; WebRequest errors are not caught here,
            // so they reach the catch in ThreadExecucao case 2.
            HttpWebRequest myRequisicao = (HttpWebRequest)WebRequest.Create(paginaReceiver);   
            myRequisicao.ContentType = "application/x-www-form-urlencoded";

            Mw.MudaTexto("Preparando dados para envio", Color.DarkGreen);

            //setar os valores da string para ser enviado por POST para a página
            PostEnvia = "ID_Comando=" + myTable.Rows[t][0].ToString() + "&Resposta=" + strCmd.ToString() + "&Hora_Exec=" + myTable.Rows[t][7].ToString()
                + "&Status=" + State.ToString();

            myRequisicao.Method = "POST";
            
            Mw.MudaTexto("Codificando a string de dados", Color.DarkGreen);
            // Encoded with Windows-1252, and ContentLength is set from the byte count, not the
            // character count.
            byte[] byteArray = Encoding.GetEncoding(1252).GetBytes(PostEnvia);
            
            myRequisicao.ContentLength = byteArray.Length;

            Stream newStream = myRequisicao.GetRequestStream();

            Mw.MudaTexto("Enviando os dados para o fluxo de solicitação", Color.DarkGreen);
            newStream.Write(byteArray, 0, byteArray.Length);
            Mw.MudaTexto("Fecha a comunicação dos dados", Color.DarkGreen);
            newStream.Close();

            // Waits for the server to accept the POST; the response body is not read.
            HttpWebResponse myResponse = (HttpWebResponse)myRequisicao.GetResponse();

            
        }//----------------- enviaCmdSite

        /*
         * metodo que le o site e busca os dados que serão enviados pra nossa aplicação
         * gera um xml e salva em um dataset somente os comandos que contenham os campos
         * Versao == 0 e Status == 0
         */
        int lerXMLSite()
        {
            int retorno=0;
            //preparando a senha para comparar no site
            Mw.MudaTexto("Preparando Senha do EVVEREX plugin.", Color.DarkGreen);
            // Needs senha from lerTempo with at least five characters; this part comes before the
            // try below.
            Cod_Es = senha.Substring(0, 5);
            User = "plugin_"+Cod_Es+"@contas.example";

            PostRetorno = "?user=" + User + "&senha=" + senha + "&cod_es=" + Cod_Es;

            HttpWebRequest myRequisicao = (HttpWebRequest)WebRequest.Create(pagina + PostRetorno);
            
            myRequisicao.ContentType = "application/x-www-form-urlencoded";

            myRequisicao.Method = "GET";
            // habilitar se a página requisitada solicita a conexão de cliente-servidor
            myRequisicao.KeepAlive = false;
            // habilitar se a página está lenta e precisa responder rápido
            myRequisicao.ServicePoint.ConnectionLimit = 50000;
            //habilitar se a página está no ar e precisa de tempo para conectar
            myRequisicao.Timeout = 10000;
            // Sends the credentials of the current Windows user if the server asks for them.
            myRequisicao.Credentials = CredentialCache.DefaultCredentials;

            Mw.MudaTexto("Acessando o site www.portal.example", Color.DarkGreen);
            

            try
            {
                // Set before GetResponse; the certificate callback also sets it to true during the
                // TLS handshake.
                temCertificado = true;
                using (myResponse = (HttpWebResponse)myRequisicao.GetResponse())
                {
                    
                    // A response with a Content-Length of exactly 17 is taken as the site's answer
                    // for a wrong plugin password, and the method returns 0.
                    if (myResponse.ContentLength == 17)
                    {
                       
                        Mw.MudaTexto("Senha do EVVEREX plugin Inválida!", Color.DarkRed);
                        myResponse.Dispose();
                        myResponse.Close();
                    }
                    else
                    {
                        if (temCertificado == false)
                        {
                            Mw.MudaTexto("Este site não contém certificado de autenticação.", Color.DarkRed);
                            Mw.MudaTexto("Fecha a conexão com o site", Color.DarkGreen);
                            myResponse.Dispose();
                            myResponse.Close();
                            retorno = -2;
                        }
                       
                        else
                        {
                            stream = myResponse.GetResponseStream();
                            DataSet dsSite = new DataSet();
                            try
                            {
                                XmlReaderSettings settings = new XmlReaderSettings();
                                // DTDs are prohibited and no resolver is set, so the site XML
                                // cannot pull in external entities.
                                settings.DtdProcessing = DtdProcessing.Prohibit;
                                settings.XmlResolver = null;
                                dsSite.ReadXml(XmlReader.Create(stream, settings));
                                Mw.MudaTexto("Lendo os valores da site", Color.DarkGreen);

                                // Replaces myTable with the site's table; this is null if the XML
                                // had no Comando element, and ThreadExecucao checks for that.
                                myTable = dsSite.Tables["Comando"];
                                retorno = 1;
                            }

                            catch
                            {
                                Mw.MudaTexto("Houve Alguma Falha ao Executar esta XML", Color.DarkRed);
                                // An unreadable XML counts as "no commands", so the loop waits
                                // Tempo and polls again.
                                retorno = 0;
                            }

                            finally
                            {
                                 Mw.MudaTexto("Fecha a conexão com o site", Color.DarkGreen);
                                


                                 myResponse.Dispose();
                                 myResponse.Close();
                                 stream.Close();
                               

                            }
                        }
                    }
                   
                }
             
            }
            catch
            {
                // Any request failure, such as a timeout after 10 s, a name error or a certificate
                // rejected by the callback, gives -1.
                retorno = -1;
            }
            
             return retorno;
     }//----------------- lerXMLsite

        bool retorno;
        /// <summary>
        /// Accepts the server certificate only when there are no SSL policy errors and the subject
        /// contains the expected issuer label, starts with the expected wildcard CN and ends with
        /// the expected postal code and country.
        /// </summary>
        bool my_RemoteCertificateValidationCallback(object sender, X509Certificate certificate,X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            temCertificado = true;
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                Mw.MudaTexto("Certificado deste site contem erros.", Color.DarkRed);
                retorno = false;
            }
                

            if (certificate.Subject.Contains("Comodo PremiumSSL Wildcard"))
            {
                if (!(certificate.Subject.StartsWith("CN=*.websiteseguro.com") &&
                   certificate.Subject.EndsWith("PostalCode=04543-900, C=BR")))
                {
                   
                    retorno = false;
                    Mw.MudaTexto("Certificado inválido.", Color.DarkRed);
                }
                else
                {
                    // Even with a matching subject, any policy error rejects the certificate.
                    retorno = sslPolicyErrors == SslPolicyErrors.None;
                }
               
            }
            else
            {
                
                 retorno = false;
                 Mw.MudaTexto("Certificado inválido.", Color.DarkRed);
               
            }

            return retorno;
        }//------------ my_RemoteCertificateValidationCallback
        
        //estes metodos servem para finalizar as conexões
        public void Kill()
        {
            if (myEvverex != null)
                myEvverex.Kill();
        }

        public void KillHttp()
        {
            // The thread leaves its loop at the next check of stopExec.
            stopExec = true; // fim da thread do log
            if (myTable != null)
                k =  myTable.Rows.Count + 1;

            if (myResponse != null)
            {
                myResponse.Dispose();
                myResponse.Close();
                if (stream != null)
                    stream.Close();
            }

        }//--------------- KillHttp


        /* metodo responsavel por fazer as operações e uma conexão mais segura com o servidor Evverex*/
        public void conectaEVVEREX()
        {

            myconf = new DataSet();
            try
            {
                // The schema is inferred from the file; read errors are swallowed, and the
                // null-table branch below reports them.
                myconf.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) +
                   "\\configuracao.xml",
                   XmlReadMode.InferSchema);
            }
            catch
            {
            }

            myTable = myconf.Tables["internet"];
            if (myTable != null)
            {
                if (myTable.Rows.Count > 0)
                {
                    // This local senha hides the field; the value must be exactly 32 hex
                    // characters, otherwise the device gets an empty password.
                    string senha = myTable.Rows[0]["senha"].ToString();
                    if (senha.Length != 32)
                        senha = "";
                    else
                    {
                        Byte[] key = new Byte[16];
                        for (int i = 0; i < 16; i++)
                        {
                            key[i] = Convert.ToByte(Convert.ToInt16(senha.Substring(i * 2, 2), 16));
                        }

                        //mykey instanciado na form internetWin
                        TRijndael myrij = new TRijndael(GUI.InternetWin.mykey);
                        // Uses InternetWin's key, not this class's mykey, and trailing NULs are
                        // not trimmed here.
                        myrij.AESDecode(ref key);
                        senha = System.Text.Encoding.ASCII.GetString(key);
                    }

                    myEvverex = new EvverexControl(this, Mw);

                    myEvverex.setConnectionInfo(senha);

                    myComm = myEvverex;
                    // Registers the status-text and reply callbacks; replies reach myRetExecute,
                    // which drives the thread's waits.
                    myComm.setCurrentStatus(new CurrentStatus(myCurrentStatus));
                    myComm.setRetExecute(new RetExecute(myRetExecute));
                }
            }
            else if (myTable == null)
            {
                MessageBox.Show("Falha na leitura do arquivo de configuração.",
                    "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Mw.MudaTexto("Falha na leitura do arquivo de configuração", Color.DarkRed);
            }

            // myComm is set only when the internet table had a row, so without one no connection
            // is tried.
            if (myComm != null)
            {
                Mw.MudaTexto("Conectando...", Color.DarkGreen);
                myEvverex.Connect();
            }

        }//-----------conectaEVVEREX

        public void Reconectar()
        {
            // Does nothing when no device was created from the config.
            if (myEvverex == null) return;
            myEvverex.Disconnect();
            myEvverex.Connect();
        }


        /* propriedades para termos acesso ao último status salvo em nossa
         * classe de evverex e http*/
        public bool StatusEvverex
        {
            get { return myEvverex.Online; }
        }//-------- StatusEvverex

        public bool StatusSite// estado da conexão
        {
            
            // cont is 0 before the first poll, so this is true until a poll fails with -1 or ends
            // with -2.
            get { return cont >= 0; } // a última leitura do site respondeu
        }//----------- StatusSite


    }//------------------------------------------------ HttpRequisicao
}//---------------------------------------------- namespace
