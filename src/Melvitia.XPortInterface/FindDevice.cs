/*
 * Discovers devices on every active IPv4 adapter by broadcasting a query, then questions each
 * responder separately on pool threads to fill in firmware, type, port, serial number and
 * description. StartFindDevice resets the result list and the wait handles, then runs
 * SearchFindDeviceOverNIC for each adapter one after another, raises CompleteFindDeviceEvent and
 * clears FindDeviceWorking. Each reply gets a FindDeviceItem and a ManualResetEvent. DoWork fills
 * in the item through unicast requests, appends it under lockerDeviceList and raises
 * NewDeviceEvent, then sets the handle the adapter search is waiting on. StartFindDevice blocks
 * its caller until every adapter has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
namespace Melvitia.XPortInterface
{
    public class FindDevice:XPortInterface
    {
        /// <summary>
        /// True from the reset in StartFindDevice until after CompleteFindDeviceEvent has been
        /// raised; while it is true, a new call returns false.
        /// </summary>
        public bool FindDeviceWorking { get; private set; }
        /// <summary>
        /// A new list is created for each run, so a reference taken earlier from FindDeviceList
        /// keeps the previous run's devices.
        /// </summary>
        private List<XPortInterfaceDataTypes.XPortInterfaceItem> findDeviceList;
        public List<XPortInterfaceDataTypes.XPortInterfaceItem> FindDeviceList { get { return findDeviceList; } }
        /// <summary>
        /// Replaced together with the list at each run; AddDevice locks on it.
        /// </summary>
        private object lockerDeviceList;
        /// <summary>
        /// The CMD_OFFSET offsets give the firmware at 82, the type at 86, the enabled byte at 81,
        /// the port at 88 and the serial at 90. DATA_IDX_MS_ETH_PORT and DATA_IDX_ML_ETH_PORT both
        /// evaluate to 88.
        /// </summary>
        private const byte CMD_OFFSET = 72;
        private const byte DATA_IDX_FIRMWARE_VERSION = CMD_OFFSET + 10; //82-72 = 10
        private const byte DATA_IDX_DEVICE_TYPE = CMD_OFFSET + 10 + 4; //86-72 = 14
        private const byte DATA_IDX_MS_ETH_ENABLED = CMD_OFFSET + 9; //81-72 = 9
        private const byte DATA_IDX_MS_ETH_PORT = CMD_OFFSET + 9 + 7; //88-72=16; 14+9
        /// <summary>
        /// The description offsets are absolute, not relative to CMD_OFFSET. Offset 36 is used when
        /// IsHistoryDevice reports old firmware.
        /// </summary>
        private const byte DATA_IDX_DEV_DESCR = 4; //hardcode 4
        private const byte DATA_IDX_DEV_DESCR_OLD = 36; //hardcode 36
        private const byte DATA_IDX_ML_ETH_PORT = CMD_OFFSET + 9 + 7; //88-72=16; 14+9+3(sn+etn_port)
        private const byte DATA_IDX_ML_SN = CMD_OFFSET + 9 + 9; //90-72=18; 14+9+7(type+port)
        /// <summary>
        /// The MAC address is read from the broadcast reply, not from the later unicast replies.
        /// </summary>
        private const byte DATA_IDX_MAC = 24;
        /// <summary>
        /// NewDeviceEvent is raised on pool threads, so handlers can run concurrently with each
        /// other. CompleteFindDeviceEvent is raised on the thread that called StartFindDevice.
        /// </summary>
        public event EventHandler NewDeviceEvent;
        public event EventHandler CompleteFindDeviceEvent;
        /// <summary>
        /// One wait handle per responder. The search waits on all of them before moving to the next
        /// adapter. The dictionary is cleared, and its handles disposed, at the start of each run, so
        /// later adapters wait on handles that are already set. Pool threads look handles up while
        /// the search adds new ones, so both lock the dictionary.
        /// </summary>
        private Dictionary<XPortInterfaceDataTypes.XPortInterfaceItem, ManualResetEvent> resetEvents 
                            = new Dictionary<XPortInterfaceDataTypes.XPortInterfaceItem, ManualResetEvent>();
        public FindDevice(int receiveTimeout) : base(receiveTimeout)
        {
        }

        private void SearchFindDeviceOverNIC(IPAddress addressInteraface)
        {
            EndPoint remoteClient = new IPEndPoint(IPAddress.Any, 0);
            // This binds the shared discovery port on this adapter, so adapters are searched one
            // at a time.
            IPEndPoint localEndPoint = new IPEndPoint(addressInteraface, PORT_FIND_DEVICE);

            UdpClient udpClient;
            try
            {
                udpClient = new UdpClient(localEndPoint);
                udpClient.EnableBroadcast = true;
            }
            catch
            {
                return;
            } //MPT location not aviable

        //#command for find devices 
            byte[] command = new byte[] { 0x00, 0x00, 0x00, 0xf6 };
            try
            {
                udpClient.Send(command, command.Length, 
                                                IPAddress.Broadcast.ToString(), PORT_FIND_DEVICE); 
            }
            catch
            {
                // Like an address whose port cannot be bound, the adapter is skipped, and its port
                // released.
                udpClient.Close();
                return;
            }

            byte[] receivedData = new byte[1024];
            #region recieve returned answer
            udpClient.Client.ReceiveTimeout = ReceiveTimeout;
            int receive = 0;
            do
            {
                try
                {
                    receive = udpClient.Client.ReceiveFrom(receivedData, ref remoteClient);
                    // Replies from the adapter's own address are the broadcast echoing back and
                    // are ignored.
                    if(!((IPEndPoint)remoteClient).Address.Equals(addressInteraface))
                    {
                        XPortInterfaceDataTypes.FindDeviceItem fd = new XPortInterfaceDataTypes.FindDeviceItem();
                        fd.Adapter = addressInteraface;
                        fd.IPAddress = ((IPEndPoint)remoteClient).Address;
                        fd.MACAddress = ParseMACAddress(receivedData, 
                            DATA_IDX_MAC);
                        // The handle is registered before the work item is queued, so DoWork
                        // always finds its entry when it sets it.
                        lock (resetEvents)
                        {
                            resetEvents.Add(fd, new ManualResetEvent(false));
                        }
                        // Detail queries run concurrently with this loop, which keeps reading
                        // broadcast replies until the timeout.
                        ThreadPool.QueueUserWorkItem(new 
                            WaitCallback(DoWork), fd);
                    }

                }
                catch(Exception)
                {
                    receive = 0;
                }
            } while (receive > 0);
            udpClient.Close();
            #endregion //recieve returned answer
            if (resetEvents.Count > 0)
            {
                // One handle at a time: WaitAll accepts at most 64 handles, and a run may have more
                // responders.
                foreach (ManualResetEvent resetEvent in resetEvents.Values.ToArray())
                {
                    // This blocks until the responder's DoWork sets the handle, which takes at
                    // least the time of its unicast queries.
                    resetEvent.WaitOne();
                }
            }
        }

        /// <summary>
        /// DoWork runs one or two unicast request/reply rounds, each able to wait up to
        /// ReceiveTimeout, before the handle is set.
        /// </summary>
        private void DoWork(object state)
        {
            XPortInterfaceDataTypes.FindDeviceItem item = state as XPortInterfaceDataTypes.FindDeviceItem;
            GetDataFromDevices(item);
            AddDevice(item);
            lock (resetEvents)
            {
                resetEvents[item].Set();
            }
        }

        private void AddDevice(XPortInterfaceDataTypes.FindDeviceItem di)
        {
            bool lockTaken = false;
            try
            {
                // The lockTaken form makes the finally block release the monitor only if it was
                // acquired.
                Monitor.Enter(lockerDeviceList, ref lockTaken);
                findDeviceList.Add(di);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockerDeviceList);
                }
            }

            // The event is raised outside the lock, so a slow handler does not block other pool
            // threads from adding devices.
            if (NewDeviceEvent != null)
            {
                NewDeviceEvent(this,
                    new XPortInterfaceDataTypes.NewFindDeviceEventArgs(di));
            }
        }

        public bool StartFindDevice()
        {
            // When a run is already in progress the call returns false and does nothing; otherwise
            // it searches synchronously and returns true.
            if (!FindDeviceWorking)
            {
                findDeviceList = new List<XPortInterfaceDataTypes.XPortInterfaceItem>();
                lockerDeviceList = new object();
                // All handles from the previous run were waited on before that run ended, so they
                // can be disposed here.
                foreach (ManualResetEvent resetEvent in resetEvents.Values)
                {
                    resetEvent.Dispose();
                }
                resetEvents.Clear();
                FindDeviceWorking = true;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockerDeviceList, ref lockTaken);
                    findDeviceList.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockerDeviceList);
                    }
                }

                List<IPAddress> interfaceList = XPortInterface.GetIPv4NetworkInterfaces();
                foreach (IPAddress ip in interfaceList)
                {
                    // Each call returns only after every responder on that adapter has been
                    // processed.
                    SearchFindDeviceOverNIC(ip);
                }
                if (CompleteFindDeviceEvent != null)
                {
                    CompleteFindDeviceEvent(this, new EventArgs());
                }
                FindDeviceWorking = false;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the lower three firmware bytes as one number per family. For example, family
        /// 0x01 below 0x040500 (4.5.0) counts as old.
        /// </summary>
        private bool IsHistoryDevice(Types.FirmwareType aFw)
        {
            // Second example: Data {0x02, 0x05, 0x01, 0x09} gives fw 0x050109, which is below
            // 0x050200, so the device counts as old. Any other family byte counts as current.
            uint fw = (uint)((aFw.Data[1] << 16) +
                (aFw.Data[2] << 8) + aFw.Data[3]);
            switch (aFw.Data[0])
            {
                case 0x01:
                    return fw < 0x040500;
                case 0x02:
                    return fw < 0x050200;
                case 0x04:
                    return fw < 0x040200;
                default:
                    return false;
            }
        }

        private void ParsePort(XPortInterfaceDataTypes.XPortInterfaceItem aItem,
                ref byte[] aData, int aDataLen)
        {
            // Only a reply of exactly 130 bytes is parsed; for any other length, including 0 after
            // a failed read, Port keeps its previous value.
            if (aDataLen == 130)
            {
                // The byte at the firmware offset selects the case. For XPortInterfaceMeasureId7
                // and any value not listed, Port is left unchanged. Both remaining cases read
                // offset 88.
                switch ((XPortInterfaceDataTypes.XPortInterfaceDevice)aData[DATA_IDX_FIRMWARE_VERSION])
                {
                    case XPortInterfaceDataTypes.XPortInterfaceDevice.XPortInterfaceMeasureId7:
                        {
                            break;
                        }
                    case XPortInterfaceDataTypes.XPortInterfaceDevice.XPortInterfaceMeasureId6:
                        {
                            aItem.Port = BitConverter.ToUInt16(aData, DATA_IDX_ML_ETH_PORT);
                            break;
                        }
                    case XPortInterfaceDataTypes.XPortInterfaceDevice.XPortInterfaceMeasureId8:
                        {
                            aItem.Port = BitConverter.ToUInt16(aData, DATA_IDX_MS_ETH_PORT);
                            break;
                        }
                }
            }
        }

        private void ParseDescription(XPortInterfaceDataTypes.FindDeviceItem aItem,
                ref byte[] aData, int aDataLen)
        {
            // As in ParsePort, only a 130-byte reply is parsed; otherwise Description keeps its
            // previous value.
            if (aDataLen == 130)
            {
                byte descrOffset = DATA_IDX_DEV_DESCR;
                if (IsHistoryDevice(aItem.Firmware))
                {
                    descrOffset = DATA_IDX_DEV_DESCR_OLD;
                }
                int size = 0;
                // The loop counts bytes up to the first zero, but at most 65. For example, bytes
                // 'A','B',0 at offset 4 give size 2 and "AB".
                while (aData[size + descrOffset] != 0 && size < 65)
                {
                    size++;
                }

                byte[] descrBytes = new byte[size];
                Array.Copy(aData, descrOffset, descrBytes, 0, size);
                // ASCII decoding turns any byte above 0x7F into '?'.
                aItem.Description = System.Text.Encoding.ASCII.GetString(descrBytes);
            }
        }
        private void GetDataFromDevices(XPortInterfaceDataTypes.FindDeviceItem aDItem)
        {
            byte[] command = new byte[] { 0, 0, 0, 0xe4 };
            byte[] buf = new byte[1024];
            // On failure datalen is 0 and buf stays zeroed, and ParseFirmwareAndType still runs on
            // it. The length checks in ParsePort and ParseDescription then skip those two.
            int datalen = ReadDataFrom(ref buf, command,
                aDItem.Adapter.ToString(), aDItem.IPAddress.ToString());
            //get type and firmware
            ParseFirmwareAndType(aDItem, ref buf, DATA_IDX_FIRMWARE_VERSION,
                                           DATA_IDX_DEVICE_TYPE);
            //get port and other params by firmware (Type)
            ParsePort(aDItem, ref buf, datalen);
            //get description
            if (IsHistoryDevice(aDItem.Firmware))
            {
                // For old firmware a second query replaces buf and datalen, so the enabled byte,
                // the serial and the description below come from this second reply.
                command = new byte[] { 0, 0, 0, 0xe6 };
                datalen = ReadDataFrom(ref buf, command,
                    aDItem.Adapter.ToString(), aDItem.IPAddress.ToString());
            }
            //ms have a serial number
            if (aDItem.TypeId == Types.DeviceTypes.MULTILOGGER_ID)
            {
                // Only items whose type id equals MULTILOGGER_ID get the enabled flag and the
                // serial number; other items keep their defaults.
                aDItem.EthernetEnabled = buf[DATA_IDX_MS_ETH_ENABLED] == 1;
                ParseSerialNumber(aDItem, ref buf, DATA_IDX_ML_SN);
            }
            ParseDescription(aDItem, ref buf, datalen);

        }

        private int ReadDataFrom(ref byte[] aBuf, byte[] aCommand, string aAdapter, 
            string aAddress)
        {
            // Port 0 lets the system pick a free local port, so several pool threads can query
            // devices at the same time on one adapter.
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(aAdapter), 0);
            EndPoint deviceClient = new IPEndPoint(IPAddress.Parse(aAddress), PORT_FIND_DEVICE);
            int datalen = 0;
            using (UdpClient udpClient = new UdpClient(localEndPoint))
            {
                try
                {
                    udpClient.Client.ReceiveTimeout = 1000;
                    udpClient.Client.SendTo(aCommand, deviceClient);
                    udpClient.Client.ReceiveTimeout = ReceiveTimeout;
                    // deviceClient is overwritten with the actual sender, and a reply from any
                    // address is accepted.
                    datalen = udpClient.Client.ReceiveFrom(aBuf, ref deviceClient);
                }
                catch
                {
                    // A timeout or any other socket failure reports length 0.
                    datalen = 0;
                }
            } 
            return datalen;
        }
    }
}
