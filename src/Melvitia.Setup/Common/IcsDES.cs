using System.Security.Cryptography;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Single-block DES.
     *  </summary>
     */
    public static class IcsDES
    {
        /** <summary>
         *  Encrypts or decrypts one 8-byte block with an 8-byte key (ECB, no padding).
         *  </summary>
         *  <exception cref="System.Security.Cryptography.CryptographicException">The key is a known weak or semi-weak DES key.</exception>
         */
        public static void DES(byte[] input, byte[] output, byte[] key, bool encrypt)
        {
            using (var des = System.Security.Cryptography.DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, new byte[8]) : des.CreateDecryptor(key, new byte[8]))
                {
                    transform.TransformBlock(input, 0, 8, output, 0);
                }
            }
        }
    }
}
