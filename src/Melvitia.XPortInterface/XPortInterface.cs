/*
 * Base for the discovery commands. It holds the shared discovery port and the receive timeout,
 * lists the IPv4 addresses of active non-loopback adapters, and decodes MAC, firmware/type and
 * serial fields from reply buffers at offsets the subclasses pass in. The parsers write into the
 * item passed to them. When the buffer is too short, ParseMACAddress throws and the other parsers
 * leave the item unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
namespace Melvitia.XPortInterface
{
    public class XPortInterface
    {
        /// <summary>
        /// Used both as the local bind port for broadcast searches and as the destination port of
        /// every query.
        /// </summary>
        protected const int PORT_FIND_DEVICE = 30718;
        /// <summary>
        /// In milliseconds; it is assigned to Socket.ReceiveTimeout before each series of receives.
        /// </summary>
        public int ReceiveTimeout { get; private set; }
        public XPortInterface(int receiveTimeout) 
        {
            ReceiveTimeout = receiveTimeout;
        }
        /// <summary>
        /// Returns one entry per IPv4 unicast address, so an adapter with two addresses is searched
        /// twice; with no active adapter the list is empty and the searches find nothing.
        /// </summary>
        public static List<IPAddress> GetIPv4NetworkInterfaces()
        {
            List<IPAddress> addressList = new List<IPAddress>();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        IPInterfaceProperties properties = networkInterface.GetIPProperties();
                        foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                addressList.Add(ip.Address);
                            }
                        }
                    }
                }
            }
            return addressList;
        }

        /// <summary>
        /// Formats six bytes as uppercase hex pairs joined by hyphens, for example 0x0A…0x0F
        /// becomes "0A-0B-0C-0D-0E-0F".
        /// </summary>
        protected string ParseMACAddress(byte[] aData, int offset)
        {
            if (aData.Length < (offset + 6))
            {
                throw new Exception("Data is corrupted.");
            }
            return BitConverter.ToString(aData, offset, 1) + "-" +
                BitConverter.ToString(aData, offset + 1, 1) + "-" +
                BitConverter.ToString(aData, offset + 2, 1) + "-" +
                BitConverter.ToString(aData, offset + 3, 1) + "-" +
                BitConverter.ToString(aData, offset + 4, 1) + "-" +
                BitConverter.ToString(aData, offset + 5, 1);
        }
        protected void ParseFirmwareAndType(XPortInterfaceDataTypes.XPortInterfaceItem aItem, ref byte[] aData,
            int offsetFirmware, int offsetType)
        {
            // Requires one byte more than the four firmware bytes need, and the type offset must
            // lie inside the buffer; otherwise the item is left unchanged.
            if (aData.Length > (offsetFirmware + 4) && aData.Length > offsetType)
            {
                // Copies into the item's existing Firmware.Data, so Firmware must already exist
                // and hold at least four bytes.
                Array.Copy(aData, offsetFirmware, aItem.Firmware.Data, 0, 4);
                // Builds the lookup key with the first firmware byte as the high byte. The type
                // byte is added only for the listed families; for example, firmware 0x04 with type
                // 0x12 gives 0x0412, while family 0x02 always gives 0x0200.
                UInt16 devTypeFW = (UInt16)(aData[offsetFirmware] * 256);
                switch (aData[offsetFirmware])
                {
                    case 0x01:
                    case 0x04:
                    case 0x06:
                    case 0x07:
                    case 0x08:
                        devTypeFW += aData[offsetType];
                        break;
                }
                // The device table is built on every call, and it loads myapp.xml from the entry
                // assembly's folder when that file exists.
                Melvitia.Types.DeviceTypes devTypes = new Melvitia.Types.DeviceTypes();
                string xmlFile = Path.GetDirectoryName(
                    System.Reflection.Assembly.GetEntryAssembly().Location) + "\\myapp.xml";
                if (File.Exists(xmlFile))
                {
                    devTypes.LoadAlternative(xmlFile);
                }
                UInt16 typeId = 0;
                // GetEthName returns the display name and passes the numeric type id back through
                // the ref argument.
                aItem.Type = devTypes.GetEthName(devTypeFW, ref typeId);
                aItem.TypeId = typeId;
            }
        }
        protected void ParseSerialNumber(XPortInterfaceDataTypes.XPortInterfaceItem aItem, 
            ref byte[] aData, int offset)
        {
            // The same one-extra-byte length rule applies; if the check fails, SerialNumber keeps
            // its previous value.
            if (aData.Length > (offset + 4))
            {
                aItem.SerialNumber = Melvitia.Utils.ConvertUtils.Numerics.BcdSnToInt(aData, offset);
            }
        }
    }
}
