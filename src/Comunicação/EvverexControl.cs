/*
 * Runs a TCP client for the Evverex server on its own worker thread, driven by maqstate: 0 waits
 * for Connect to signal evento, 1 reads host and port from configuracao.xml and connects, retrying
 * every eight seconds, 2 marks the link offline, and 3 receives and handles frames. Traffic is
 * Rijndael-encrypted in 16-byte blocks, which are decrypted one by one and reassembled into
 * buf_rx. Before logon only service 0xFF frames count; a 'C' reply makes the worker send the
 * password, and 0x10 sets onLine. Once online, commands queued by Execute go out one per idle
 * pass, and other services reach the registered callbacks.
 */
#region Using Directives
using System;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.IO;
using System.Threading;
using dorderen.GUI;
using System.Collections;
using System.Text;
using System.Windows.Forms;
#endregion

namespace dorderen.Comunicação
{
    class EvverexControl : Comunicador
    {
        /// <summary>
        /// Multicast callback for decoded frames; the worker invokes it without a null check, so a
        /// handler must be registered through setRetExecute before frames arrive.
        /// </summary>
        RetExecute func_retorno;
        /// <summary>
        /// Status-text callback, also invoked without a null check, so setCurrentStatus must be
        /// called before Connect.
        /// </summary>
        CurrentStatus viewer;
        Thread running;
        /// <summary>
        /// AutoReset, so each Set releases a single WaitOne in state 0 and the handle then closes
        /// again.
        /// </summary>
        EventWaitHandle evento;
        Socket server;
        IPEndPoint ipep;
        /// <summary>
        /// Filled by Execute on the caller's thread and drained by the worker, hence the
        /// synchronized wrapper.
        /// </summary>
        ArrayList servicos;
        TRijndael cripto;
        HttpRequisicao http;
        MainWin Mw;

        private byte[] keydefault = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Scratch buffer for the logon frames built in state 3.
        /// </summary>
        Byte[] buf_tx;
        /// <summary>
        /// Holds the current reassembled plaintext frame; its 1300 bytes cap how much of any frame
        /// is kept.
        /// </summary>
        Byte[] buf_rx;

        /// <summary>
        /// Length last passed to WriteCriptoBuffer, before padding.
        /// </summary>
        int qtosenviou;
        int maqstate;
        /// <summary>
        /// Protocol version learned from the 'C' reply; getResources reports it only while online.
        /// </summary>
        int protver;
        bool ok;
        bool onLine;

        string senha;
        string host;
        int port;

        /// <summary>
        /// Raw ciphertext accumulated from the socket; rxtotal counts the valid bytes at its start.
        /// </summary>
        Byte[] rxbuffer;
        Byte[] bloco;
        int rxsize;
        int rxtotal;
        /// <summary>
        /// Index of the 16-byte block inside the frame being reassembled; 0 means the next block
        /// starts a frame and carries its length.
        /// </summary>
        int roundrx;
        /// <summary>
        /// Declared total length of that frame, counting its own two length bytes.
        /// </summary>
        int lenrx;

        public EvverexControl(HttpRequisicao Http, MainWin M)
        {
            http = Http;
            Mw = M;
            
            stopLock = new Object();
            stopped = false;
            stopping = false;

            maqstate = 0;
            onLine = false;
            servicos = ArrayList.Synchronized(new ArrayList());

            buf_tx = new Byte[256];
            buf_rx = new Byte[1300];

            rxbuffer = new Byte[1300];
            bloco = new Byte[16];

            rxtotal = 0;

            // One cipher object built from keydefault serves both WriteCriptoBuffer and the
            // decryption of received blocks.
            cripto = new TRijndael(keydefault);

            // Cria uma thread
            evento = new EventWaitHandle(false, EventResetMode.AutoReset);
            // The worker starts at once but sits in state 0 until Connect signals evento.
            running = new Thread(new ThreadStart(this.ExecuteThread));
            running.Start();
        }

        ~EvverexControl()
        {
           }

