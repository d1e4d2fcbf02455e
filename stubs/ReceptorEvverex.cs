// STAND-IN: substitui o servidor EVVEREX Receiver (que comanda os módulos), escrito a partir do que
// EvverexControl e HttpRequisicao enviam e esperam. Não executa nada: ecoa cada comando bem formado.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace stubs
{
    class ReceptorEvverex
    {
        const int VERSAO_PROTOCOLO = 600;
        static readonly byte[] chave = new byte[16]; // a chave toda zero de EvverexControl (keydefault)

        TcpListener escuta;
        string senha;
        bool protocoloAntigo;

        public ReceptorEvverex(int porta, string senha, bool protocoloAntigo)
        {
            this.senha = senha;
            this.protocoloAntigo = protocoloAntigo;
            escuta = new TcpListener(IPAddress.Loopback, porta);
            escuta.Start();
            new Thread(Aceita) { IsBackground = true }.Start();
        }

        public void Para()
        {
            escuta.Stop();
        }

        void Aceita()
        {
            try
            {
                while (true)
                {
                    Socket cliente = escuta.AcceptSocket();
                    new Thread(delegate () { Atende(cliente); }) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // parado
            }
        }

        void Atende(Socket cliente)
        {
            byte[] semId = new byte[4];
            try
            {
                // pedido de logon: serviço FFh, código 'C' (no protocolo atual seguido da versão)
                if (protocoloAntigo)
                    Envia(cliente, Quadro(semId, 1, 0xFF, (byte)'C'));
                else
                    Envia(cliente, Quadro(semId, 3, 0xFF, (byte)'C', VERSAO_PROTOCOLO >> 8, VERSAO_PROTOCOLO & 0xFF));

                // resposta: [tamanho][senha][0] no antigo, [tamanho][1][tam][senha][0]... no atual
                byte[] logon = Recebe(cliente);
                if (logon == null)
                    return; // o cliente fechou antes de responder
                int inicio = protocoloAntigo ? 2 : 4;
                int fim = Array.IndexOf(logon, (byte)0, inicio);
                string recebida = Encoding.ASCII.GetString(logon, inicio, (fim < 0 ? logon.Length : fim) - inicio);
                if (recebida != senha)
                {
                    Envia(cliente, Quadro(semId, 1, 0xFF, 0x20)); // senha errada
                    return;
                }
                Envia(cliente, Quadro(semId, 1, 0xFF, 0x10)); // logon confirmado

                byte[] comando;
                while ((comando = Recebe(cliente)) != null)
                    Envia(cliente, Responde(comando));
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                cliente.Close();
            }
        }

        // registros a partir do byte 6: [tamanho][tipo][dado]; tipo acima de 10 (exceto FFh) tem um segundo byte de tamanho
        static byte[] Responde(byte[] comando)
        {
            int k = 6;
            while (k + 1 < comando.Length)
            {
                byte tipo = comando[k + 1];
                if (tipo > 10 && tipo != 0xFF)
                    k += (k + 2 < comando.Length ? comando[k + 2] * 256 : 0) + comando[k] + 3;
                else
                    k += comando[k] + 2;
            }
            byte[] id = new byte[4];
            Array.Copy(comando, 2, id, 0, Math.Min(4, Math.Max(0, comando.Length - 2)));
            if (comando.Length < 8 || k != comando.Length)
                return Quadro(id, 1, 0xFF, 0x04); // formato inválido
            if (comando[7] == 0xFF || comando[7] == 0x04)
                return Quadro(id, 1, 0xFF, 0x02); // não suportado
            return comando; // executado: o módulo devolve o próprio comando
        }

        static byte[] Quadro(byte[] id, params int[] registros)
        {
            byte[] quadro = new byte[6 + registros.Length];
            quadro[0] = (byte)(quadro.Length >> 8);
            quadro[1] = (byte)quadro.Length;
            id.CopyTo(quadro, 2);
            for (int i = 0; i < registros.Length; i++)
                quadro[6 + i] = (byte)registros[i];
            return quadro;
        }

        // quadros em AES-128 ECB, completados com zeros até blocos de 16 bytes
        static void Envia(Socket cliente, byte[] quadro)
        {
            byte[] blocos = new byte[(quadro.Length + 15) / 16 * 16];
            quadro.CopyTo(blocos, 0);
            cliente.Send(Aes(blocos, true));
        }

        // devolve o quadro sem o preenchimento, ou null quando o cliente fecha a conexão
        static byte[] Recebe(Socket cliente)
        {
            byte[] primeiro = Le(cliente, 16);
            if (primeiro == null)
                return null;
            primeiro = Aes(primeiro, false);
            int tamanho = Math.Max(primeiro[0] * 256 + primeiro[1], 1);
            byte[] quadro = new byte[(tamanho + 15) / 16 * 16];
            primeiro.CopyTo(quadro, 0);
            if (quadro.Length > 16)
            {
                byte[] resto = Le(cliente, quadro.Length - 16);
                if (resto == null)
                    return null;
                Aes(resto, false).CopyTo(quadro, 16);
            }
            Array.Resize(ref quadro, tamanho);
            return quadro;
        }

        static byte[] Le(Socket cliente, int tamanho)
        {
            byte[] dados = new byte[tamanho];
            for (int lidos = 0, n; lidos < tamanho; lidos += n)
                if ((n = cliente.Receive(dados, lidos, tamanho - lidos, SocketFlags.None)) == 0)
                    return null;
            return dados;
        }

        static byte[] Aes(byte[] dados, bool cripta)
        {
            using (Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = chave;
                using (ICryptoTransform t = cripta ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    return t.TransformFinalBlock(dados, 0, dados.Length);
            }
        }
    }
}
