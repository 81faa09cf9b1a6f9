using Melvitia.XPortInterface;
using Melvitia.XPortInterface.Commands;

// Melvitia.XPortInterface: lists the adapters, finds the devices on them, then one device by the serial number given (default 12345678).
// Discovery broadcasts on every adapter: run it only through stubs/netns.sh, which gives it the device stand-in.
static class XPortExample
{
    public static void Run(string[] args)
    {
        var adapters = XPortInterface.GetIPv4NetworkInterfaces();
        Console.WriteLine("adapters: " + string.Join(", ", adapters));
        if (adapters.Any(a => !a.ToString().StartsWith("10.66.0.")))
        {
            Console.Error.WriteLine("refused: an adapter is outside 10.66.0.0/24; run this through stubs/netns.sh");
            return;
        }
        var find = new FindDevice(500);
        find.NewDeviceEvent += (s, e) => Console.WriteLine("found " + ((XPortInterfaceDataTypes.NewFindDeviceEventArgs)e).Device.IPAddress);
        find.StartFindDevice();
        foreach (XPortInterfaceDataTypes.FindDeviceItem d in find.FindDeviceList)
        {
            Console.WriteLine($"{d.IPAddress} MAC {d.MACAddress} {d.Type} firmware {d.Firmware} SN {d.SerialNumber} port {d.Port} ethernet {d.EthernetEnabled} \"{d.Description}\"");
        }
        int sn = args.Length > 0 ? int.Parse(args[0]) : 12345678;
        if (new Command0x4E(500).GetDeviceBySN(sn, out var item))
        {
            Console.WriteLine($"SN {sn}: {item.IPAddress} {item.Type} port {item.Port} state {item.State} other client {item.IPAddressOtherClient}");
        }
        else
        {
            Console.WriteLine($"SN {sn}: not found");
        }
    }
}