        /// <summary>
        /// Marks the link offline, sets state 0 and closes the socket; it does not set stopping, so
        /// ending the worker is left to Kill. Returns true even when no socket exists yet.
        /// </summary>
        public bool Stop()
        {
            onLine = false;
            maqstate = 0;
            if (server == null) return true;
            if (server.Connected) server.Shutdown(SocketShutdown.Both);
            server.Close();
            
            return true;
        }

        // recebe informacoes
        public void setConnectionInfo(string senha)
        {
            this.senha = senha;
        }


        #region suporte a thread
        /////////////////////////////////////////////////////////////////
        //                  SUPORTE A THREAD EM TEMPO REAL
        /////////////////////////////////////////////////////////////////
        private Object stopLock;
        private bool stopped;
        private bool stopping;

        /// <summary>
        /// Becomes true only in the worker's finally block, so Kill can wait on it until the thread
        /// has left ExecuteThread.
        /// </summary>
        public bool Stopped
        {
            get
            {
                lock (stopLock)
                    return stopped;
            }
        }

        /// <summary>
        /// The worker checks stopping at the top of each pass and inside reconectar, so a thread
        /// blocked in WaitOne also needs evento.Set to notice it.
        /// </summary>
        public void ThreadStop()
        {
            lock (stopLock)
                stopping = true;
        }

        private void SetStopped()
        {
            lock (stopLock)
                stopped = true;
        }
        /////////////////////////////////////////////////////////////////
        #endregion

