namespace dorderen.GUI
{
    partial class CreditWin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbl_nomeEmpresa = new System.Windows.Forms.Label();
            this.lbl_direitos = new System.Windows.Forms.Label();
            this.lnkLbl_site = new System.Windows.Forms.LinkLabel();
            this.lbl_versao = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbl_nomeEmpresa
            // 
            this.lbl_nomeEmpresa.AutoSize = true;
            this.lbl_nomeEmpresa.BackColor = System.Drawing.Color.Transparent;
            this.lbl_nomeEmpresa.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_nomeEmpresa.ForeColor = System.Drawing.Color.Transparent;
            this.lbl_nomeEmpresa.Location = new System.Drawing.Point(43, 151);
            this.lbl_nomeEmpresa.Name = "lbl_nomeEmpresa";
            this.lbl_nomeEmpresa.Size = new System.Drawing.Size(239, 15);
            this.lbl_nomeEmpresa.TabIndex = 0;
            this.lbl_nomeEmpresa.Text = "Exemplo Tecnologia S/A";
            // 
            // lbl_direitos
            // 
            this.lbl_direitos.AutoSize = true;
            this.lbl_direitos.BackColor = System.Drawing.Color.Transparent;
            this.lbl_direitos.ForeColor = System.Drawing.Color.Transparent;
            this.lbl_direitos.Location = new System.Drawing.Point(55, 182);
            this.lbl_direitos.Name = "lbl_direitos";
            this.lbl_direitos.Size = new System.Drawing.Size(214, 13);
            this.lbl_direitos.TabIndex = 1;
            this.lbl_direitos.Text = "© Copyright - Todos os Direitos Reservados";
            // 
            // lnkLbl_site
            // 
            this.lnkLbl_site.AutoSize = true;
            this.lnkLbl_site.BackColor = System.Drawing.Color.Transparent;
            this.lnkLbl_site.ForeColor = System.Drawing.Color.Transparent;
            this.lnkLbl_site.LinkColor = System.Drawing.Color.White;
            this.lnkLbl_site.Location = new System.Drawing.Point(79, 211);
            this.lnkLbl_site.Name = "lnkLbl_site";
            this.lnkLbl_site.Size = new System.Drawing.Size(166, 13);
            this.lnkLbl_site.TabIndex = 2;
            this.lnkLbl_site.TabStop = true;
            this.lnkLbl_site.Text = "http://www.fabricante.example";
            this.lnkLbl_site.VisitedLinkColor = System.Drawing.Color.Red;
            this.lnkLbl_site.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLbl_site_LinkClicked);
            // 
            // lbl_versao
            // 
            this.lbl_versao.AutoSize = true;
            this.lbl_versao.BackColor = System.Drawing.Color.Transparent;
            this.lbl_versao.Font = new System.Drawing.Font("Arial", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_versao.ForeColor = System.Drawing.Color.Black;
            this.lbl_versao.Location = new System.Drawing.Point(108, 101);
            this.lbl_versao.Name = "lbl_versao";
            this.lbl_versao.Size = new System.Drawing.Size(108, 23);
            this.lbl_versao.TabIndex = 3;
            this.lbl_versao.Text = "Versão 1.0";
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.White;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = System.Drawing.Color.Black;
            this.button1.Location = new System.Drawing.Point(125, 263);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // CreditWin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = global::dorderen.Properties.Resources.cred;
            this.ClientSize = new System.Drawing.Size(325, 338);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lbl_versao);
            this.Controls.Add(this.lnkLbl_site);
            this.Controls.Add(this.lbl_direitos);
            this.Controls.Add(this.lbl_nomeEmpresa);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreditWin";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVVEREX plugin";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbl_nomeEmpresa;
        private System.Windows.Forms.Label lbl_direitos;
        private System.Windows.Forms.LinkLabel lnkLbl_site;
        private System.Windows.Forms.Label lbl_versao;
        private System.Windows.Forms.Button button1;
    }
}
