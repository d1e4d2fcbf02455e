/*
 * Builds a tab page where the user changes a password of up to six characters stored in
 * usuario.xml beside the executable. The constructor lays out the controls and then reads that
 * file, turning the stored 32-digit hex value back into 16 bytes, decoding them with TRijndael
 * under mykey and keeping the result in senha. Saving checks the current-password box against
 * senha and the confirmation against the new entry, then zero-pads the new password to 16 bytes,
 * encodes it under the same key and writes it back as hex. Load and save share the key, the
 * padding and the hex format, so each must mirror the other.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using dorderen.Comunicação;
using System.Xml;
using System.Data;
using dorderen.GUI;
using dorderen.Properties;

namespace dorderen.GUI
{
    class SenhaWin : TabPage
    {
        /// <summary>
        /// Shared by the load and save paths; a value saved under one key only decodes to the typed
        /// password under that same key, so changing it leaves entries saved earlier unmatched.
        /// </summary>
        public static byte[] mykey = (new byte[] 
          { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 
          }); 

        private Label lbl_tit_Senha;
        private TextBox txt_senhaAtual;
        private TextBox txt_confSenha;
        private TextBox txt_novaSenha;
        private GroupBox group_1;
        private GroupBox group_2;
        private GroupBox group_3;
        private log Log;
        private Button btn_gravar;
        /// <summary>
        /// Decoded current password, or null when the file has no senha text; since a TextBox never
        /// returns null Text, every save is then rejected.
        /// </summary>
        private string senha;
        /// <summary>
        /// Name of the most recent element start seen while reading, used to tell which element a
        /// text node belongs to.
        /// </summary>
        private string tag;
        private Panel panel1;
        private PictureBox pct_logo;

        public SenhaWin(log l)
        {
            Log = l;
            desenhaPage();
        }

        public void desenhaPage()
        {
            this.Location = new System.Drawing.Point(4, 22);
            this.Name = "SenhaWin";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(489, 299);
            this.TabIndex = 0;
            this.Text = "Senha";
            this.UseVisualStyleBackColor = true;

            lbl_tit_Senha = new System.Windows.Forms.Label();
            this.lbl_tit_Senha.AutoSize = true;
            this.lbl_tit_Senha.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_tit_Senha.Location = new System.Drawing.Point(184, 6);
            this.lbl_tit_Senha.Name = "lbl_tit_Senha";
            this.lbl_tit_Senha.Size = new System.Drawing.Size(120, 16);
            this.lbl_tit_Senha.TabIndex = 1;
            this.lbl_tit_Senha.Text = "Configurar Senha";
            this.Controls.Add(lbl_tit_Senha);

            group_1 = new GroupBox();
            group_1.ForeColor = System.Drawing.Color.Black;
            group_1.Location = new System.Drawing.Point(13, 61);
            group_1.Name = "group_1";
            group_1.Size = new System.Drawing.Size(108, 48);
            group_1.TabIndex = 2;
            group_1.TabStop = false;
            group_1.Text = "Senha Atual";
            this.Controls.Add(group_1);

            this.txt_senhaAtual = new System.Windows.Forms.TextBox();
            this.txt_senhaAtual.Location = new System.Drawing.Point(24, 18);
            this.txt_senhaAtual.MaxLength = 6;
            this.txt_senhaAtual.Name = "txt_senhaAtual";
            this.txt_senhaAtual.PasswordChar = '*';
            this.txt_senhaAtual.Size = new System.Drawing.Size(60, 20);
            this.txt_senhaAtual.TabIndex = 3;
            group_1.Controls.Add(this.txt_senhaAtual);

            group_2 = new GroupBox();
            group_2.ForeColor = System.Drawing.Color.Black;
            group_2.Location = new System.Drawing.Point(13, 125);
            group_2.Name = "group_2";
            group_2.Size = new System.Drawing.Size(108, 48);
            group_2.TabIndex = 4;
            group_2.TabStop = false;
            group_2.Text = "Nova Senha";
            this.Controls.Add(group_2);

            this.txt_novaSenha = new System.Windows.Forms.TextBox();
            this.txt_novaSenha.Location = new System.Drawing.Point(24, 18);
            // Six characters keep the new password well inside the 16-byte block built in
            // btn_gravar_Click.
            this.txt_novaSenha.MaxLength = 6;
            this.txt_novaSenha.Name = "txt_novaSenha";
            this.txt_novaSenha.PasswordChar = '*';
            this.txt_novaSenha.Size = new System.Drawing.Size(60, 20);
            this.txt_novaSenha.TabIndex = 5;
            // The Tag doubles as the column name written on save and matches the element name the
            // loader looks for, so the two must stay equal.
            this.txt_novaSenha.Tag = "senha";
            group_2.Controls.Add(this.txt_novaSenha);

            group_3 = new GroupBox();
            group_3.ForeColor = System.Drawing.Color.Black;
            group_3.Location = new System.Drawing.Point(13, 189);
            group_3.Name = "group_3";
            group_3.Size = new System.Drawing.Size(108, 48);
            group_3.TabIndex = 6;
            group_3.TabStop = false;
            group_3.Text = "Confirmar Senha";
            this.Controls.Add(group_3);

            this.txt_confSenha = new System.Windows.Forms.TextBox();
            this.txt_confSenha.Location = new System.Drawing.Point(24, 18);
            this.txt_confSenha.MaxLength = 6;
            this.txt_confSenha.Name = "txt_confSenha";
            this.txt_confSenha.PasswordChar = '*';
            this.txt_confSenha.Size = new System.Drawing.Size(60, 20);
            this.txt_confSenha.TabIndex = 7;
            group_3.Controls.Add(this.txt_confSenha);


            btn_gravar = new Button();
            btn_gravar.BackColor = System.Drawing.Color.White;
            btn_gravar.FlatStyle = FlatStyle.Popup;
            btn_gravar.Font = new System.Drawing.Font("Arial", 8.25F);
            btn_gravar.ForeColor = System.Drawing.Color.Black;
            btn_gravar.Image = Resources.gravar_16;
            btn_gravar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn_gravar.Location = new System.Drawing.Point(13, 266);
            btn_gravar.Name = "btn_gravar";
            btn_gravar.Size = new System.Drawing.Size(75, 23);
            btn_gravar.TabIndex = 8;
            btn_gravar.Text = "      Gravar";
            btn_gravar.UseVisualStyleBackColor = false;
            btn_gravar.Click += new System.EventHandler(btn_gravar_Click);
            this.Controls.Add(btn_gravar);

            pct_logo = new PictureBox();
            this.pct_logo.Image = Properties.Resources.senha_ico;
            this.pct_logo.Name = "pct_logo";
            this.pct_logo.Size = new System.Drawing.Size(152, 112);
            // With AutoSize the picture box takes the image's own size, so the Size set above does
            // not hold.
            this.pct_logo.SizeMode = PictureBoxSizeMode.AutoSize;

            panel1 = new Panel();
            this.panel1.BorderStyle = BorderStyle.None;
            this.panel1.BackColor = Color.White;
            this.panel1.Location = new System.Drawing.Point(396, 196);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(128, 128);

            // Setting Parent adds panel1 to this page's Controls, and pct_logo is nested inside
            // the panel the same way.
            panel1.Parent = this;
            this.pct_logo.Parent = this.panel1;

            //dados usuario
            string nomeArquivo = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\usuario.xml"; //dados do arquivo
            // Nothing here catches errors, so a missing or malformed usuario.xml makes the
            // exception propagate out of the constructor.
            XmlTextReader reader = new XmlTextReader(nomeArquivo);
            // DTDs are skipped and no external resource is resolved while the file is read.
            reader.DtdProcessing = DtdProcessing.Ignore;
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Text nodes carry no name, so the enclosing element's name is remembered
                    // here; whitespace and end tags don't change it.
                    this.tag = reader.Name;
                }

                if (reader.NodeType == XmlNodeType.Text)
                {
                    if (this.tag == "senha")
                    {
                        // If several senha elements hold text, the last one wins.
                        senha = reader.Value;
                        byte[] key = new byte[16];
                        for (int i = 0; i < 16; i++)
                        {
                            // Each pair of hex digits becomes one byte: for a value starting
                            // "0a1f", i=0 reads "0a" giving 10 and i=1 reads "1f" giving 31; a
                            // value shorter than 32 characters makes Substring throw.
                            key[i] = Convert.ToByte(Convert.ToInt16(senha.Substring((i * 2), 2), 16));
                        }
                        TRijndael myRijndael = new TRijndael(mykey);
                        myRijndael.AESDecode(ref key);
                        // Zero bytes padded on save are trimmed, so "abc" saved as 61 62 63 plus
                        // thirteen zeros reads back as "abc".
                        senha = Encoding.ASCII.GetString(key);
                        senha = senha.TrimEnd('\0');
                    }
                }
            }
            reader.Close();

        }

        private void btn_gravar_Click(object sender, EventArgs e)
        {
            // Both checks are exact, case-sensitive comparisons; an empty new password with an
            // empty confirmation passes and is saved.
            if ((txt_novaSenha.Text == txt_confSenha.Text) && (txt_senhaAtual.Text == senha))
            {
                //configura arquivo XML
                byte[] key = new byte[16];
                DataSet ds = new DataSet();
                try
                {
                    // InferSchema builds tables and columns from the file's elements; if reading
                    // fails the catch keeps an empty DataSet and names it so WriteXml emits a
                    // usuarios root.
                    ds.ReadXml(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\usuario.xml", XmlReadMode.InferSchema);
                }
                catch
                {
                    ds.DataSetName = "usuarios";
                }

                DataTable dt = ds.Tables["usuario"];

                // When the read failed or the file has no usuario elements, the table is created
                // here with no columns.
                if (dt == null)
                {
                    ds.Tables.Add("usuario");
                    dt = ds.Tables["usuario"];
                }

                if (!dt.Columns.Contains((string)txt_novaSenha.Tag))
                {
                    dt.Columns.Add((string)txt_novaSenha.Tag);
                }

                // Only row 0 is written, so an empty table gets one row whose every column holds
                // an empty string.
                if (dt.Rows.Count == 0)
                {
                    string[] itens = new string[dt.Columns.Count];
                    for (int i = 0; i < itens.Length; i++) itens[i] = "";
                    dt.Rows.Add(itens);
                }

                    string text;
                    key =new byte[ 0x10];
                    // Characters are copied one per byte, keeping each char's low 8 bits, then the
                    // rest of the block is zero-filled; typed input stops at index 5 because of
                    // MaxLength.
                    for (int i = 0; i < txt_novaSenha.Text.Length; i++)
                    {
                        key[i] = (byte)txt_novaSenha.Text[i];
                    }
                    for (int i = txt_novaSenha.Text.Length; i < 0x10; i++)
                    {
                        key[i] = 0;
                    }
                    TRijndael myRijndael = new TRijndael(mykey);
                    myRijndael.AESEncode(ref key);
                    text = "";
                    for (int i = 0; i < 0x10; i++)
                    {
                        // Convert.ToString(b, 16) drops leading zeros, so 0x0a would be "a"; the
                        // prepended "0" makes it "0a", giving exactly 32 digits that the loader
                        // splits in pairs.
                        if (key[i] < 0x10) text += "0";
                        text += Convert.ToString(key[i], 0x10);
                    }

                dt.Rows[0][(string)txt_novaSenha.Tag] = text;
                // The whole DataSet is written back, replacing the file; the message and log entry
                // below run only if this returns without throwing.
                ds.WriteXml(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\usuario.xml");

                MessageBox.Show("Dados Gravados com Sucesso!", "Informativo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Log.gravaLog("Atualizado: Dados Senha", System.Drawing.Color.DarkGreen);
            }
            else
            {
                MessageBox.Show("Algumas das senhas não conferem!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Focus returns to the current-password box whichever check failed.
                txt_senhaAtual.Focus();
            }
        }



    }
}
