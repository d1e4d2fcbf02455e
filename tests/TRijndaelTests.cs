/*
 * Checks TRijndael against the published AES-128 example by encrypting and then decrypting a
 * two-block frame in place.
 */
using System;
using System.Linq;
using dorderen.Comunicação;
using Xunit;

namespace dorderen.Tests
{
    public class TRijndaelTests
    {
        static byte[] Hex(string hex)
        {
            // Each pair of hex digits becomes one byte, so "0a0b" gives 10 and then 11.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        // FIPS-197, apêndice C.1 (AES-128); um quadro de dois blocos é cifrado bloco a bloco (ECB)
        [Fact]
        public void CifraEDecifraComoFips197()
        {
            TRijndael aes = new TRijndael(Hex("000102030405060708090a0b0c0d0e0f"));
            byte[] quadro = Hex("00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff");
            aes.AESEncode(ref quadro);
            // Both halves encrypt to the same block, so each 16-byte block is handled on its own.
            Assert.Equal(Hex("69c4e0d86a7b0430d8cdb78070b4c55a69c4e0d86a7b0430d8cdb78070b4c55a"), quadro);
            aes.AESDecode(ref quadro);
            Assert.Equal(Hex("00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff"), quadro);
        }
    }
}
