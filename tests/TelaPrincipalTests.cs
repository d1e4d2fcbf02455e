/*
 * Checks the main window: messages reach the app's list and the daily log file, and the About
 * dialog shows the version.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace dorderen.Tests
{
    public class TelaPrincipalTests
    {
        [Fact]
        public void MensagensVaoParaAGradeEParaOArquivoDoDia()
        {
            using (Ambiente a = new Ambiente())
            {
                // iniciado de outra pasta, lê usuario.xml e configuracao.xml da sua
                Assert.Empty(Ambiente.ComDialogos(() => a.Inicia(Ambiente.PastaLog)));
                Assert.True(a.EsperaMensagem("Conectando..."));
                // The daily file is evverex_ followed by the day as dd-MM-yyyy, inside PastaLog.
                string arquivo = Ambiente.PastaLog + "/evverex_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
                Assert.Contains(" Conectando...", File.ReadAllText(arquivo));
            }
        }

        [Fact]
        public void SobreMostraAVersao()
        {
            using (Ambiente a = new Ambiente())
            {
                MainWin mw = a.Inicia();
                string versao = null;
                Ambiente.ComDialogos(() => mw.btn_sobre.PerformClick(), creditos =>
                {
                    // Read while the credits dialog is open, which is then closed so that the
                    // click returns.
                    versao = Ambiente.Controle<Label>(creditos, "lbl_versao").Text;
                    creditos.Close();
                });
                Assert.Equal("Versão 1.0", versao);
            }
        }
    }
}
