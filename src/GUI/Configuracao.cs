/*
 * Builds a fixed-size settings window with a title label, an icon and a tab control holding four
 * pages: InternetWin, SenhaWin, WebConfWin and LogConfWin. The constructor stores the log, the
 * main window and the HttpRequisicao and then builds the layout in code. These three objects are
 * handed on to the pages that need them, and WebConfWin is the only page that receives the HTTP
 * poller.
 */
using System.Windows.Forms;
using System.Drawing;
using dorderen.GUI;
using dorderen.Comunicação;

namespace dorderen.GUI
{
    /// <summary>
    /// Builds its whole layout in code through desenhaform.
    /// </summary>
    class Configuracao : Form
    {
        #region Campos

            private Label lbl_titulo;
            private TabControl tabControl;
            private TabPage tabPage_Senha;
            private TabPage tabPage_Internet;
            private TabPage tabPage_Web;
            private TabPage tabPage_Log;
            private PictureBox pct_img;
            /// <summary>
            /// The log, main window and HTTP poller are handed on to the tab pages.
            /// </summary>
            log Log;
            MainWin mw;
            HttpRequisicao http;

        #endregion

        public Configuracao(log l, MainWin m, HttpRequisicao h)
       {
            //construtor
           Log = l;
           mw = m;
           http = h;
            // The fields must be assigned before this call, because desenhaform passes them to the
            // page constructors.
            desenhaform();
       }

        public void desenhaform()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // The client size and FixedSingle border with no maximize or minimize keep the window
            // at 494 by 348.
            this.ClientSize = new System.Drawing.Size(494, 348);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Configuracao";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVVEREX Plugin";
            this.ResumeLayout(false);
            this.SuspendLayout(); 
            this.Icon = Properties.Resources.plugin_on;
            this.PerformLayout();

            //**********************************************************************
            //Label

            this.lbl_titulo = new System.Windows.Forms.Label();
            this.lbl_titulo.AutoSize = true;
            this.lbl_titulo.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbl_titulo.Location = new System.Drawing.Point(213, 4);
            this.lbl_titulo.Name = "lbl_titulo";
            this.lbl_titulo.Size = new System.Drawing.Size(91, 19);
            this.lbl_titulo.TabIndex = 0;
            this.lbl_titulo.Text = "Configurar";
            this.Controls.Add(this.lbl_titulo);

            //*********************************************************************
            //MENU

            this.tabControl = new System.Windows.Forms.TabControl();
            // The x position of -1 and a width of 497 let the tabs cover the full width under the
            // title.
            this.tabControl.Location = new System.Drawing.Point(-1, 25);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(497, 325);
            this.tabControl.TabIndex = 1;
            this.Controls.Add(this.tabControl);
           

            //*************************************************************************
            //tabpages
            
            //-------------------------------------------------------- 
            //internetWin

            tabPage_Internet = new InternetWin(Log, mw);
            
            // Pages appear left to right in the order they are added, so Internet is the first
            // tab.
            this.tabControl.Controls.Add(this.tabPage_Internet);

            //-------------------------------------------------------- 
            //senhaWin
            tabPage_Senha = new SenhaWin(Log);
            this.tabControl.Controls.Add(this.tabPage_Senha);
            //------------------------------------------------------
            //webConfWin

            tabPage_Web = new WebConfWin(Log, http, mw);
            // WebConfWin is the only page given the HttpRequisicao instance.
            this.tabControl.Controls.Add(this.tabPage_Web);
            //-------------------------------------------------------
            //logConfWin

            tabPage_Log = new LogConfWin(mw, Log);
            this.tabControl.Controls.Add(this.tabPage_Log);

            //*****************************************************************
            //PICTURE BOX

            pct_img = new PictureBox();
            // The 16 by 16 icon sits just left of the title label, which starts at x 213.
            pct_img.Location = new Point(191, 5);
            pct_img.Name = "pct_img";
            pct_img.Size = new Size(16, 16);
            pct_img.TabIndex = 2;
            pct_img.TabStop = false;
            pct_img.Image = Properties.Resources.configurar_16;
            this.Controls.Add(pct_img);

        }//---------------------desenhaform
    }//----------------------- fim da classe
}//--------------------- fim do namespace
