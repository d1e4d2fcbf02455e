/*
 * Shows a credits dialog whose version label is built from the constructor argument; the OK button
 * closes it and the link passes the site address to Process.Start.
 */
using System;
using System.Windows.Forms;

namespace dorderen.GUI
{
    public partial class CreditWin : Form
    {
        public CreditWin(string v)
        {
            InitializeComponent();
            versao = v;
            // The designer's default version text is replaced, so the label shows "Versão "
            // followed by whatever string was passed.
            lbl_versao.Text = "Versão "+versao;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private string versao;

        private void lnkLbl_site_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.fabricante.example");
        }
    }
}
