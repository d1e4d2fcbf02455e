using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using dorderen;
using dorderen.Comunicação;
using stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dorderen.Tests
{
    // O ambiente de um teste: configuracao.xml e usuario.xml ao lado do executável (como o programa os lê),
    // os stand-ins em portas livres e a tela principal aberta por Program.Entrar
    class Ambiente : IDisposable
    {
        public const string PastaLog = "/tmp/dorderen_testes";
        public readonly int PortaTcp = PortaLivre(), PortaHttp = PortaLivre();
        public readonly string ArquivoComandos = PastaLog + "/comandos.xml";
        public MainWin Mw;
        List<Action> paradas = new List<Action>();
        string pastaDeTrabalho = Environment.CurrentDirectory;

        /// <summary>
        /// The defaults match Receptor's password and an empty login password, which lets Entrar
        /// skip the login dialog.
        /// </summary>
        public Ambiente(string senhaEvverex = "evv123", string senhaLogin = "")
        {
            if (Directory.Exists(PastaLog))
                Directory.Delete(PastaLog, true);
            Directory.CreateDirectory(PastaLog);
            File.Copy(Arquivo("comandos.xml"), ArquivoComandos);
            // The file goes to BaseDirectory, the folder the program reads from. tempo 1 is the
            // smallest value the Web tab accepts, and 12345plugin is the password Portal checks.
            File.WriteAllText(Arquivo("configuracao.xml"),
                "<configuracao><internet><servidor>127.0.0.1</servidor><porta_tcp>" + PortaTcp + "</porta_tcp>" +
                "<senha>" + Cripta(senhaEvverex) + "</senha><log>\\tmp\\dorderen_testes\\evverex.txt</log>" +
                "<pagina>http://127.0.0.1:" + PortaHttp + "/comandos</pagina>" +
                "<paginaReceiver>http://127.0.0.1:" + PortaHttp + "/receiver</paginaReceiver>" +
                "<tempo>1</tempo><senhaPlugin>" + Cripta("12345plugin") + "</senhaPlugin></internet></configuracao>");
            File.WriteAllText(Arquivo("usuario.xml"),
                "<usuarios><usuario><senha>" + Cripta(senhaLogin) + "</senha></usuario></usuarios>");
        }

        public static string Arquivo(string nome)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome);
        }

        /// <summary>
        /// Uses the Web tab's encoding: ASCII bytes zero-padded into one 16-byte block, encrypted,
        /// and written as 32 hex digits; text longer than 16 bytes makes CopyTo throw.
        /// </summary>
        public static string Cripta(string texto)
        {
            byte[] bloco = new byte[16];
            Encoding.ASCII.GetBytes(texto).CopyTo(bloco, 0);
            new TRijndael(new byte[16]).AESEncode(ref bloco);
            return BitConverter.ToString(bloco).Replace("-", "");
        }

        public static int PortaLivre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        public ReceptorEvverex Receptor(string senha = "evv123", bool protocoloAntigo = false, int porta = 0)
        {
            // A porta of 0 selects PortaTcp, the port written into configuracao.xml; Para is
            // queued for Dispose.
            ReceptorEvverex r = new ReceptorEvverex(porta == 0 ? PortaTcp : porta, senha, protocoloAntigo);
            paradas.Add(r.Para);
            return r;
        }

        // sem a amostra de comandos, o site só responde que não há comandos
        public void Portal(bool amostra = true)
        {
            // Rewriting the copy with an empty comandos root leaves the portal no pending
            // commands.
            if (!amostra)
                File.WriteAllText(ArquivoComandos, "<comandos />");
            paradas.Add(new PortalSite(PortaHttp, "12345plugin", ArquivoComandos).Para);
        }

        // como o programa: login (senha vazia) e a tela principal, que inicia a comunicação;
        // com 'pasta', iniciado de outra pasta de trabalho que não a do executável
        public MainWin Inicia(string pasta = null)
        {
            // Entrar returns null when the login fails, so Show assumes a successful login; with a
            // non-empty senhaLogin, this must run inside ComDialogos with a responder for the
            // login window.
            Environment.CurrentDirectory = pasta ?? pastaDeTrabalho;
            Mw = Program.Entrar();
            Mw.Show();
            return Mw;
        }

        public IEnumerable<string> Mensagens()
        {
            // Takes column 1 of each log row, and ToList copies the values so callers can
            // enumerate them while the grid keeps changing.
            return Mw.dtg_log.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value.ToString()).ToList();
        }

        public bool EsperaMensagem(string msg, int vezes = 1)
        {
            // Counts exact matches only, so vezes 2 waits until the same text has been logged
            // twice.
            return Esperar(() => Mensagens().Count(m => m == msg) >= vezes);
        }

        public static bool Esperar(Func<bool> condicao, int segundos = 40)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (!condicao() && DateTime.Now < limite)
            {
                // DoEvents lets the BeginInvoke calls from the communication threads run, so log
                // rows keep appearing while the loop waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked once more after the deadline, so a condition that becomes true on the last
            // pass still counts.
            return condicao();
        }

        // roda 'acao' respondendo às janelas modais que ela abre: as caixas de mensagem são fechadas
        // (e seus textos devolvidos), as outras vão para 'responde'
        public static List<string> ComDialogos(Action acao, Action<Form> responde = null)
        {
            List<string> mensagens = new List<string>();
            HashSet<Form> vistas = new HashSet<Form>();
            Exception erro = null;
            // A Windows Forms timer ticks on the window thread, including while a ShowDialog or
            // MessageBox loop inside acao is pumping messages, which lets it find and close those
            // windows.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // vistas makes sure each modal form is handled only once, even if it stays
                    // open over several ticks.
                    if (!f.Modal || !f.Visible || !vistas.Add(f))
                        continue;
                    // A form with a non-public instance field named msgbox_text is treated as a
                    // message box: its text is recorded and the form is closed.
                    FieldInfo texto = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (texto != null)
                    {
                        mensagens.Add((string)texto.GetValue(f));
                        f.Close();
                    }
                    else
                        // fora do Tick: as caixas que a resposta abrir são fechadas pelo próximo Tick
                        f.BeginInvoke(new MethodInvoker(delegate
                        {
                            try
                            {
                                responde(f);
                            }
                            catch (Exception e)
                            {
                                // Only the first error is kept, and closing the form lets acao
                                // continue; when responde is null, the call itself throws and ends
                                // up here.
                                erro = erro ?? e;
                                f.Close();
                            }
                        }));
                }
            };
            timer.Start();
            try
            {
                acao();
            }
            finally
            {
                // Disposing stops the timer even when acao throws.
                timer.Dispose();
            }
            // The error is rethrown only after acao has returned, with its original stack trace.
            if (erro != null)
                ExceptionDispatchInfo.Capture(erro).Throw();
            return mensagens;
        }

        public static T Controle<T>(Control pai, string nome) where T : Control
        {
            // Searches every nested control; Single throws unless exactly one control has that
            // name.
            return (T)pai.Controls.Find(nome, true).Single();
        }

        public void Dispose()
        {
            if (Mw != null && !Mw.IsDisposed)
                Mw.Close();
            foreach (Action para in paradas)
                para();
            Environment.CurrentDirectory = pastaDeTrabalho;
        }
    }
}