        protected void ExecuteThread()
        {

            try
            {
                while (!stopping)
                {

                    switch (maqstate)
                    {
                        // aguardando o evento de conexão
                        case 0:
                            // Blocks until Connect or Kill sets the event.
                            evento.WaitOne();
                            break;
                        // Criando o soquete
                        case 1:
                            try
                            {

                                // If the config has no internet row, host and port keep their
                                // previous values; an unset host makes IPAddress.Parse throw into
                                // the retry path, and Parse also means the host must be a literal
                                // address, not a name.
                                lerPortHost();

                                ipep = new IPEndPoint(IPAddress.Parse(host), port);
                                server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                server.Connect(ipep);
                                // Moves on to state 2 only after a successful connect.
                                maqstate++;
                            }
                            catch (Exception ex)
                            {

                                viewer("Erro ao conectar-se no servidor: " + ex.Message);
                                Mw.MudaStatus("Evverex", onLine);
                                // Pauses about eight seconds before the next attempt, leaving
                                // early if stopping was set.
                                reconectar();
                                maqstate = 1;
                            }

                            break;
                        // conectado, Off-Line
                        case 2:
                            // Goes straight on to state 3 with the link marked offline, so the
                            // logon exchange starts from scratch after every reconnect.
                            maqstate++;
                            onLine = false;
                            Mw.MudaStatus("Evverex", onLine);
                            break;
                        // Online
                        case 3:

                            server.ReceiveTimeout = 1000;
                            rxsize = 0;

                            // Poll's timeout is in microseconds, so this waits only 1 ms; when
                            // nothing is ready the thread sleeps ReceiveTimeout, 1000 ms, which
                            // paces the idle loop and therefore the sending of queued commands.
                            if (server.Poll(1000, SelectMode.SelectRead))
                            {
                                try
                                {
                                    
                                    // Appends after the rxtotal bytes left from earlier passes,
                                    // since a block or frame can arrive split across receives.
                                    rxsize = server.Receive(rxbuffer, rxtotal, rxbuffer.Length - rxtotal, SocketFlags.Partial);
                                    // Zero bytes from a readable socket means the peer closed;
                                    // closing here lets the Connected check below send the machine
                                    // back to state 1.
                                    if (rxsize == 0)
                                    {
                                        server.Close();

                                    }
                                }
                                catch
                                {
                                    // Whatever state is set here, the Connected check just below
                                    // sets state 1 whenever the socket has dropped.
                                    if (!server.Connected) maqstate = 0;
                                }
                            }
                            else
                            {
                                 Thread.Sleep(server.ReceiveTimeout);
                            }
                            // Losing the connection returns to state 1, which reconnects and then
                            // repeats the logon.
                            if (!server.Connected)
                            {
                                maqstate = 1;
                                onLine = false;
                                rxsize = 0;
                                viewer("Desconectado");
                                Mw.MudaStatus("Evverex", onLine);
                            }

                            // processa variável recebida
                            if (rxsize != 0 || rxtotal >= 16)
                            {
                                // Runs on new bytes or on whole blocks left from a previous frame;
                                // ok turns true only once a complete frame sits in buf_rx.
                                ok = false;
                                rxtotal += rxsize;
                                // Consumes one 16-byte ciphertext block per pass; a partial block
                                // stays in rxbuffer for the next receive.
                                while (rxtotal >= 16)
                                {
                                    //copia primeiro bloco do que recebeu
                                    int j = 0;
                                    for (; j < 16; j++)
                                    {
                                        bloco[j] = rxbuffer[j];
                                    }

                                    //Descripta o primeiro bloco
                                    cripto.AESDecode(ref bloco);

                                    // Desloca o mapa de recepção (buffer)
                                    j = 0;
                                    // Moves the remaining bytes to the front so the next block
                                    // always starts at index 0.
                                    for (; j < (rxtotal - 16); )
                                    {
                                        rxbuffer[j] = rxbuffer[j + 16];
                                        j++;
                                    }

                                    rxtotal -= 16;

                                    // Verifica o tamanho recebido
                                    if (roundrx == 0)
                                    {
                                        // Only the first block of a frame carries the length,
                                        // big-endian: decrypted bytes 0x00, 0x14 give lenrx = 20.
                                        lenrx = (bloco[0] << 8) + bloco[1];
                                    }

                                    // põe no buffer definitivo a leitura (poderia fazer movimento de vetor , but ...)
                                    int i = 0;
                                    // Copies at most 16 bytes, stopping at the frame length or at
                                    // the end of buf_rx.
                                    for (; ((i < 16) && ((roundrx * 16 + i) < lenrx) && ((roundrx * 16 + i) < buf_rx.Length)); i++)
                                        buf_rx[i + (roundrx * 16)] = bloco[i];

                                    // Verificar se chegou ao final , senão conta mais um bloco
                                    if (((roundrx * 16 + i) == lenrx) || ((roundrx * 16 + i) == buf_rx.Length))
                                    {
                                        // Chegou ao fim , reinicia variáveis e da ok para próximas operações;
                                        // o que sobrou no buffer é do próximo quadro
                                        roundrx = 0;
                                        // With lenrx = 20 the first block copies 16 bytes and
                                        // roundrx becomes 1; the second copies 4, reaching 20, so
                                        // the frame is complete and its last 12 padding bytes are
                                        // dropped. Breaking out keeps later blocks in rxbuffer for
                                        // the next pass.
                                        ok = true;
                                        break;
                                    }
                                    else
                                        // Não chegou no fim do dado , contabiliza mais um bloco 16 bytes
                                        roundrx++;
                                }
                            }
                            else
                            {
                                // Não recebeu nada do servidor Evverex
                                ok = false;

                                // Esta online e existe comando para executar ????!!!
                                if (onLine)
                                {
                                    // Commands go out only while online and only on a pass where
                                    // nothing was received, one per pass; the rest wait in the
                                    // queue.
                                    if (servicos.Count != 0)
                                    {
                                        Byte[] comando = (Byte[])servicos[0];
                                        servicos.RemoveAt(0);
                                        // The first two bytes of a queued command hold its total
                                        // length big-endian: 0x00, 0x14 sends 20 bytes, padded to
                                        // 32.
                                        WriteCriptoBuffer(comando, comando[0] * 256 + comando[1]);
                                    }
                                }
                            }


                            // Processa o ok do fim da leitura da rede
                            //   => Comunicação com o Servidor Evverex Receiver
                            if (!onLine)
                            {
                                // não esta online e não recebeu servico FFh
                                if (ok)
                                {
                                    // Before logon a frame must carry service 0xFF at ID_ISEP + 5
                                    // and a total length equal to the byte at DADO plus 8, so DADO
                                    // = 1 requires length 9; otherwise it is reported and not
                                    // handled.
                                    if (buf_rx[(int)BUFPOS.ID_ISEP + 5] != 0xff)
                                    {
                                        viewer("Não está logado e recebi SERVICO diferente de FFh");
                                        ok = false;
                                    }
                                    if ((buf_rx[(int)BUFPOS.TAMANHO] != 0x00) || (buf_rx[(int)BUFPOS.TAMANHO + 1] != buf_rx[(int)BUFPOS.DADO] + 8))
                                    {
                                        viewer("Não está logado e recebi tamanho de dados diferente de tamanho+8");
                                        ok = false;
                                    }
                                }

                            }

                            if (ok)
                            {
                                // Calcula o tamanho colocado no buffer pelo servidor evverex
                                int len = buf_rx[(int)BUFPOS.TAMANHO] * 256 + buf_rx[(int)BUFPOS.TAMANHO + 1];
                                if (len > buf_rx.Length) len = buf_rx.Length;

                                // Servico do evverex
                                switch (buf_rx[(int)BUFPOS.ID_ISEP + 5])
                                {

                                    // msg de desconexão do servidor e logado e keep alive
                                    case 0xff:

                                        // Verifica se esta online ou não
                                        if (onLine)
                                        {
                                            // esta online então realiza o keep alive 
                                            func_retorno(buf_rx);
                                        }
                                        else
                                        {
                                            //verifica se é um keep alive ou está ocupado fazendo alguma coisa
                                            if (buf_rx[(int)BUFPOS.DADO + 2] == 'B')
                                            {
                                                // Seta do buffer valores de ocupado
                                                buf_rx[(int)BUFPOS.TAMANHO] = 0x00;
                                                // Rewrites buf_rx as a 9-byte service 0xFF frame
                                                // with a zeroed id and '@' where the 'B' was, drops
                                                // the connection and passes it to the callback; the
                                                // next pass finds the socket disconnected and
                                                // reconnects.
                                                buf_rx[(int)BUFPOS.TAMANHO + 1] = 9;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 0] = 0;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 1] = 0;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 2] = 0;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 3] = 0;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 4] = 0;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 5] = 0xff;
                                                buf_rx[(int)BUFPOS.ID_ISEP + 6] = (int)'@';
                                                server.Disconnect(true);
                                                onLine = false;
                                                func_retorno(buf_rx);
                                            }

                                            //verifica se é uma resposta de solicitação de logon
                                            else if (buf_rx[(int)BUFPOS.DADO + 2] == 'C')
                                            {
                                                // Verifica tamanho de dados 
                                                if (buf_rx[(int)BUFPOS.DADO] == 0x01)
                                                {
                                                    // A data size of 1 selects the short logon frame:
                                                    // two length bytes, the ASCII password and a zero
                                                    // terminator, so a 6-character password gives length
                                                    // 9.
                                                    protver = 500; // Indica a versão antiga do protocolo 
                                                    buf_tx[(int)BUFPOS.TAMANHO + 0] = 0;
                                                    buf_tx[(int)BUFPOS.TAMANHO + 1] = (byte)(senha.Length + 3);
                                                    Encoding.ASCII.GetBytes(senha).CopyTo(buf_tx, (int)BUFPOS.TAMANHO + 2);
                                                    // Index length − 1 is the byte just after the
                                                    // password, which becomes its terminator.
                                                    buf_tx[buf_tx[(int)BUFPOS.TAMANHO + 1] - 1] = 0x00;
                                                    WriteCriptoBuffer(buf_tx, buf_tx[(int)BUFPOS.TAMANHO + 1]);
                                                }
                                                else
                                                {
                                                    // Passa a ler o numero da versão do protocolo
                                                    protver = buf_rx[(int)BUFPOS.DADO + 3] * 256 + buf_rx[(int)BUFPOS.DADO + 4];
                                                    //Monta o pacote de resposta
                                                    buf_tx[(int)BUFPOS.TAMANHO + 0] = (byte)((4 + senha.Length + 8) >> 8);
                                                    // Here the version comes big-endian from DADO + 3
                                                    // and DADO + 4, so 0x01, 0xF4 gives 500, and the
                                                    // frame is the length, a 1, the password length plus
                                                    // one, the password with a zero, then seven fixed
                                                    // bytes: a 6-character password gives 4 + 6 + 8 = 18
                                                    // bytes.
                                                    buf_tx[(int)BUFPOS.TAMANHO + 1] = (byte)((4 + senha.Length + 8) & 0xff);
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 0] = 1;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 1] = (byte)(senha.Length + 1);
                                                    Encoding.ASCII.GetBytes(senha).CopyTo(buf_tx, (int)BUFPOS.ID_ISEP + 2);
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length] = 0x00;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 1] = 2;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 2] = 1;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 3] = 1;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 4] = 3;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 5] = 2;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 6] = 0;
                                                    buf_tx[(int)BUFPOS.ID_ISEP + 2 + senha.Length + 7] = 60;
                                                    // Sends exactly that computed length, which
                                                    // WriteCriptoBuffer pads to 32 bytes in the 18-byte
                                                    // example.
                                                    WriteCriptoBuffer(buf_tx, (int)BUFPOS.ID_ISEP + 2 + senha.Length + 8);
                                                }
                                            }

                                            // verifica se é uma mensagem de logon confirmado
                                            else if (buf_rx[(int)BUFPOS.DADO + 2] == 0x10)
                                            {
                                                // Logon confirmed: from now on queued commands are
                                                // sent and frames of other services reach the
                                                // callback.
                                                onLine = true;
                                                func_retorno(buf_rx);
                                                viewer("Online com o servidor remoto");
                                                Mw.MudaStatus("Evverex", onLine);
                                            }

                                            // Mensagem não reconhecida 
                                            else
                                            {
                                                // Any other logon reply drops the connection, so the
                                                // next pass reconnects and logs on again.
                                                server.Disconnect(true);
                                                onLine = false;
                                                Mw.MudaStatus("Evverex", onLine);
                                                func_retorno(buf_rx);
                                            }
                                        }
                                        break;

                                    // msg de teste do servidor e keep alive - mensagem de teste do servidor não será tratada
                                    case 0x04:
                                        // Service 0x04 frames are consumed and ignored.
                                        break;

                                    // qualquer outro servico 
                                    default:

                                        // Cria um buffer para chamar a função de retorno
                                        Byte[] tmp = new Byte[len];
                                        // Other services get a copy trimmed to the frame length,
                                        // unlike the 0xFF path, which passes buf_rx whole.
                                        int i = 0;
                                        for (; i < tmp.Length; i++)
                                        {
                                            tmp[i] = buf_rx[i];
                                        }

                                        // chama função de retorno
                                        func_retorno(tmp);
                                        break;
                                }
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // a thread termina: avisa o erro e mostra o Evverex Off-line
                onLine = false;
                // An exception escaping the loop ends the worker; Connect cannot restart it, since
                // the thread is only started in the constructor.
                viewer("Erro na comunicação com o servidor Evverex: " + ex.Message);
                Mw.MudaStatus("Evverex", onLine);
            }
            finally
            {
                // Releases Kill's wait loop whatever the exit path.
                SetStopped();
            }
        }

        // Envia a variável de dados passada por parãmetro multiplo de 16 bytes criptografada usando rijndael.
        public int WriteCriptoBuffer(Byte[] dados, int length)
        {
            try
            {
                // Armazena o tamanho real enviado
                qtosenviou = length;

                // Tratar ERRO: usuario deslogado da rede!
                if (!server.Connected) return 1;

                // Prepara os dados
                int i;
                // Rounds up to whole 16-byte blocks: 20 gives 32, 16 stays 16, and 0 gives 16
                // because integer division truncates toward zero.
                int lentmp = ((length - 1) / 16 + 1) * 16;
                Byte[] tmp = new Byte[lentmp];
                for (i = 0; i < length; i++) tmp[i] = dados[i];
                for (i = length; i < lentmp; i++) tmp[i] = 0;

                // Critopografa
                cripto.AESEncode(ref tmp);

                // Envia os dados pela rede
                server.Send(tmp);
                
            }
            catch {
                // Any exception, including one from a socket not yet created, is reported as 1.
                return 1; /* Unsacesfull! */
            }

            return 0;     /* Sucess! */
        }

        public bool IsConnected()
        {
            return onLine;
        }
        public bool Online
        {
            get
            {
                return onLine;
            }
        }

        public bool Connect()
        {
            // Only signals the worker; true says nothing about whether the connection works, which
            // is reported through viewer and MudaStatus.
            maqstate = 1;
            evento.Set();
            return true;
        }

        public bool Disconnect()
        {
            return Stop();
        }

        public int Execute(Byte[] comando)
        {
            // Commands wait here until the link is online; the result is the queue length after
            // adding.
            servicos.Add(comando);
            return servicos.Count;
        }
        
        public void setRetExecute(RetExecute funcao)
        {
            // += adds another handler on each call instead of replacing the previous one.
            func_retorno += funcao;
        }

        public void setCurrentStatus(CurrentStatus viewer)
        {
            this.viewer += viewer;
        }

        public int getLastError()
        {
            return 0;
        }

        public void getResources(ref ComResources r)
        {
            r.protocol = "Protocolo de comunicação entre Zalmelin e EVVEREX DLL";
            r.maxBufRx = 4*1024;
            r.maxBufTx = 4*1024;
            r.version = 0;
            // Version stays 0 while offline even when an earlier logon set protver.
            if (onLine)
            {
                r.version = protver;
            }
            
            return;
        }

       public void reconectar()
       {
            // 80 sleeps of 100 ms make an eight-second pause that still reacts to ThreadStop
            // within about 100 ms.
            for (int r = 0; r < 80; r++)
            {
                Thread.Sleep(100);
                if (stopping) return;
            }
        }

        public void lerPortHost()
        {
            DataSet config = new DataSet();
            try
            {
                // A missing or unreadable file is ignored, leaving an empty DataSet.
                config.ReadXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\configuracao.xml", XmlReadMode.InferSchema);
                    
            }
            catch
            {

            }
                   
            DataTable dt_config_int = config.Tables["internet"];
            if (dt_config_int == null)
            {
                // Creating the table avoids a null reference; with no rows, host and port keep
                // their previous values.
                config.Tables.Add("internet");
                dt_config_int = config.Tables["internet"];
            }
            
            if (dt_config_int.Rows.Count > 0)
            {
                host = dt_config_int.Rows[0]["servidor"].ToString();
                // Convert.ToInt32 throws on a non-numeric porta_tcp; called from state 1, that is
                // caught there and retried.
                port = Convert.ToInt32(dt_config_int.Rows[0]["porta_tcp"].ToString());
            }
        }

        public void Kill()
        {
            // Both branches stop the worker the same way, setting stopping, waking it in case it
            // waits in state 0 and spinning until Stopped, but only when online is the socket then
            // shut down and closed.
            if (onLine == true)
            {
                onLine = false;
                this.ThreadStop();
                evento.Set();
                // Spins without sleeping until the worker's finally has run, which can take about
                // a second while the worker is in its idle sleep.
                do { ; } while (Stopped == false);
                if (server.Connected) server.Shutdown(SocketShutdown.Both);
                server.Close();
                viewer("Fecha a Comunicação com o Servidor Evverex Receiver");
            }
            else { this.ThreadStop(); evento.Set(); do { ;} while (Stopped == false);}
            
        }

    }
}
