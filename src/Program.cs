using System;
using System.Windows.Forms;
using dorderen.GUI;

namespace dorderen
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainWin mainWin = Entrar();
            if (mainWin != null)
                Application.Run(mainWin);

            // as threads de comunicação já foram paradas ao fechar a janela
            Environment.Exit(0);
        }

        // mostra a splash e pede a senha: devolve a tela principal, ou null quando o login não passa
        internal static MainWin Entrar()
        {
            splash tela = new splash();
            tela.Show();
            Application.DoEvents();

            MainWin mainWin = new MainWin();
            using (LoginWin login = new LoginWin(mainWin.Log))
            {
                tela.Close();

                // senha vazia entra direto; senão a janela de login pede a senha (três tentativas)
                if (!login.lerUserSenha())
                    login.ShowDialog();

                if (login.btn_ok.DialogResult == DialogResult.OK)
                    return mainWin;
            }
            mainWin.Dispose();
            return null;
        }
    }
}
