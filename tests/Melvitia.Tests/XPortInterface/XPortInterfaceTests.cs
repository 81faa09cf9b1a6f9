using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Melvitia.XPortInterface;
using Melvitia.XPortInterface.Commands;
using Xunit;

namespace Melvitia.Tests.XPortInterface;

// Talks to the devices of stubs/XPortDeviceStandIn/devices.txt; run only through stubs/netns.sh (see README).
// One class, so the tests never bind port 30718 at the same time.
public class XPortInterfaceTests
{
    public XPortInterfaceTests()
    {
        // Discovery broadcasts on every IPv4 adapter: refuse anywhere but the test subnet of stubs/netns.sh.
        var outside = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
            .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)
                && !a.ToString().StartsWith("10.66.0.")).ToList();
        // Loopback adapters and 10.66.0.x addresses are filtered out above, so a single address
        // left is enough to refuse.
        if (outside.Count > 0)
        {
            throw new InvalidOperationException("XPort tests refused: " + string.Join(", ", outside)
                + " is outside 10.66.0.0/24, and discovery would broadcast there. Run them through stubs/netns.sh.");
        }
    }

    [Fact]
    public void ListsTheAdaptersToSearch()
    {
        Assert.Equal(new[] { IPAddress.Parse("10.66.0.1") }, Melvitia.XPortInterface.XPortInterface.GetIPv4NetworkInterfaces());
    }

    [Fact]
    public void FindsAllDevices()
    {
        var find = new FindDevice(300);
        var announced = new List<XPortInterfaceDataTypes.FindDeviceItem>();
        int completed = 0;
        bool? secondCall = null;
        // The handler runs during the search and tries a second start. The assertion after the
        // search shows that this start returns false while a search is running.
        find.NewDeviceEvent += (s, e) =>
        {
            // The list is locked in case the events arrive on more than one thread.
            lock (announced) announced.Add(((XPortInterfaceDataTypes.NewFindDeviceEventArgs)e).Device);
            secondCall = find.StartFindDevice();
        };
        find.CompleteFindDeviceEvent += (s, e) => completed++;

        // StartFindDevice returns after the search ends. By then both events have fired, so the
        // checks below can read secondCall and completed.
        Assert.True(find.StartFindDevice());
        Assert.False(secondCall);
        Assert.Equal(1, completed);
        // Sorting both sides by MAC makes the comparison independent of the order in which the
        // devices answered.
        var devices = find.FindDeviceList.Cast<XPortInterfaceDataTypes.FindDeviceItem>().OrderBy(d => d.MACAddress).ToList();
        Assert.Equal(devices, announced.OrderBy(d => d.MACAddress));
        Assert.Equal(2, devices.Count);

        var ml = devices[0];
        Assert.Equal(("10.66.0.1", "10.66.0.2", "02-66-00-00-00-02", "8-1-2-3"),
            (ml.Adapter.ToString(), ml.IPAddress.ToString(), ml.MACAddress, ml.Firmware.ToString()));
        Assert.Equal(("Multilogger", (ushort)0x8000, 12345678, (ushort)10001, true, "ML-Hall-A"),
            (ml.Type, ml.TypeId, ml.SerialNumber, ml.Port, ml.EthernetEnabled, ml.Description));
        // Family 1 below firmware 4.5.0: the description comes from the 0xE6 reply; no port, serial or flag is read.
        var old = devices[1];
        Assert.Equal(("10.66.0.3", "1-4-4-0", "T3511", (ushort)0x100B, "T3511-old"),
            (old.IPAddress.ToString(), old.Firmware.ToString(), old.Type, old.TypeId, old.Description));
        Assert.Equal((0, (ushort)0, false), (old.SerialNumber, old.Port, old.EthernetEnabled));
    }

    [Fact]
    public void FindsOneDeviceBySerialNumber()
    {
        var command = new Command0x4E(300);
        Assert.True(command.GetDeviceBySN(12345678, out var item));
        Assert.Equal(("10.66.0.2", "8-1-2-3", "Multilogger", (ushort)10001, true, (byte)2, "10.66.0.77"),
            (item.IPAddress.ToString(), item.Firmware.ToString(), item.Type, item.Port, item.EthernetEnabled,
             item.State, item.IPAddressOtherClient.ToString()));
        // A serial that no device has gives false rather than an exception.
        Assert.False(command.GetDeviceBySN(99999999, out _));
    }

    [Fact]
    public void OneFindDeviceSearchesAgainAndAgain()
    {
        // Each search adds a wait handle per device; WaitHandle.WaitAll takes at most 64.
        var find = new FindDevice(100);
        // With 2 devices, 33 searches make 66 handles in all, past the 64 limit, if handles from
        // earlier searches were kept.
        for (int run = 0; run < 33; run++)
        {
            Assert.True(find.StartFindDevice());
            Assert.Equal(2, find.FindDeviceList.Count);
        }
    }

    [Fact]
    public void OneSearchTakesMoreThanSixtyFourResponders()
    {
        // The search's broadcast also reaches this machine: 65 more responders on loopback addresses answer it, and
        // then each query. WaitHandle.WaitAll takes at most 64 handles.
        var responders = Enumerable.Range(2, 65).Select(i => new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0." + i), 30718))).ToList();
        // Bound to the broadcast address so that the search's own broadcast, which reaches this
        // machine, is received here and answered by all 65 responders.
        var broadcast = new UdpClient(new IPEndPoint(IPAddress.Broadcast, 30718));
        responders.ForEach(r => Serve(r, from => r.Send(new byte[30], 30, from)));
        Serve(broadcast, from => responders.ForEach(r => r.Send(new byte[30], 30, from)));
        try
        {
            var find = new FindDevice(300);
            for (int run = 0; run < 2; run++)
            {
                Assert.True(find.StartFindDevice());
                // 67 is the 2 subnet devices plus the 65 loopback responders.
                Assert.Equal(67, find.FindDeviceList.Count);
            }
        }
        finally
        {
            // Disposing every client makes its blocked Receive throw, and that ends its Serve
            // thread.
            responders.Add(broadcast);
            responders.ForEach(r => r.Dispose());
        }
    }

    // Answers each datagram on a thread of its own until the client is disposed.
    private static void Serve(UdpClient client, Action<IPEndPoint> answer) => new Thread(() =>
    {
        // The catch swallows the exception that Receive throws once the client is disposed, which
        // ends the thread. Because the thread is a background one, it cannot keep the process
        // open.
        try
        {
            while (true)
            {
                // Receive fills in the sender's endpoint, and that endpoint is handed to answer.
                IPEndPoint from = null;
                client.Receive(ref from);
                answer(from);
            }
        }
        catch (Exception)
        {
        }
    }) { IsBackground = true }.Start();

    [Fact]
    public void SerialNumberOutOfRangeLeavesThePortFree()
    {
        var command = new Command0x4E(300);
        // 123456789 is rejected with ArgumentException. The successful lookup after it shows the
        // throw did not leave port 30718 bound.
        Assert.Throws<ArgumentException>(() => command.GetDeviceBySN(123456789, out _));
        Assert.True(command.GetDeviceBySN(654321, out var item));
        Assert.Equal(("10.66.0.3", "T3511", (ushort)10002), (item.IPAddress.ToString(), item.Type, item.Port));
    }
}
