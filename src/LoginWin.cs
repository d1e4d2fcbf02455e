/*
 * Shows a small password dialog that decides whether the main screen may open. lerUserSenha reads
 * every senha element from usuario.xml, decrypts each 32-hex-character value with TRijndael and
 * collects the non-empty results. An empty stored password presets the OK result and makes the
 * method return true. Enter or the button runs btn_ok_Click, which compares the typed text with
 * each collected password and closes with OK on a match. Three misses are logged, and the dialog
 * then closes; Esc closes it at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Xml;
using dorderen.GUI;
using dorderen.Comunicação;

namespace dorderen
{
    /// <summary>
    /// Its result is carried in btn_ok.DialogResult, which the methods below set.
    /// </summary>
    class LoginWin:Form
    {
        /*Form responsável para abrir a tela principal do sistema
        será solicitado uma senha para entrar no sistema caso a senha esteja incorreta após três tentativas o sistema será fechado*/

        //--------------------

        public TextBox txt_senha;
        public PictureBox pct_login;
        public Button btn_ok;
        /// <summary>
        /// Decrypted non-empty passwords; it is refilled on each lerUserSenha call.
        /// </summary>
        ArrayList senhas;
        string tag, senha;
        public log Log;
        /// <summary>
        /// Count of wrong attempts; it resets to 0 when the dialog closes after the third miss.
        /// </summary>
        private int tentativas = 0;
        /// <summary>
        /// Reflects only the last senha element read: true when that one was empty.
        /// </summary>
        bool SenhaNull = false;

        public LoginWin(log l)
        {
            //construtor
            Log = l;
            desenhaform();
        }//--------------------------constructor

        public void desenhaform()
        {

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(231, 54);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.pct_login);
            this.Controls.Add(this.txt_senha);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "loginWin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVVEREX Plugin";
            this.Icon = Properties.Resources.plugin_on;

            this.ResumeLayout(false);
            this.PerformLayout();

            pct_login = new PictureBox();
            pct_login.Location = new Point(32, 19);
            pct_login.Name = "pct_login";
            pct_login.Size = new Size(16, 16);
            pct_login.TabIndex = 0;
            pct_login.TabStop = false;
            pct_login.Image = Properties.Resources.cadeado_16;
            this.Controls.Add(pct_login);

            txt_senha = new TextBox();
            txt_senha.Location = new Point(56, 18);
            // At most six characters can be typed, so a stored password longer than six can never
            // match.
            txt_senha.MaxLength = 6;
            txt_senha.PasswordChar = '*';
            txt_senha.Name = "txt_senha";
            txt_senha.Size = new Size(86, 20);
            txt_senha.TabIndex = 1;
            // Keyboard handling lets Enter and Esc act like the button and closing the dialog.
            txt_senha.KeyPress += new KeyPressEventHandler(this.txt_senha_KeyPress);
            this.Controls.Add(txt_senha);

            btn_ok= new Button();
            
            btn_ok.BackColor = System.Drawing.Color.White;
            btn_ok.FlatStyle = FlatStyle.Popup;
            btn_ok.Font = new System.Drawing.Font("Arial", 8.25F);
            btn_ok.ForeColor = System.Drawing.Color.Black;
            btn_ok.Image = Properties.Resources.acesso_16;
            btn_ok.ImageAlign = ContentAlignment.MiddleLeft;
            btn_ok.Location = new System.Drawing.Point(150, 17);
            btn_ok.Name = "btn_ok";
            btn_ok.Size = new System.Drawing.Size(45, 23);
            btn_ok.TabIndex = 2;
            btn_ok.Text = "      ok";
            btn_ok.UseVisualStyleBackColor = false;
            btn_ok.Click += new System.EventHandler(btn_ok_Click);
            this.Controls.Add(btn_ok);
                       

        }//------------------------------------------- desenhaform

        public void setImage(Image img)//Retorna uma Imagem para o valor do nosso picturebox
        {
            pct_login.Image = img;
        }

        //********************************************************
        public static byte[] mykey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
	                                               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        //********************************************************
        //********************************************************

        public bool lerUserSenha()
        {
            // A new list on each call, so passwords from an earlier read do not carry over.
            senhas = new ArrayList();
            string xmlfile = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\usuario.xml";
            XmlTextReader textReader = new XmlTextReader(xmlfile);
            
            try
            {
                while (textReader.Read())
                {
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        tag = textReader.Name;
                    }
                    if (textReader.NodeType == XmlNodeType.Text)
                    {

                        if (tag == "senha")
                        {
                            senha = textReader.Value;
                            Byte[] key = new Byte[16];
                            int i;
                            for (i = 0; i < 16; i++)
                            {
                                // Each pair of hex characters becomes one of the 16 bytes of the
                                // encrypted block; a shorter or non-hex value throws, and the
                                // catch below handles it.
                                key[i] = Convert.ToByte(Convert.ToInt16(senha.Substring(i * 2, 2), 16));
                            }


                            TRijndael myrij = new TRijndael(mykey);
                            myrij.AESDecode(ref key);
                            senha = System.Text.Encoding.ASCII.GetString(key);
                            // Trailing NUL padding from the decrypted block is removed before the
                            // compare.
                            senha = senha.TrimEnd('\0');
                            if (senha == "")
                            {
                                // An empty stored password marks the dialog as OK before any
                                // input.
                                btn_ok.DialogResult = DialogResult.OK;
                                SenhaNull = true;
                             
                            }
                            else
                            {
                                senhas.Add(senha);
                                SenhaNull = false;
                            }
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Arquivo de configuração da senha não encontrado.", "ATENÇÃO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A missing file or unreadable value shows the error and presets Cancel.
                btn_ok.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            textReader.Close();
            return SenhaNull;
        }//--------------lerUserSenha


        private void txt_senha_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (13) runs the same check as a click on the button.
            if (e.KeyChar == (char)13)
            {
                btn_ok_Click(btn_ok, EventArgs.Empty);
            }
            else if (e.KeyChar == 27)
            {
                Close();
            }
            else
                e.Handled = false;
        }//------------ fim KeyPress

        private void btn_ok_Click(object sender, EventArgs e)
        {
            
            for (int i = 0; i < senhas.Count; i++)
            {
                if (senhas[i].ToString() == txt_senha.Text)
                {
                    // A match sets OK and closes; the loop continues over the rest of the list.
                    btn_ok.DialogResult = DialogResult.OK;
                    txt_senha.Text = "";
                    Close();

                }

            }

            // DialogResult is still None only when nothing matched and nothing was preset, so a
            // Cancel from a failed read does not count as a miss.
            if (btn_ok.DialogResult == DialogResult.None)
            {
                MessageBox.Show("Sua senha está incorreta. Tente novamente.", "ATENÇÃO", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                          Log.gravaLog("Senha Incorreta", Color.DarkRed);
                txt_senha.Text = "";
                txt_senha.Focus();
                tentativas = tentativas + 1;
            }

            // The third miss is logged, the counter resets and the dialog closes.
            if (tentativas >= 3)
            {
                Log.gravaLog("03 tentativas erradas de senha", Color.DarkRed);
                tentativas = 0;
                Close();
            }
        }//------------ fim btn_ok_Click

    }//-------------- fim da Classe
}//------------ fim namespace
