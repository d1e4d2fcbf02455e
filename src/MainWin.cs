/*
 * Main window: it lays out the log grid, the two status labels and the Configurar and Sobre
 * buttons, then builds the log over that grid. Communication starts in OnLoad, which creates the
 * HttpRequisicao and checks the site page on a separate thread. Communication threads report back
 * through MudaTexto and MudaStatus, which queue the work onto the window thread instead of
 * touching controls directly. Closing the window stops both connections.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using dorderen.GUI;
using dorderen.Comunicação;

namespace dorderen
{
    class MainWin : Form
    {
        /*Tela principal: mostra o log e o estado das conexões com o Site e com o servidor Evverex*/

        public DataGridView dtg_log;
        public Label lbl_site, lbl_evverex;
        public Button btn_configurar, btn_sobre;
        public log Log;
        HttpRequisicao http;

        public MainWin()
        {
            // desenhaform must run first, because the log is built over dtg_log, which is null
            // until then.
            desenhaform();
            Log = new log(dtg_log, this);
        }//--------------------------constructor

        public void desenhaform()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 330);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainWin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVVEREX Plugin";
            this.Icon = Properties.Resources.plugin_on;

            // Each call adds a name label and returns the status label 66 pixels to its right: the
            // label at 8 gets its status at 74, and the one at 150 gets its status at 216.
            lbl_site = NovoEstado("Site:", 8);
            lbl_evverex = NovoEstado("Evverex:", 150);

            // The leading spaces leave room for the image aligned MiddleLeft.
            btn_configurar = NovoBotao("      Configurar", 372, new EventHandler(btn_configurar_Click));
            btn_configurar.Image = Properties.Resources.configurar_16;
            btn_sobre = NovoBotao("Sobre", 472, new EventHandler(btn_sobre_Click));

            dtg_log = new DataGridView();
            dtg_log.Location = new Point(8, 40);
            dtg_log.Name = "dtg_log";
            dtg_log.Size = new Size(544, 282);
            dtg_log.ReadOnly = true;
            dtg_log.AllowUserToAddRows = false;
            dtg_log.RowHeadersVisible = false;
            dtg_log.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dtg_log.BackgroundColor = Color.White;
            this.Controls.Add(dtg_log);

            this.FormClosed += new FormClosedEventHandler(MainWin_FormClosed);
        }//------------------------------------------- desenhaform

        Label NovoEstado(string nome, int x)
        {
            Label lbl_nome = new Label();
            lbl_nome.AutoSize = true;
            lbl_nome.Font = new Font("Arial", 9.75F, FontStyle.Bold);
            lbl_nome.Location = new Point(x, 12);
            lbl_nome.Text = nome;
            this.Controls.Add(lbl_nome);

            Label lbl_estado = new Label();
            lbl_estado.AutoSize = true;
            lbl_estado.Font = new Font("Arial", 9.75F, FontStyle.Bold);
            lbl_estado.ForeColor = Color.DarkRed;
            lbl_estado.Location = new Point(x + 66, 12);
            lbl_estado.Text = "Off-line";
            this.Controls.Add(lbl_estado);
            return lbl_estado;
        }

        Button NovoBotao(string texto, int x, EventHandler clique)
        {
            Button btn = new Button();
            btn.BackColor = Color.White;
            btn.FlatStyle = FlatStyle.Popup;
            btn.Font = new Font("Arial", 8.25F);
            btn.ForeColor = Color.Black;
            btn.ImageAlign = ContentAlignment.MiddleLeft;
            btn.Location = new Point(x, 8);
            btn.Size = new Size(80, 23);
            btn.Text = texto;
            btn.UseVisualStyleBackColor = false;
            btn.Click += clique;
            this.Controls.Add(btn);
            return btn;
        }

        // só depois do login a janela é mostrada: inicia a comunicação com o servidor Evverex e o site
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // http exists only from here on, which is why FecharEvverex and FecharHttp check it
            // for null; ReconectaServerEvverex and the Configurar dialog depend on OnLoad having
            // run first.
            http = new HttpRequisicao(this);
            ReconectaSite();
        }

        private void btn_configurar_Click(object sender, EventArgs e)
        {
            // The dialog receives the live log and HttpRequisicao objects, not copies of them.
            using (Configuracao conf = new Configuracao(Log, this, http))
                conf.ShowDialog(this);
        }

        private void btn_sobre_Click(object sender, EventArgs e)
        {
            using (CreditWin creditos = new CreditWin(GetType().Assembly.GetName().Version.ToString(2)))
                creditos.ShowDialog(this);
        }

        private void MainWin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Both calls also run when OnLoad never ran, because each one checks http for null.
            FecharEvverex();
            FecharHttp();
        }

        // chamados pelas threads de comunicação: BeginInvoke, pois a janela pode estar esperando por elas (Kill)
        void NaJanela(MethodInvoker acao)
        {
            // Work that arrives before the handle exists, or after the window is disposed, is
            // dropped, so those log lines and status changes are lost instead of raising an
            // exception.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(acao);
        }

        public void MudaTexto(string msg, Color cor)
        {
            NaJanela(delegate { Log.gravaLog(msg, cor); });
        }

        public void MudaStatus(string nome, bool online)
        {
            NaJanela(delegate
            {
                // Any name other than "Site" updates the second status label.
                Label lbl_estado = nome == "Site" ? lbl_site : lbl_evverex;
                lbl_estado.Text = online ? "On-line" : "Off-line";
                lbl_estado.ForeColor = online ? Color.DarkGreen : Color.DarkRed;
                // The log entry reuses the label's new text and colour, for example "Site On-line"
                // in dark green.
                Log.gravaLog(nome + " " + lbl_estado.Text, lbl_estado.ForeColor);
            });
        }

        // verifica a página de comandos fora da thread da janela (GET de até 10 s)
        public void ReconectaSite()
        {
            // A missing or unreadable file is ignored and leaves the DataSet empty; in that case
            // no thread is started.
            DataSet config = new DataSet();
            try
            {
                config.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
            }
            catch
            {
            }
            DataTable dt_config_int = config.Tables["internet"];
            // Each call starts another thread with its own SincronismoSite for the pagina in row
            // 0.
            if (dt_config_int != null && dt_config_int.Rows.Count > 0 && dt_config_int.Columns.Contains("pagina"))
                new Thread(new SincronismoSite(dt_config_int.Rows[0]["pagina"].ToString(), this).ConectaSite).Start();
        }

        public void ReconectaServerEvverex()
        {
            // Needs OnLoad to have created http first.
            http.Reconectar();
        }

        public void FecharEvverex()
        {
            if (http != null)
                http.Kill();
        }

        public void FecharHttp()
        {
            if (http != null)
                http.KillHttp();
        }
    }//-------------- fim da Classe
}//------------ fim namespace
