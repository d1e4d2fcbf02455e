/*
 * Keeps the application log: gravaLog stamps a message with the current time, appends it to a
 * daily text file named after the configured path, adds it to a DataTable shown in the grid and
 * colors the row by keywords in the text. CarregaEndLog reads that path from the "log" column of
 * configuracao.xml; the constructor calls it, and LogConfWin calls it again after a save.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace dorderen.GUI
{
    class log
    {
        DataGridView dtg;
        MainWin mw;
        DataTable dt;
        private int n;
        private string Log;
        
        public log(DataGridView d, MainWin m)
        {
            dtg= d;
            mw = m;
            dt = new DataTable();
            dt.Columns.Add("Data / Hora");
            dt.Columns.Add("Descrição");
            CarregaEndLog();
        }
        public void gravaLog(string msgm, Color cor)
        {
            try
            {
                string arqlog = "";
                string data_hora = System.DateTime.Now.Day.ToString().PadLeft(2, '0') + "-" + System.DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + System.DateTime.Now.Year.ToString().PadLeft(2, '0') + " " +System.DateTime.Now.Hour.ToString().PadLeft(2, '0') + ":" + System.DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":" + System.DateTime.Now.Second.ToString().PadLeft(2, '0');
                string data_hora_log = data_hora + " " + msgm;
                // If no path was loaded, Log is null and Split throws into the outer catch, which
                // shows a message and closes both connections.
                string[] path_log = Log.Split('.');
                string data = System.DateTime.Now.Day.ToString().PadLeft(2, '0') + "-" + System.DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + System.DateTime.Now.Year.ToString().PadLeft(2, '0');
                // Replaces the last extension with the date: "C:\logs\app.txt" becomes
                // "C:\logs\app_dd-MM-yyyy.txt"; with no dot Math.Max keeps the whole name, so
                // "C:\logs\app" gives "C:\logs\app_dd-MM-yyyy.txt".
                arqlog = String.Join(".", path_log, 0, Math.Max(path_log.Length - 1, 1)) + "_" + data + ".txt";
                // Without a grid nothing is recorded, not even in the file.
                if (dtg != null)
                {
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(arqlog, true))
                        {
                            // registra log em arquivo.
                            sw.WriteLine(data_hora_log);
                        }
                        dtg.ForeColor = Color.DarkGreen;
                        // The message text overrides the given color: these keywords give DarkRed,
                        // "..." gives DarkGoldenrod, and anything else keeps the caller's color.
                        if (msgm.Contains("Erro") || msgm.Contains("Off-line") || msgm.Contains("Não") || msgm.Contains("Desconectado") )
                        {
                            cor = Color.DarkRed;
                        }else if (msgm.Contains("..."))
                        {
                            cor = Color.DarkGoldenrod;
                        }
                        dt.Rows.Add(data_hora, msgm);
                        dtg.DataSource = dt;
                        dtg.Columns[1].FillWeight = 250;
                        n = dtg.Rows.Count;
                        if (n > 0)
                        {
                            dtg.Rows[n - 1].Cells[0].Style.ForeColor = cor;
                            dtg.Rows[n - 1].Cells[1].Style.ForeColor = cor;
                            // Making the new row's cell current scrolls the grid to the latest
                            // entry.
                            dtg.CurrentCell = dtg.Rows[n - 1].Cells[0];
                        }
                        
                    }
                    catch
                    {
                        // A failure writing the file or updating the grid disposes the main
                        // window.
                        mw.Dispose();
                    }

                }
            }
            catch
            {
                MessageBox.Show("Impossível gravar o resgistro de log ou arquivo inexistente.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                mw.FecharEvverex();
                mw.FecharHttp();
            }
        }
        public void CarregaEndLog()
        {
            DataSet config = new DataSet();
            try
            {
                config.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);

            }
            catch
            {
            }
            DataTable dt_config_int = config.Tables["internet"];
            if (dt_config_int == null)
            {
                config.Tables.Add("internet");
                dt_config_int = config.Tables["internet"];
            }

            // Log is left unchanged when there is no row or no log column, so it stays null after
            // a first load without one.
            if (dt_config_int.Rows.Count > 0 && dt_config_int.Columns.Contains("log"))
            {
                Log = dt_config_int.Rows[0]["log"].ToString();
            }
        }
        public string LogAtual
        {
            get { return Log; }
        }
    }
    
}
