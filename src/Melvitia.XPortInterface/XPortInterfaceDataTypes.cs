using System;
using System.Net;
namespace Melvitia.XPortInterface
{
    /// <summary>
    /// The items the discovery commands fill in from device replies, and the event data that
    /// hands a found device on. Items keep reference equality, because FindDevice uses them as
    /// dictionary keys while it still fills them in.
    /// </summary>
    public static class XPortInterfaceDataTypes
    {
        /// <summary>
        /// Device family: the first firmware byte of a reply.
        /// </summary>
        public enum XPortInterfaceDevice : byte
        {
            XPortInterfaceMeasureId6 = 0x06,
            XPortInterfaceMeasureId7 = 0x07,
            XPortInterfaceMeasureId8 = 0x08
        }

        public class XPortInterfaceItem
        {
            public IPAddress Adapter { get; set; }
            public IPAddress IPAddress { get; set; }
            public Types.FirmwareType Firmware { get; private set; }
            public string Type { get; set; }
            public UInt16 TypeId { get; set; }
            public int SerialNumber { get; set; }
            public UInt16 Port { get; set; }
            public bool EthernetEnabled { get; set; }
            public XPortInterfaceItem()
            {
                Firmware = new Types.FirmwareType();
            }
        }

        public class FindDeviceItem : XPortInterfaceItem
        {
            public string MACAddress { get; set; }
            public string Description { get; set; }
        }

        public class Command0x4EItem : XPortInterfaceItem
        {
            public byte State { get; set; }
            public IPAddress IPAddressOtherClient { get; set; }
        }

        public class NewFindDeviceEventArgs : EventArgs
        {
            public FindDeviceItem Device { get; private set; }
            public NewFindDeviceEventArgs(FindDeviceItem device)
            {
                Device = device;
            }
        }
    }
}
