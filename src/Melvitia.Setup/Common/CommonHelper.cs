using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Different shared functionality.
     *  </summary>
     */
    internal class CommonHelper
    {
        #region Pulic methods
        /** <summary>
         *  Encrypt or decrypt Obtaza connection parameter, which are stored in registry.
         *  </summary>
         *  <param name="input">Connection parameter to be encrypted/decrypted.</param>
         *  <returns>Encrypted/decrypted connection parameter.</returns>
         */
        public static string EncDecConnParsRegistryPwd(string input)
        {
            // Get string bytes.
            byte[] inBytes = System.Text.Encoding.Default.GetBytes(input);
            // The output holds exactly as many bytes as the encoded input, so an empty string
            // gives back an empty string.
            byte[] outBytes = new byte[inBytes.Length];

           // Xor input with the key.
            for (int i = 0; i < inBytes.Length; ++i)
            {
                // XOR with the same key undoes itself, which is why one method both encrypts and
                // decrypts. Applying it twice returns the original bytes.
                outBytes[i] = (byte)((int)inBytes[i] ^ Consts.CONNPARS_REGISTRY_KEY);
            }

            // Convert output to string.
            return System.Text.Encoding.Default.GetString(outBytes);
        }

        /** <summary>
         *  Find out which port is available on local host.
         *  </summary>
         *  <param name="possiblePorts">Array of possible ports that are checked
         *  in defined order.</param>
         *  <returns>First available port.</returns>
         *  <exception cref="System.Exception">If no available port is found.</exception>
         */
        public static int GetAvailPort(int[] possiblePorts)
        {
            // Try to find available port.
            foreach (int possiblePort in possiblePorts)
            {
                // Get info about listeners on local host.
                IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

                // See if port is used by some of the listeners.
                bool isPortUsed = endPoints.Any(item => item.Port == possiblePort);

                // If port is not used then fount the available one.
                if (!isPortUsed)
                {
                  // Output port.
                  return possiblePort;
                }
            }

            // Available port not found, exit.
            throw new Exception(LocalStr.NoAvailPortFnd);
        }

        #endregion Public methods
    }
}
