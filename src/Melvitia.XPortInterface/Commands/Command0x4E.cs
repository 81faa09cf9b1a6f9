/*
 * Finds one device by serial number by broadcasting a query from each active IPv4 adapter in turn
 * and reading replies until one carries that serial. GetDeviceBySN takes its adapter list from the
 * base class and stops at the first adapter whose search succeeds. SearchCommand0x4EOverNIC binds
 * the discovery port on one adapter, sends the query and reads replies until a receive fails or
 * times out, or a match is found. A matching reply is decoded at fixed offsets, using the
 * base-class parsers for the serial, firmware and type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
namespace Melvitia.XPortInterface.Commands
{
    public class Command0x4E: XPortInterface
    {
        /// <summary>
        /// Reply offsets: four BCD serial bytes at 4, the enabled byte at 8, the type byte at 9,
        /// four firmware bytes at 11, a two-byte port at 15, one state byte at 17 and another
        /// client's four-byte IPv4 address at 18.
        /// </summary>
        private const byte DATA_IDX_SN = 4;
        private const byte DATA_IDX_ENABLED = 8;
        private const byte DATA_IDX_TYPE = 9;
        private const byte DATA_IDX_FW = 9 + 2;
        private const byte DATA_IDX_PORT = 9 + 2 + 4;
        private const byte DATA_IDX_STATE = 9 + 2 + 4 + 2; // 17
        private const byte DATA_IDX_IPOTHERS = 9 + 2 + 4 + 2 + 1; //18
        public Command0x4E(int receiveTimeout): base(receiveTimeout)
        {
        }
        public bool GetDeviceBySN(int serialNumber, 
                    out XPortInterfaceDataTypes.Command0x4EItem deviceItem)
        {
            bool devFound = false;
            deviceItem = null;
            List<IPAddress> interfaceList = XPortInterface.GetIPv4NetworkInterfaces();
            // The loop test stops at the first success, so later adapters are not searched once a
            // device is found.
            for (int idx = 0; !devFound && interfaceList.Count > idx; idx++)
            {
                #region search over all network interfaces
                // Each call reassigns deviceItem, so after a false result it holds whatever the
                // last adapter's search left, which can be a parsed non-matching reply rather than
                // null.
                devFound = SearchCommand0x4EOverNIC(interfaceList[idx], serialNumber, out deviceItem);
                #endregion //search over all network interfaces
            }
            return devFound;
        }

        /// <summary>
        /// Returns false when the local discovery port cannot be bound on this address, for example
        /// because another process already holds it, or when the query cannot be broadcast from it.
        /// </summary>
        private bool SearchCommand0x4EOverNIC(IPAddress addressInteraface,
            int serialNumber, out XPortInterfaceDataTypes.Command0x4EItem deviceItem)
        {
            deviceItem = null;
            bool devFound = false;
            // Placeholder only; ReceiveFrom overwrites it with each reply's sender.
            EndPoint remoteClient = new IPEndPoint(IPAddress.Any, 0);
            IPEndPoint localEndPoint = new IPEndPoint(addressInteraface, PORT_FIND_DEVICE);

            byte[] snBcd = new byte[4];
            Utils.ConvertUtils.Numerics.IntToBcd(serialNumber, snBcd, 0, 4);
            UdpClient udpClient;
            try
            {
                udpClient = new UdpClient(localEndPoint);
                udpClient.EnableBroadcast = true;
            }
            catch
            {
                return false;
            } //MPT location not aviable

        //#command
            // The serial number follows the 0x4E command byte, most significant pair first, in the
            // order that the replies carry it.
            byte[] command = new byte[] { 0x00, 0x00, 0x00, 0x4E, snBcd[0], snBcd[1], snBcd[2], snBcd[3] };
            try
            {
                // The query goes to the limited broadcast address on the same port the socket is
                // bound to, so replies sent back to that port reach this socket.
                udpClient.Send(command, command.Length, 
                    IPAddress.Broadcast.ToString(), PORT_FIND_DEVICE); 
            }
            catch
            {
                // Like an address whose port cannot be bound, the adapter is skipped, and its port
                // released.
                udpClient.Close();
                return false;
            }

            byte[] receivedData = new byte[1024];
        #region recieve returned answer
        // This timeout bounds each wait, so reading ends after one quiet period of this many
        // milliseconds; a value of 0 makes the socket wait indefinitely.
        udpClient.Client.ReceiveTimeout = ReceiveTimeout;
        int receive = 0;
        do
        {
            try
            {
                // A timeout throws a SocketException, which the catch below turns into the end of
                // the loop.
                receive = udpClient.Client.ReceiveFrom(receivedData, ref remoteClient);
                // The adapter's own broadcast comes back to it; it is ignored, and because receive
                // stays positive the next reply is read.
                if(!((IPEndPoint)remoteClient).Address.Equals(addressInteraface))
                {
                    deviceItem = new XPortInterfaceDataTypes.Command0x4EItem();
                    deviceItem.Adapter = addressInteraface;
                    deviceItem.IPAddress = ((IPEndPoint)remoteClient).Address;
                    // The serial number is decoded first so that replies from other devices are
                    // dropped before the remaining fields are parsed.
                    ParseSerialNumber(deviceItem, ref receivedData, DATA_IDX_SN);
                    if (deviceItem.SerialNumber != serialNumber)
                    {
                        // In a do-while, continue jumps to the while test; receive still holds a
                        // positive length, so the next reply is read.
                        continue;
                    }
                    deviceItem.EthernetEnabled = receivedData[DATA_IDX_ENABLED] == 1;
                    ParseFirmwareAndType(deviceItem, ref receivedData, 
                        DATA_IDX_FW, DATA_IDX_TYPE);
                    // BitConverter reads in host byte order, which is little-endian on common
                    // hosts.
                    deviceItem.Port = BitConverter.ToUInt16(receivedData, DATA_IDX_PORT); 
                    deviceItem.State = receivedData[DATA_IDX_STATE];
                    byte[] otherClientIP = new byte[4];
                    Array.Copy(receivedData, DATA_IDX_IPOTHERS, otherClientIP, 0, 4);
                    deviceItem.IPAddressOtherClient = new IPAddress(otherClientIP);
                    devFound = true;
                    // Forcing the count to zero ends the loop at the first match.
                    receive = 0;
                }

            }
            catch(Exception)
            {
                // Any failure ends reading, including a timeout or a parse exception; devFound
                // keeps the value it had.
                receive = 0;
            }
        } 
        while (receive > 0);
        udpClient.Close();
            #endregion //recieve returned answer
            return devFound;
        }

    }
}
