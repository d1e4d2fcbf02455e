/*
 * Drives the configuration dialog from the main window through its Internet, Web, Senha and
 * Arquivo de Log tabs, and checks what each tab shows, which message boxes appear and what changes
 * after a save. Each test builds an Ambiente, starts the receiver and portal when it needs them,
 * and opens the main window with a.Inicia. NaAba then opens the dialog on one tab and runs the
 * test's actions there. Results are checked in three places: the dialog messages that come back,
 * the app's messages through a.Mensagens and EsperaMensagem, and the files the app writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dorderen.GUI;
using stubs;
using Xunit;

namespace dorderen.Tests
{
    public class ConfiguracaoTests
    {
        // clica em Configurar na tela principal e roda 'acao' na aba pedida; devolve as mensagens mostradas
        static List<string> NaAba(MainWin mw, string aba, Action<TabPage> acao)
        {
            // The first lambda opens the dialog and the second receives it while it is shown.
            // Single throws unless exactly one tab has the given caption, so a renamed or
            // duplicated tab fails the test here. The dialog is closed after the action so that
            // the click returns and the messages can be collected.
            return Ambiente.ComDialogos(() => mw.btn_configurar.PerformClick(), conf =>
            {
                TabControl abas = Ambiente.Controle<TabControl>(conf, "tabControl");
                abas.SelectedTab = abas.TabPages.Cast<TabPage>().Single(p => p.Text == aba);
                acao(abas.SelectedTab);
                conf.Close();
            });
        }

        static TextBox Texto(Control aba, string nome)
        {
            return Ambiente.Controle<TextBox>(aba, nome);
        }

        static void Gravar(Control aba)
        {
            // The button is looked up from the tab passed in, the same way Texto finds the text
            // boxes.
            Ambiente.Controle<Button>(aba, "btn_gravar").PerformClick();
        }

        [Fact]
        public void InternetMostraGravaEReconectaNaNovaPorta()
        {
            using (Ambiente a = new Ambiente())
            {
                // The first receiver uses the default port a.PortaTcp, which the Internet tab must
                // show. The second waits on a free port that the test later types into the tab.
                ReceptorEvverex antigo = a.Receptor();
                int novaPorta = Ambiente.PortaLivre();
                a.Receptor(porta: novaPorta);
                a.Portal(amostra: false);
                MainWin mw = a.Inicia();
                Assert.True(a.EsperaMensagem("Evverex On-line"));
                // Stopping the old receiver after the first connection leaves only the receiver on
                // the new port able to accept the next connection.
                antigo.Para();

                string[] mostrados = null;
                List<string> mensagens = NaAba(mw, "Internet", aba =>
                {
                    // These are read before any edit, so they are the values loaded from the
                    // configuration.
                    mostrados = new[] { Texto(aba, "txt_ipServidor").Text, Texto(aba, "txt_tcp").Text, Texto(aba, "txt_senha").Text };
                    Texto(aba, "txt_tcp").Text = novaPorta.ToString();
                    Gravar(aba);
                });

                // The address, the default port and the password must come back exactly as
                // configured, in this order.
                Assert.Equal(new[] { "127.0.0.1", a.PortaTcp.ToString(), "evv123" }, mostrados);
                Assert.Equal(new[] { "Dados Gravados com Sucesso!" }, mensagens);
                Assert.True(a.EsperaMensagem("Evverex On-line", 2));
                // Together with the second "Evverex On-line", this shows that the old connection
                // dropped and a new one came up after the save.
                Assert.Contains("Desconectado", a.Mensagens());
            }
        }

        // um endereço que não se lê como IP não chega a criar o soquete; corrigido na aba Internet, grava e conecta
        [Fact]
        public void InternetCorrigeUmEnderecoInvalido()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor();
                a.Portal(amostra: false);
                string conf = Ambiente.Arquivo("configuracao.xml");
                // Appends a dot to the server address so that it no longer parses as an IP. The >
                // and < around it limit the replace to the element's text.
                File.WriteAllText(conf, File.ReadAllText(conf).Replace(">127.0.0.1<", ">127.0.0.1.<"));
                MainWin mw = a.Inicia();
                // Matches only the start of the error, because the rest of its text is not known.
                Assert.True(Ambiente.Esperar(() => a.Mensagens().Any(m => m.StartsWith("Erro ao conectar-se no servidor"))));

                int maximo = 0;
                List<string> mensagens = NaAba(mw, "Internet", aba =>
                {
                    // The limit is read before typing, so it is the box's own setting.
                    maximo = Texto(aba, "txt_ipServidor").MaxLength;
                    Texto(aba, "txt_ipServidor").Text = "127.0.0.1";
                    Gravar(aba);
                });

                Assert.True(maximo >= "255.255.255.255".Length);
                Assert.Equal(new[] { "Dados Gravados com Sucesso!" }, mensagens);
                Assert.True(a.EsperaMensagem("Evverex On-line"));
            }
        }

        // sem a tabela internet em configuracao.xml: avisa e segue; as abas Internet e Arquivo de Log a criam
        [Fact]
        public void SemConfiguracaoAvisaEGravaInternetELog()
        {
            using (Ambiente a = new Ambiente())
            {
                // An empty root element leaves the app with no internet settings to read.
                File.WriteAllText(Ambiente.Arquivo("configuracao.xml"), "<configuracao />");
                MainWin mw = null;
                // The main window is started inside ComDialogos so the message boxes raised at
                // startup are captured. The extra pause, whose condition never holds, gives the
                // second warning time to appear before collection ends.
                List<string> mensagens = Ambiente.ComDialogos(() => { mw = a.Inicia(); Ambiente.Esperar(() => false, 2); });
                const string semLog = "Impossível gravar o resgistro de log ou arquivo inexistente.";
                // The read failure comes first, then the log warning.
                Assert.Equal(new[] { "Falha na leitura do arquivo de configuração.", semLog }, mensagens);

                mensagens = NaAba(mw, "Internet", aba =>
                {
                    Texto(aba, "txt_ipServidor").Text = "127.0.0.1";
                    Texto(aba, "txt_tcp").Text = a.PortaTcp.ToString();
                    Gravar(aba);
                });
                // The log tab's messages are appended after the Internet tab's, so the expected
                // list below follows the order of the two saves.
                mensagens.AddRange(NaAba(mw, "Arquivo de Log", aba =>
                {
                    Texto(aba, "txt_log").Text = "\\tmp\\dorderen_testes\\evverex.txt";
                    Gravar(aba);
                }));

                // Each save shows the success box followed by the same log warning.
                Assert.Equal(new[] { "Dados Gravados com Sucesso!", semLog, "Dados Gravados com Sucesso!", semLog }, mensagens);
                // A message sent after both saves must still reach the app's message list.
                mw.MudaTexto("log configurado", System.Drawing.Color.DarkGreen);
                Assert.True(a.EsperaMensagem("log configurado"));
            }
        }

        [Fact]
        public void SenhaGravaSoQuandoAsSenhasConferem()
        {
            using (Ambiente a = new Ambiente())
            {
                // Both saves happen in one visit to the tab. The first has a mismatched
                // confirmation, and the second comes after only the confirmation box is changed.
                List<string> mensagens = NaAba(a.Inicia(Ambiente.PastaLog), "Senha", aba =>
                {
                    Texto(aba, "txt_novaSenha").Text = "nova1";
                    Texto(aba, "txt_confSenha").Text = "nova2";
                    Gravar(aba);
                    Texto(aba, "txt_confSenha").Text = "nova1";
                    Gravar(aba);
                });

                // The mismatch shows its own message and no success. Only the matching pair is
                // saved.
                Assert.Equal(new[] { "Algumas das senhas não conferem!", "Dados Gravados com Sucesso!" }, mensagens);
                // The expected value is lowercased before the search, so usuario.xml must hold the
                // lowercase form of Ambiente.Cripta("nova1").
                Assert.Contains(Ambiente.Cripta("nova1").ToLower(), File.ReadAllText(Ambiente.Arquivo("usuario.xml")));
                Assert.Contains("Atualizado: Dados Senha", a.Mensagens());
            }
        }

        [Fact]
        public void WebMostraGravaERelêASenhaDoPlugin()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Receptor();
                a.Portal();
                MainWin mw = a.Inicia();
                // Waiting for this message first ensures the app has already polled the portal
                // with the original plugin password.
                Assert.True(a.EsperaMensagem("Não há informações a serem processadas"));

                string[] mostrados = null;
                List<string> mensagens = NaAba(mw, "Web", aba =>
                {
                    // The two page URLs, the num_tempo value and the plugin password, all as
                    // loaded before any change.
                    mostrados = new[] { Texto(aba, "txt_pagina").Text, Texto(aba, "txt_paginaReceiver").Text,
                        Ambiente.Controle<NumericUpDown>(aba, "num_tempo").Value.ToString(), Texto(aba, "txt_senhaPlugin").Text };
                    // Four characters fall short of the five-character minimum. The longer
                    // password that follows is saved, and it no longer matches the portal's, which
                    // the last assertion detects.
                    Texto(aba, "txt_senhaPlugin").Text = "1234";
                    Gravar(aba);
                    Texto(aba, "txt_senhaPlugin").Text = "54321errada";
                    Gravar(aba);
                });

                string site = "http://127.0.0.1:" + a.PortaHttp;
                Assert.Equal(new[] { site + "/comandos", site + "/receiver", "1", "12345plugin" }, mostrados);
                Assert.Equal(new[] { "A senha do EVVEREX plugin deve ter ao menos 5 caracteres.", "Dados Gravados com Sucesso!" }, mensagens);
                Assert.Contains("Atualizado: Dados Web", a.Mensagens());
                Assert.True(a.EsperaMensagem("Senha do EVVEREX plugin Inválida!"));
            }
        }

        [Fact]
        public void LogRecusaPastaInexistenteEFormatoEPassaAoNovoArquivo()
        {
            using (Ambiente a = new Ambiente())
            {
                // um nome sem pasta fica na pasta de trabalho
                MainWin mw = a.Inicia(Ambiente.PastaLog);
                // Only novo.1 is created, so the naoexiste path must fail the directory check
                // while the novo.1 paths pass it.
                Directory.CreateDirectory(Ambiente.PastaLog + "/novo.1");

                string mostrado = null;
                List<string> mensagens = NaAba(mw, "Arquivo de Log", aba =>
                {
                    mostrado = Texto(aba, "txt_log").Text;
                    string pasta = "\\tmp\\dorderen_testes\\";
                    // Four saves in order: a missing folder, a .csv name, a bare file name and
                    // finally a valid .txt path, which is the one left in effect.
                    foreach (string log in new[] { pasta + "naoexiste\\log.txt", pasta + "novo.1\\log.csv", "local.txt", pasta + "novo.1\\log.txt" })
                    {
                        Texto(aba, "txt_log").Text = log;
                        Gravar(aba);
                    }
                });

                Assert.Equal("\\tmp\\dorderen_testes\\evverex.txt", mostrado);
                // There are five messages for four saves, so one of the saves shows two boxes.
                Assert.Equal(new[] { "Diretório não existe.", "Dados Gravados com Sucesso!",
                    "Formato de Arquivo diferente do padrão '.txt' ", "Dados Gravados com Sucesso!", "Dados Gravados com Sucesso!" }, mensagens);
                // The log file name gets an underscore and the day as dd-MM-yyyy before .txt, so
                // local.txt is written as local_ followed by that day.
                string dia = "_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
                // The bare name local.txt ends up in PastaLog, the folder the app was started
                // from.
                Assert.Contains("Atualizado: Configurações de Log", File.ReadAllText(Ambiente.PastaLog + "/local" + dia));
                Assert.Contains("Falha ao criar um novo Arquivo de Log, Formato Inválido!", a.Mensagens());
                mw.MudaTexto("mensagem depois da troca", System.Drawing.Color.DarkGreen);
                Assert.True(a.EsperaMensagem("mensagem depois da troca"));
                // Shows that messages sent after the last save go to the new log file inside
                // novo.1.
                Assert.Contains("mensagem depois da troca",
                    File.ReadAllText(Ambiente.PastaLog + "/novo.1/log" + dia));
            }
        }
    }
}
