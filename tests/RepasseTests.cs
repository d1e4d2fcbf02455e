/*
 * Runs the relay end to end against the portal and receiver that Ambiente starts. For byte-level
 * checks it uses a TCP server built here from TcpListener. The helpers speak the framed,
 * TRijndael-encrypted protocol directly: Aceita waits for the app's connection, Quadro builds and
 * encrypts a frame to send, and Le reads and decrypts a given number of bytes. Results are read
 * back from the command file, the status labels and the logged messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using dorderen.Comunicação;
using Xunit;

namespace dorderen.Tests
{
    // o trabalho principal: comandos do site repassados ao servidor EVVEREX e as respostas devolvidas ao site
    public class RepasseTests
    {
        static string Campo(XmlDocument doc, string id, string campo)
        {
            // The XPath picks the Comando whose ID_Comando child equals id, then its child named
            // campo. For id "1" and campo "Status" the path is //Comando[ID_Comando='1']/Status.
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

        // um comando que não se converte em bytes falha uma vez: não é repetido nem dado como executado
        [Fact]
        public void ComandoIlegivelFalhaUmaVez()
        {
            using (Ambiente a = new Ambiente())
            {
                // Dropping the last digit leaves 19 hex characters, an odd count that cannot be
                // split into whole bytes.
                File.WriteAllText(a.ArquivoComandos, File.ReadAllText(a.ArquivoComandos).Replace("00100000000205010507", "0010000000020501050"));
                a.Receptor();
                a.Portal();
                a.Inicia();
                Assert.True(a.EsperaMensagem("Não há informações a serem processadas"));
                XmlDocument doc = new XmlDocument();
                doc.Load(a.ArquivoComandos);

                Assert.Equal("2", Campo(doc, "1", "Status"));
                Assert.Equal("1", Campo(doc, "2", "Status"));
                // Single requires exactly one of each message, so the unreadable command was not
                // retried.
                Assert.Single(a.Mensagens(), m => m == "Comando Executado com Sucesso");
                Assert.Single(a.Mensagens(), m => m == "Falha ao Executar e devolver a resposta para servidor");
            }
        }

        // quadro de 'tamanho' bytes começando em [0][tamanho][0 0 0 0], completado com zeros até blocos de 16, cifrado
        static byte[] Quadro(int tamanho, params byte[] dados)
        {
            // Rounds up to whole 16-byte blocks: tamanho 9 gives 16 bytes and tamanho 20 gives 32.
            // Byte 1 holds the size, the payload starts at offset 6, and every other byte stays
            // zero.
            byte[] q = new byte[(tamanho + 15) / 16 * 16];
            q[1] = (byte)tamanho;
            dados.CopyTo(q, 6);
            // The frame is encoded in place through ref, so q itself becomes the encrypted frame.
            new TRijndael(new byte[16]).AESEncode(ref q);
            return q;
        }

        static byte[] Le(Socket s, int tamanho)
        {
            byte[] dados = new byte[tamanho];
            // Receive may return fewer bytes than asked for, so the loop asks each time only for
            // what is still missing until the whole count has arrived. Decryption needs the full
            // blocks.
            for (int lidos = 0; lidos < tamanho; )
                lidos += s.Receive(dados, lidos, tamanho - lidos, SocketFlags.None);
            new TRijndael(new byte[16]).AESDecode(ref dados);
            return dados;
        }

        static Socket Aceita(TcpListener escuta)
        {
            // Polls up to 200 times at 100 ms, about 20 s, for a pending connection, then fails
            // the test if none came.
            for (int i = 0; i < 200 && !escuta.Pending(); i++)
                Thread.Sleep(100);
            Assert.True(escuta.Pending());
            Socket s = escuta.AcceptSocket();
            // Later Receive calls give up after 20 s instead of blocking the test forever.
            s.ReceiveTimeout = 20000;
            return s;
        }

        // o servidor ocupado na primeira conexão; na segunda, o logon do protocolo atual e dois quadros de dois
        // blocos (Ping, Impossível conectar) que chegam partidos: 1º bloco | 2º bloco e 1º do seguinte | 2º bloco
        [Fact]
        public void ServidorOcupadoLogonAtualEQuadrosPartidos()
        {
            using (Ambiente a = new Ambiente())
            {
                a.Portal(amostra: false);
                TcpListener escuta = new TcpListener(IPAddress.Loopback, a.PortaTcp);
                escuta.Start();
                Socket conexao = null;
                try
                {
                    // The server runs on its own task while the app starts on the test thread. The
                    // task returns the logon bytes it read so they can be checked afterwards.
                    Task<byte[]> servidor = Task.Run(() =>
                    {
                        // The first accepted connection gets one reply and is closed. The app must
                        // then connect again, and that second connection is kept as conexao.
                        using (Socket ocupado = Aceita(escuta))
                        {
                            ocupado.Send(Quadro(9, 1, 0xFF, (byte)'B'));
                            conexao = Aceita(escuta);
                        }
                        conexao.Send(Quadro(11, 3, 0xFF, (byte)'C', 600 >> 8, 600 & 0xFF));
                        byte[] logon = Le(conexao, 32);
                        conexao.Send(Quadro(9, 1, 0xFF, 0x10));
                        byte[] quadros = Quadro(20, 12, 0xFF, 0x50).Concat(Quadro(20, 12, 0xFF, 0x30)).ToArray();
                        // The two 32-byte frames make 64 bytes, and each pair here is an offset
                        // and a count. The sends carry bytes 0 to 15, then 16 to 47, then 48 to
                        // 63, so the middle send holds the end of the first frame and the start of
                        // the second.
                        foreach (int[] parte in new[] { new[] { 0, 16 }, new[] { 16, 32 }, new[] { 48, 16 } })
                        {
                            Thread.Sleep(1500); // a thread de recepção dorme 1 s quando não há dados
                            conexao.Send(quadros, parte[0], parte[1], SocketFlags.None);
                        }
                        return logon;
                    });
                    a.Inicia();
                    // Waits for the server task to finish every send before the messages are
                    // checked.
                    Assert.True(Ambiente.Esperar(() => servidor.IsCompleted));
                    Assert.True(a.EsperaMensagem("Impossível conectar"));
                    // A pause whose condition never holds, so any repeated message has time to
                    // appear before the Single checks.
                    Ambiente.Esperar(() => false, 2);

                    // [tamanho][1][17][senha: os 16 bytes decifrados][0][2][1][1][3][2][0][60], completado com zeros
                    byte[] esperado = new byte[32];
                    // Bytes 0 to 9 and 21 to 27 are set from the layout above, and every other
                    // byte must be zero.
                    new byte[] { 0, 28, 1, 17, (byte)'e', (byte)'v', (byte)'v', (byte)'1', (byte)'2', (byte)'3' }.CopyTo(esperado, 0);
                    new byte[] { 2, 1, 1, 3, 2, 0, 60 }.CopyTo(esperado, 21);
                    Assert.Equal(esperado, servidor.Result);
                    Assert.Single(a.Mensagens(), m => m == "Resposta desconhecida"); // o ocupado, uma vez
                    Assert.Single(a.Mensagens(), m => m == "Ping");
                    Assert.Single(a.Mensagens(), m => m == "Impossível conectar");
                }
                finally
                {
                    // Runs even when an assertion fails, so the listener port and the connection
                    // captured by the task are released before the Ambiente is disposed.
                    escuta.Stop();
                    if (conexao != null)
                        conexao.Close();
                }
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
                // Only the status label is checked, since reaching On-line shows that the older
                // logon was accepted.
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
                // The success text must never have been logged at all, not merely be followed by a
                // disconnect.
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
                // The portal is not running yet, so the app's first check of the site fails.
                Assert.True(a.EsperaMensagem("URL Não Encontrada"));
                Assert.Equal("Off-line", mw.lbl_site.Text);

                // The portal started here is picked up on the app's next check, after which
                // commands are polled again.
                a.Portal(amostra: false);
                Assert.True(a.EsperaMensagem("Site On-line"));
                Assert.True(a.EsperaMensagem("Não há informações a serem processadas"));
            }
        }
    }
}
