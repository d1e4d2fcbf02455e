#region Using Directives
using System;
using System.Security.Cryptography;
#endregion

namespace dorderen.Comunicação
{
    // AES (bloco de 128 bits) em ECB, sem preenchimento: o buffer deve ter tamanho múltiplo de 16
    class TRijndael
    {
        byte[] chave;

        public TRijndael(byte[] key)
        {
            chave = key;
        }

        public void AESEncode(ref byte[] dados)
        {
            dados = Transforma(dados, true);
        }

        public void AESDecode(ref byte[] dados)
        {
            dados = Transforma(dados, false);
        }

        // cada chamada usa seu próprio transformador: a thread de recepção e a de envio usam o mesmo objeto
        byte[] Transforma(byte[] dados, bool cripta)
        {
            using (Aes aes = Aes.Create())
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
