/*
 * Provides a tab page where the server IP, TCP port and current password are edited and kept in
 * configuracao.xml beside the executable. Building the page also reads that file and fills the
 * three text boxes from the first row of its "internet" table. The password is stored as 32 hex
 * digits, which are turned back into text by AES decoding with the shared key mykey. Saving does
 * the reverse: it reloads the file, writes the fields into the same first row, stores the encoded
 * password as hex and writes the XML back. After a successful write it logs the change and asks
 * the main window to reconnect.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Data;
using System.IO;
using dorderen.GUI;
using dorderen.Comunicação;

namespace dorderen.GUI
{
    internal class InternetWin : TabPage
    {
		private System.Windows.Forms.Label lbl_tit_Internet;
		private System.Windows.Forms.GroupBox group_01;
		private System.Windows.Forms.GroupBox group_02;
		private System.Windows.Forms.GroupBox group_03;
		private System.Windows.Forms.TextBox txt_ipServidor;
		private System.Windows.Forms.TextBox txt_senha;
		private System.Windows.Forms.TextBox txt_tcp;
		private System.Windows.Forms.Button btn_gravar;
		/// <summary>
		/// Receives a green entry after each successful save.
		/// </summary>
		private log Log;
        /// <summary>
        /// Asked to reconnect to the server once the file has been written.
        /// </summary>
        private MainWin mw;
		private Panel panel1;
		private PictureBox pct_logo;
        
		//AES
        public static byte[] mykey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		#region Construtor
		public InternetWin(log l , MainWin m)
		{
            Log = l;
            mw = m;
			// DesenhaForm runs only after Log and mw are set, and it both builds the controls and
			// loads the saved values, so the fields are filled by the time the constructor
			// returns.
			DesenhaForm();
		}
		#endregion

		
		#region Interface do Usuario
		public void DesenhaForm()
		{
			this.Location = new System.Drawing.Point(4, 22);
			this.Name = "tabPage_Internet";
			this.Padding = new System.Windows.Forms.Padding(3);
			this.Size = new System.Drawing.Size(489, 299);
			this.TabIndex = 0;
			this.Text = "Internet";
			this.UseVisualStyleBackColor = true;
			//
            // lbl_tit_Internet
            //
            this.lbl_tit_Internet = new System.Windows.Forms.Label();
            this.lbl_tit_Internet.AutoSize = true;
            this.lbl_tit_Internet.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_tit_Internet.Location = new System.Drawing.Point(180, 6);
            this.lbl_tit_Internet.Name = "lbl_tit_Internet";
            this.lbl_tit_Internet.Size = new System.Drawing.Size(128, 16);
            this.lbl_tit_Internet.TabIndex = 0;
            this.lbl_tit_Internet.Text = "Configurar Internet";
            this.Controls.Add(this.lbl_tit_Internet);
            //
            // group_01
            //
			this.group_01 = new System.Windows.Forms.GroupBox();
            this.group_01.ForeColor = System.Drawing.Color.Black;
			this.group_01.Location = new System.Drawing.Point(13, 61);
			this.group_01.Name = "group_01";
			this.group_01.Size = new System.Drawing.Size(128, 48);
			this.group_01.TabIndex = 1;
			this.group_01.TabStop = false;
			this.group_01.Text = "IP Servidor EVVEREX";
			this.Controls.Add(this.group_01);
            //
            // txt_ipServidor
            //
            this.txt_ipServidor = new System.Windows.Forms.TextBox();
            // Text boxes are placed relative to their group box, which is why all three share the
            // point (24, 18).
            this.txt_ipServidor.Location = new System.Drawing.Point(24, 18);
            // 15 characters is the length of the longest dotted IPv4 address, such as
            // 255.255.255.255.
            this.txt_ipServidor.MaxLength = 15;
            this.txt_ipServidor.Name = "txt_ipServidor";
            this.txt_ipServidor.Size = new System.Drawing.Size(87, 20);
            this.txt_ipServidor.TabIndex = 0;
            this.group_01.Controls.Add( this.txt_ipServidor );
            //
            // txt_tcp
            //
            this.txt_tcp = new System.Windows.Forms.TextBox();
            this.txt_tcp.Location = new System.Drawing.Point(24, 18);
            this.txt_tcp.MaxLength = 5;
            this.txt_tcp.Name = "txt_tcp";
            this.txt_tcp.Size = new System.Drawing.Size(60, 20);
            this.txt_tcp.TabIndex = 0;
			this.group_02 = new System.Windows.Forms.GroupBox();
            this.group_02.Controls.Add(this.txt_tcp);
            this.group_02.ForeColor = System.Drawing.Color.Black;
			this.group_02.Location = new System.Drawing.Point(13, 124);
			this.group_02.Name = "group_02";
			this.group_02.Size = new System.Drawing.Size(108, 48);
			this.group_02.TabIndex = 3;
			this.group_02.TabStop = false;
			this.group_02.Text = "Porta TCP";
			this.Controls.Add(this.group_02);
            //
            // txt_senha
            //
            this.txt_senha = new System.Windows.Forms.TextBox();
            this.txt_senha.Location = new System.Drawing.Point(24, 18);
            // The six-character limit keeps the typed password well inside the 16-byte block
            // filled on save.
            this.txt_senha.MaxLength = 6;
            this.txt_senha.Name = "txt_senha";
            this.txt_senha.PasswordChar = '*';
            this.txt_senha.Size = new System.Drawing.Size(60, 20);
            this.txt_senha.TabIndex = 0;
			this.group_03 = new System.Windows.Forms.GroupBox();
            this.group_03.Controls.Add(this.txt_senha);
            this.group_03.ForeColor = System.Drawing.Color.Black;
			this.group_03.Location = new System.Drawing.Point(13, 187);
			this.group_03.Name = "group_03";
			this.group_03.Size = new System.Drawing.Size(108, 48);
			this.group_03.TabIndex = 5;
			this.group_03.TabStop = false;
			this.group_03.Text = "Senha Atual";
			this.Controls.Add(this.group_03);
			//
			// btn_gravar
			//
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
			this.btn_gravar.TabIndex = 7;
			this.btn_gravar.Text = "      Gravar";
			this.btn_gravar.UseVisualStyleBackColor = false;
			this.btn_gravar.Click += new System.EventHandler(this.btn_gravar_Click);
			this.Controls.Add(this.btn_gravar);
			//
			// pct_logo
			//
			this.pct_logo			= new PictureBox();
			this.pct_logo.Image = dorderen.Properties.Resources.internet_ico;
			this.pct_logo.Name = "pct_logo";
			this.pct_logo.Size = new System.Drawing.Size(152, 112);
			this.pct_logo.SizeMode = PictureBoxSizeMode.AutoSize;
			//
			// panel
			//
			this.panel1 = new Panel();
			this.panel1.BorderStyle= BorderStyle.None;
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Location = new System.Drawing.Point(401, 204);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 128);
            // Setting Parent adds the panel to this page's Controls, and the next line adds the
            // picture box to the panel, in place of Controls.Add.
            this.panel1.Parent = this;
			this.pct_logo.Parent = this.panel1;
            //
            // Procura dados de configuração no XML
            //
            DataSet ds = new DataSet();
            try
            {
                // A missing or unreadable file is ignored, which leaves an empty DataSet so every
                // field stays blank.
                ds.ReadXml( Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
            }
            catch
            {
            }
            DataTable tb = ds.Tables["internet"];
            if (tb == null)
            {
                // An empty table is created here so the row check below sees zero rows and fills
                // nothing.
                ds.Tables.Add("internet");
                tb = ds.Tables["internet"];
            }
			if ( tb.Rows.Count > 0 )
			{
				this.txt_ipServidor.Text	= tb.Rows[0]["servidor"].ToString();
				this.txt_tcp.Text			= tb.Rows[0]["porta_tcp"].ToString();
				string s = tb.Rows[0]["senha"].ToString();
                byte[] key = new byte[16];
                // Each byte comes from two hex digits: for i = 3 the characters at positions 6 and
                // 7, such as "0a", give 10.
                for (int i = 0; i < 16; i++)
                    key[i] = (byte)Convert.ToInt16(s.Substring(i * 2, 2), 16);
                TRijndael myRijndael = new TRijndael(mykey);
                // Decoding in place turns the 16 stored bytes back into the ASCII password
                // followed by zero padding.
                myRijndael.AESDecode(ref key);
                s = Encoding.ASCII.GetString(key);
                // TrimEnd removes the zero bytes added on save, so a password of "abc" shows as
                // three characters.
                this.txt_senha.Text = s.TrimEnd('\0');
			}
 
		}
		#endregion

        #region Botão Gravar
		/// <summary>
		/// Reloads the configuration, overwrites the first row of the "internet" table with the
		/// three fields and saves the file; the password is encoded the same way the loader above
		/// expects.
		/// </summary>
		private void btn_gravar_Click( object sender, EventArgs e )
		{
			int i;
			string strKey;
			DataSet ds = new DataSet();
            try
            {
                ds.ReadXml( Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
            }
            catch
            {
                // When no file could be read, naming the DataSet makes configuracao the root
                // element of the XML written below.
                ds.DataSetName = "configuracao";
            }
            DataTable tb = ds.Tables["internet"];
            if (tb == null)
            {
                ds.Tables.Add("internet");
                tb = ds.Tables["internet"];
            }
            // Columns are added only when a new first row is needed; a table that already has a
            // row is used as it stands.
            if (tb.Rows.Count == 0)
            {
                foreach (string col in new string[] { "servidor", "porta_tcp", "senha" })
                    if (!tb.Columns.Contains(col))
                        tb.Columns.Add(col);
                tb.Rows.Add(tb.NewRow());
            }
			tb.Rows[0]["servidor"]	= this.txt_ipServidor.Text;
			tb.Rows[0]["porta_tcp"]	= this.txt_tcp.Text;

            byte[] key = new byte[16];
            // Each character is cast straight to a byte, so only its low 8 bits are kept; the
            // length limit of 6 keeps i below 16.
            for (i = 0; i < txt_senha.Text.Length; i++)
                key[i] = (byte)txt_senha.Text[i];
            // Zero padding fills the rest of the block, and the loader strips it again with
            // TrimEnd.
            for (; i < 16; i++)
                key[i] = 0;
            TRijndael myRijndael = new TRijndael(mykey);
            myRijndael.AESEncode( ref key );
            strKey = "";
            // Each byte becomes two lowercase hex digits, with a leading zero added below 16: 0x0a
            // gives "0a" and 0xff gives "ff", making 32 characters that the loader reads back in
            // pairs.
            for ( i=0 ; i< 16 ; i ++ )
            {
                if ( key[i] < 16 )
                    strKey = strKey + "0";
                strKey = strKey + Convert.ToString(key[i], 16);
            }

			tb.Rows[0]["senha"]		= strKey;
            try
            {
                // ds was read from this same file first, so any other tables it held are written
                // back together with the updated row.
                ds.WriteXml( Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml");
                MessageBox.Show("Dados Gravados com Sucesso!", "Informativo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Log.gravaLog("Atualizado: Dados Internet", Color.DarkGreen);
                // The reconnect runs only after the write succeeds; an exception from the write,
                // the log or the reconnect all lead to the failure message below.
                mw.ReconectaServerEvverex();
            }
            catch
            {
                MessageBox.Show("Falha ao gravar!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

		}
        #endregion

	}

}
