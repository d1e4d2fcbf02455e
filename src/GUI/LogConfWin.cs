/*
 * A tab page for editing the log file path kept in the "log" column of the first "internet" row in
 * configuracao.xml beside the executable. It fills the text box from that file when built. Gravar
 * writes the value back only if its directory exists, logs the change and, for a name ending in
 * .txt, asks the shared log object to reload its path.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.IO;

#endregion


namespace dorderen.GUI
{
    class LogConfWin : TabPage
    {
        Label lbl_tit_Log;
        TextBox txt_log;
        GroupBox group_01;
        Panel panel1;
        PictureBox pct_logo;
        Button btn_gravar;
        MainWin Mw;
        log Log;
        private string newLog;
       
        public LogConfWin(MainWin m, log l)
        {
            Log = l;
            Mw = m;
            desenhaPage();
        }

        /// <summary>
        /// Builds every control by hand, then preloads the text box from the config file.
        /// </summary>
        private void desenhaPage()
        {
            Location = new System.Drawing.Point(4, 22);
            Name = "LogConfWin";
            Padding = new Padding(3);
            Size = new System.Drawing.Size(489, 299);
            TabIndex = 0;
            Text = "Arquivo de Log";
            UseVisualStyleBackColor = true;

            lbl_tit_Log = new Label();
            lbl_tit_Log.AutoSize = true;
            lbl_tit_Log.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            lbl_tit_Log.Location = new Point(173, 6);
            lbl_tit_Log.Name = "lbl_tit_Log";
            lbl_tit_Log.Size = new Size(120, 16);
            lbl_tit_Log.TabIndex = 1;
            lbl_tit_Log.Text = "Configuração de Log";
            Controls.Add(lbl_tit_Log);

            txt_log = new TextBox();
            txt_log.Location = new Point(24, 18);
            // Caps the typed path at 100 characters.
            txt_log.MaxLength = 100;
            txt_log.Name = "txt_log";
            txt_log.Size = new Size(230, 20);
            txt_log.TabIndex = 0;
           
            group_01 = new GroupBox();
            group_01.Controls.Add(txt_log);
            group_01.ForeColor = Color.Black;
            group_01.Location = new Point(13, 61);
            group_01.Name = "group_01";
            group_01.Size = new Size(280, 48);
            group_01.TabIndex = 3;
            group_01.TabStop = false;
            group_01.Text = "Arquivo Log";
            Controls.Add(group_01);
           
            btn_gravar = new Button();
            btn_gravar.BackColor = Color.White;
            btn_gravar.FlatStyle = FlatStyle.Popup;
            btn_gravar.Font = new Font("Arial", 8.25F);
            btn_gravar.ForeColor = Color.Black;
            btn_gravar.Image = global::dorderen.Properties.Resources.gravar_16;
            btn_gravar.ImageAlign = ContentAlignment.MiddleLeft;
            btn_gravar.Location = new Point(13, 266);
            btn_gravar.Name = "btn_gravar";
            btn_gravar.Size = new Size(75, 23);
            btn_gravar.TabIndex = 7;
            btn_gravar.Text = "      Gravar";
            btn_gravar.UseVisualStyleBackColor = false;
            btn_gravar.Click += new EventHandler(btn_gravar_Click);
            Controls.Add(btn_gravar);

            pct_logo = new PictureBox();
            pct_logo.Image = global::dorderen.Properties.Resources.log_ico;
            pct_logo.Name = "pct_logo";
            pct_logo.Size = new Size(152, 112);
            pct_logo.SizeMode = PictureBoxSizeMode.AutoSize;

            panel1 = new Panel();
            panel1.BorderStyle = BorderStyle.None;
            panel1.BackColor = Color.White;
            panel1.Location = new System.Drawing.Point(380, 196);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(128, 128);
            // Setting Parent adds the panel to this page's Controls, and the logo to the panel's,
            // just as Controls.Add would.
            panel1.Parent = this;
            pct_logo.Parent = panel1;

            DataSet config = new DataSet();
            try
            {
                // A missing or unreadable file is ignored, leaving an empty DataSet, and the table
                // is created below so the lookup never meets null.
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

            // The text box stays empty when there is no row or no log column.
            if (dt_config_int.Rows.Count > 0 && dt_config_int.Columns.Contains("log"))
            {
                txt_log.Text = dt_config_int.Rows[0]["log"].ToString();
            }
        }

        private void btn_gravar_Click(object sender, EventArgs e)
        {
            DataSet config = new DataSet();
            try
            {
                config.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
            }
            catch
            {
                // Names the DataSet for a fresh file, so WriteXml writes configuracao as the root
                // element.
                config.DataSetName = "configuracao";
            }

            DataTable dt_config_int = config.Tables["internet"];
            if (dt_config_int == null)
            {
                config.Tables.Add("internet");
                dt_config_int = config.Tables["internet"];
            }

            // Column and row are created as needed, so the first save into an empty config still
            // works.
            if (!dt_config_int.Columns.Contains("log"))
                dt_config_int.Columns.Add("log");
            if (dt_config_int.Rows.Count == 0)
                dt_config_int.Rows.Add(dt_config_int.NewRow());
            dt_config_int.Rows[0]["log"] = txt_log.Text;
            newLog = txt_log.Text;
           
            string dir = "";
            // Rebuilds the directory part by joining all pieces but the last: "C:\logs\app.txt"
            // gives "C:\logs\", and a bare "app.txt" gives "", which is checked as the current
            // directory.
            string[] path = newLog.Split('\\');
            
            int cont = path.GetLength(0);

            for (int i = 0; i < (cont-1); i++)
            {
                dir = dir + path[i];
                dir = dir + "\\";
            }
            DirectoryInfo Verificadir = new DirectoryInfo(dir == "" ? "." : dir);
            // Nothing is saved when the directory is missing.
            if (!Verificadir.Exists)
            {
                MessageBox.Show("Diretório não existe.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {

                try
                {
                    config.WriteXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml");
                    MessageBox.Show("Dados Gravados com Sucesso!", "Informativo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Logged before the reload below, so this entry still goes to the previous log
                    // file.
                    Log.gravaLog("Atualizado: Configurações de Log", Color.DarkGreen);
                }
                catch 
                {
                    MessageBox.Show("Falha ao gravar!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // The extension check runs whether or not WriteXml succeeded; CarregaEndLog
                // rereads the file, so it picks up the new path only if the write went through.
                if (newLog.EndsWith(".txt"))
                {
                    Log.CarregaEndLog();
                }
                else
                {
                    MessageBox.Show("Formato de Arquivo diferente do padrão '.txt' ", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Log.gravaLog("Falha ao criar um novo Arquivo de Log, Formato Inválido!", Color.DarkGreen);
                }
            }
        }
        
    }
}
