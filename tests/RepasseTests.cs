using System.Xml;
using Xunit;

namespace dorderen.Tests
{
    // o trabalho principal: comandos do site repassados ao servidor EVVEREX e as respostas devolvidas ao site
    public class RepasseTests
    {
        static string Campo(XmlDocument doc, string id, string campo)
        {
            return doc.SelectSingleNode("//Comando[ID_Comando='" + id + "']/" + campo).InnerText;
        }

        [Fact]
        public void RepassaOsComandosEDevolveAsRespostas()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor();
                a.Portal();
                MainWin mw = a.Inicia();
                // o site só responde que não há comandos depois de gravar as respostas de ambos
                Assert.True(a.EsperaMensagem("Não há informações a serem processadas"));
                XmlDocument doc = new XmlDocument();
                doc.Load(a.ArquivoComandos);

                Assert.Equal("On-line", mw.lbl_evverex.Text);
                Assert.Equal("On-line", mw.lbl_site.Text);
                Assert.Equal("2", Campo(doc, "1", "Status"));
                Assert.Equal("14", Campo(doc, "2", "Status"));
                Assert.Equal("01000012157", Campo(doc, "1", "Resposta")); // o módulo devolveu o comando
                Assert.Equal("09000212554", Campo(doc, "2", "Resposta")); // FFh 04h: formato inválido
                Assert.Contains("Comando no formato inválido", a.Mensagens());
            }
        }

        [Fact]
        public void EntraNoServidorPeloProtocoloAntigo()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor(protocoloAntigo: true);
                a.Portal(amostra: false);
                MainWin mw = a.Inicia();
                Assert.True(Ambiente.Esperar(() => mw.lbl_evverex.Text == "On-line"));
            }
        }

        [Fact]
        public void SenhaErradaNoServidorFicaOffLine()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor(senha: "outra");
                MainWin mw = a.Inicia();
                Assert.True(a.EsperaMensagem("Desconectado / Senha Errada"));
                Assert.Equal("Off-line", mw.lbl_evverex.Text);
                Assert.DoesNotContain("Online com o servidor remoto", a.Mensagens());
            }
        }

        // a thread de leitura espera 30 s antes de verificar o site de novo
        [Fact]
        public void SiteForaDoArFicaOffLineAteVoltar()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor();
                MainWin mw = a.Inicia();
                Assert.True(a.EsperaMensagem("URL Não Encontrada"));
                Assert.Equal("Off-line", mw.lbl_site.Text);

                a.Portal(amostra: false);
                Assert.True(a.EsperaMensagem("Site On-line"));
                Assert.True(a.EsperaMensagem("Não há informações a serem processadas"));
            }
        }
    }
}
