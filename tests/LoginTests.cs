/*
 * Exercises Program.Entrar and its login dialog. With an empty login password the main window
 * comes straight back. Otherwise each typed password is checked, and three failures return no
 * window.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace dorderen.Tests
{
    public class LoginTests
    {
        [Fact]
        public void SenhaVaziaEntraSemPerguntar()
        {
            using (Ambiente a = new Ambiente())
            {
                List<Form> dialogos = new List<Form>();
                MainWin mw = null;
                // Every dialog shown would be added to the list, and none may appear when the
                // password is empty.
                Ambiente.ComDialogos(() => mw = Program.Entrar(), dialogos.Add);
                Assert.NotNull(mw);
                Assert.Empty(dialogos);
                mw.Dispose();
            }
        }

        // digita cada senha na janela de login e clica em ok; devolve as mensagens mostradas
        static List<string> Entra(out MainWin mw, params string[] senhas)
        {
            MainWin entrou = null;
            // The result goes through a local because a lambda cannot assign an out parameter. All
            // passwords are tried in the same login dialog, with one OK click each.
            List<string> mensagens = Ambiente.ComDialogos(() => entrou = Program.Entrar(), login =>
            {
                foreach (string senha in senhas)
                {
                    Ambiente.Controle<TextBox>(login, "txt_senha").Text = senha;
                    ((LoginWin)login).btn_ok.PerformClick();
                }
            });
            mw = entrou;
            return mensagens;
        }

        [Fact]
        public void SenhaErradaRecusadaECertaEntra()
        {
            using (new Ambiente(senhaLogin: "abc123"))
            {
                MainWin mw;
                List<string> mensagens = Entra(out mw, "errada", "abc123");
                Assert.Equal(new[] { "Sua senha está incorreta. Tente novamente." }, mensagens);
                Assert.NotNull(mw);
                mw.Dispose();
            }
        }

        [Fact]
        public void TresSenhasErradasEncerram()
        {
            using (new Ambiente(senhaLogin: "abc123"))
            {
                MainWin mw;
                // Three wrong tries give one message each, and Entrar returns null instead of a
                // window.
                List<string> mensagens = Entra(out mw, "x1", "x2", "x3");
                Assert.Equal(3, mensagens.Count);
                Assert.Null(mw);
            }
        }
    }
}
