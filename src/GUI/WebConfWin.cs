/*
 * Builds the Web settings tab and keeps its four fields in the internet table of configuracao.xml,
 * which sits beside the executable. DesenhaForm lays out the controls, putting each one inside a
 * group box made by NovoGrupo. It then fills them from row 0 of that table and decrypts the stored
 * plugin password. Gravar checks the password and merges the fields into a fresh read of the same
 * DataSet, so other tables and columns are written back too. It then encrypts the password, saves
 * the file and has the HttpRequisicao it was given reread its settings and connect again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Data;
using System.IO;
using dorderen.Comunicação;

namespace dorderen.GUI
{
    /* Aba "Web": páginas do site, tempo de leitura e senha do EVVEREX plugin (lidos por HttpRequisicao.lerTempo) */
    internal class WebConfWin : TabPage
    {
        private Label lbl_tit_Web;
        private TextBox txt_pagina;
        private TextBox txt_paginaReceiver;
        private NumericUpDown num_tempo;
        private TextBox txt_senhaPlugin;
        private Button btn_gravar;
        private log Log;
        private HttpRequisicao http;

        /// <summary>
        /// Log and http are used only when Gravar is clicked.
        /// </summary>
        public WebConfWin(log l, HttpRequisicao h, MainWin m)
        {
            Log = l;
            http = h;
            DesenhaForm();
        }

        public void DesenhaForm()
        {
            this.Location = new System.Drawing.Point(4, 22);
            this.Name = "tabPage_Web";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(489, 299);
            this.TabIndex = 0;
            this.Text = "Web";
            this.UseVisualStyleBackColor = true;

            this.lbl_tit_Web = new System.Windows.Forms.Label();
            this.lbl_tit_Web.AutoSize = true;
            this.lbl_tit_Web.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_tit_Web.Location = new System.Drawing.Point(190, 6);
            this.lbl_tit_Web.Name = "lbl_tit_Web";
            this.lbl_tit_Web.Text = "Configurar Web";
            this.Controls.Add(this.lbl_tit_Web);

            this.txt_pagina = new TextBox();
            this.txt_pagina.Name = "txt_pagina";
            this.txt_pagina.MaxLength = 200;
            // The groups are stacked 56 pixels apart (40, 96, 152, 208) and each is 48 high, so
            // the last one ends at 256, just above the Gravar button at 266.
            NovoGrupo("Página dos Comandos", 40, 400, this.txt_pagina);

            this.txt_paginaReceiver = new TextBox();
            this.txt_paginaReceiver.Name = "txt_paginaReceiver";
            this.txt_paginaReceiver.MaxLength = 200;
            NovoGrupo("Página das Respostas", 96, 400, this.txt_paginaReceiver);

            this.num_tempo = new NumericUpDown();
            this.num_tempo.Name = "num_tempo";
            // This range also bounds loading: a stored tempo below 1 or above 9999 makes the Value
            // assignment in DesenhaForm throw.
            this.num_tempo.Minimum = 1;
            this.num_tempo.Maximum = 9999;
            NovoGrupo("Tempo de Leitura", 152, 108, this.num_tempo);

            this.txt_senhaPlugin = new TextBox();
            this.txt_senhaPlugin.Name = "txt_senhaPlugin";
            // The save step relies on this limit, because the password's ASCII bytes are copied
            // into a single 16-byte AES block.
            this.txt_senhaPlugin.MaxLength = 16;
            this.txt_senhaPlugin.PasswordChar = '*';
            NovoGrupo("Senha do EVVEREX plugin", 208, 160, this.txt_senhaPlugin);

            this.btn_gravar = new System.Windows.Forms.Button();
            this.btn_gravar.BackColor = System.Drawing.Color.White;
            this.btn_gravar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_gravar.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btn_gravar.ForeColor = System.Drawing.Color.Black;
            this.btn_gravar.Image = dorderen.Properties.Resources.gravar_16;
            this.btn_gravar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_gravar.Location = new System.Drawing.Point(13, 266);
            this.btn_gravar.Name = "btn_gravar";
            this.btn_gravar.Size = new System.Drawing.Size(75, 23);
            this.btn_gravar.Text = "      Gravar";
            this.btn_gravar.UseVisualStyleBackColor = false;
            this.btn_gravar.Click += new System.EventHandler(this.btn_gravar_Click);
            this.Controls.Add(this.btn_gravar);

            // Loading runs only when the table exists, has a row and has a pagina column;
            // paginaReceiver, tempo and senhaPlugin are then read from row 0 by name as well.
            DataTable tb = LerConfiguracao().Tables["internet"];
            if (tb != null && tb.Rows.Count > 0 && tb.Columns.Contains("pagina"))
            {
                this.txt_pagina.Text = tb.Rows[0]["pagina"].ToString();
                this.txt_paginaReceiver.Text = tb.Rows[0]["paginaReceiver"].ToString();
                this.num_tempo.Value = Convert.ToDecimal(tb.Rows[0]["tempo"].ToString());
                // The stored password is 32 hex digits, two for each byte of one encrypted 16-byte
                // block, and each pair is parsed in base 16.
                string s = tb.Rows[0]["senhaPlugin"].ToString();
                byte[] key = new byte[16];
                for (int i = 0; i < 16; i++)
                    key[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
                new TRijndael(HttpRequisicao.mykey).AESDecode(ref key);
                // Decryption gives back the zero-padded block, so a saved "12345plugin" comes out
                // as 11 ASCII bytes and 5 zero bytes, and TrimEnd drops the zeros.
                this.txt_senhaPlugin.Text = Encoding.ASCII.GetString(key).TrimEnd('\0');
            }
        }

        /// <summary>
        /// Places a titled group box at x 13 and the given y, and puts the field inside at 24,18,
        /// 48 pixels narrower than the box; a 400-wide group therefore holds a 352-wide field.
        /// </summary>
        void NovoGrupo(string titulo, int y, int largura, Control campo)
        {
            GroupBox grupo = new GroupBox();
            grupo.ForeColor = System.Drawing.Color.Black;
            grupo.Location = new System.Drawing.Point(13, y);
            grupo.Size = new System.Drawing.Size(largura, 48);
            grupo.TabStop = false;
            grupo.Text = titulo;
            campo.Location = new System.Drawing.Point(24, 18);
            campo.Size = new System.Drawing.Size(largura - 48, 20);
            grupo.Controls.Add(campo);
            this.Controls.Add(grupo);
        }

        /// <summary>
        /// Reads from the executable's folder, not the working directory. If the read fails, for
        /// example because the file is missing or malformed, it returns an empty DataSet named
        /// configuracao, so a later save writes a root element with that name. InferSchema turns
        /// each element into a string column.
        /// </summary>
        DataSet LerConfiguracao()
        {
            DataSet ds = new DataSet();
            try
            {
                ds.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
            }
            catch
            {
                ds.DataSetName = "configuracao";
            }
            return ds;
        }

        private void btn_gravar_Click(object sender, EventArgs e)
        {
            // os 5 primeiros caracteres da senha são o código do estabelecimento (HttpRequisicao.lerXMLSite)
            if (txt_senhaPlugin.Text.Length < 5)
            {
                MessageBox.Show("A senha do EVVEREX plugin deve ter ao menos 5 caracteres.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The file is read again here instead of reusing what DesenhaForm loaded, so anything
            // written to it since the tab was drawn is kept when the file is rewritten.
            DataSet ds = LerConfiguracao();
            DataTable tb = ds.Tables["internet"];
            if (tb == null)
                tb = ds.Tables.Add("internet");
            // A missing table, column or row is created, so the first save also works on an empty
            // or new file; only row 0 is ever written.
            foreach (string col in new string[] { "pagina", "paginaReceiver", "tempo", "senhaPlugin" })
                if (!tb.Columns.Contains(col))
                    tb.Columns.Add(col);
            if (tb.Rows.Count == 0)
                tb.Rows.Add(tb.NewRow());

            tb.Rows[0]["pagina"] = txt_pagina.Text;
            tb.Rows[0]["paginaReceiver"] = txt_paginaReceiver.Text;
            tb.Rows[0]["tempo"] = num_tempo.Value.ToString();
            byte[] key = new byte[16];
            // The 16-byte buffer starts as zeros, which pads short passwords; MaxLength 16 keeps
            // the ASCII bytes within it, and characters outside ASCII become '?'.
            Encoding.ASCII.GetBytes(txt_senhaPlugin.Text).CopyTo(key, 0);
            new TRijndael(HttpRequisicao.mykey).AESEncode(ref key);
            // BitConverter writes pairs separated by dashes, such as 3A-F0; removing the dashes
            // gives the 32-digit form that DesenhaForm parses.
            tb.Rows[0]["senhaPlugin"] = BitConverter.ToString(key).Replace("-", "");

            try
            {
                // WriteXml overwrites the whole file; when it fails, the method returns after the
                // message, so the log entry and the reconnection are skipped.
                ds.WriteXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml");
            }
            catch
            {
                MessageBox.Show("Falha ao gravar!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            MessageBox.Show("Dados Gravados com Sucesso!", "Informativo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Log.gravaLog("Atualizado: Dados Web", Color.DarkGreen);

            // a leitura do site passa a usar os novos dados
            http.lerTempo();
            // Connect runs after lerTempo so that the new connection uses the values just reread.
            http.Connect();
        }
    }
}
