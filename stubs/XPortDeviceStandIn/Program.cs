// Stand-in for the XPort data-logger devices: answers 0xF6, 0xE4, 0xE6 and 0x4E on UDP port 30718, from each device's own address.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

// Each argument is a devices file (see devices.txt) or one device line in the same form.
var devices = args.SelectMany(a => File.Exists(a) ? File.ReadAllLines(a) : new[] { a })
    .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith('#'))
    .Select(Device.Parse).ToList();
if (devices.Count == 0)
{
    Console.Error.WriteLine("usage: XPortDeviceStandIn <devices file | \"address MAC firmware type serial port ethernet state other-client description\">...");
    return 1;
}

// Broadcasts reach only the wildcard socket; unicast queries reach the socket bound to the device's address.
var any = Open(IPAddress.Any);
foreach (var d in devices)
{
    d.Socket = Open(d.Address);
}
foreach (var d in devices)
{
    new Thread(() => Serve(d.Socket!, new[] { d })) { IsBackground = true }.Start();
}
Console.WriteLine("listening on " + string.Join(", ", devices.Select(d => d.Address)) + " and 0.0.0.0, port 30718");
Serve(any, devices);
return 0;

static Socket Open(IPAddress address)
{
    var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
    s.Bind(new IPEndPoint(address, 30718));
    return s;
}

// Every device in the list answers each request that arrives on the socket.
static void Serve(Socket socket, IList<Device> devices)
{
    var buf = new byte[1024];
    while (true)
    {
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
        int len = socket.ReceiveFrom(buf, ref from);
        if (len < 4)
        {
            continue;
        }
        foreach (var d in devices)
        {
            byte[]? reply = buf[3] switch
            {
                0xF6 => d.Discovery(),
                0xE4 => d.Details(),
                0xE6 => d.OldDescription(),
                0x4E => d.BySerial(),
                _ => null,
            };
            Console.WriteLine($"{from} -> {d.Address}: 0x{buf[3]:X2}" + (reply == null ? " (unknown, no reply)" : $", {reply.Length} bytes"));
            if (reply != null)
            {
                d.Socket!.SendTo(reply, from);
            }
        }
    }
}

class Device
{
    public IPAddress Address = IPAddress.None, OtherClient = IPAddress.None;
    public byte[] Mac = new byte[6], Firmware = new byte[4];
    public byte Type, State;
    public int Serial;
    public ushort Port;
    public bool Ethernet;
    public string Description = "";
    public Socket? Socket;

    public static Device Parse(string line)
    {
        var f = line.Split((char[]?)null, 10, StringSplitOptions.RemoveEmptyEntries);
        return new Device
        {
            Address = IPAddress.Parse(f[0]),
            Mac = f[1].Split('-', ':').Select(h => Convert.ToByte(h, 16)).ToArray(),
            Firmware = f[2].Split('.', '-').Select(byte.Parse).ToArray(),
            Type = byte.Parse(f[3]),
            Serial = int.Parse(f[4]),
            Port = ushort.Parse(f[5]),
            Ethernet = f[6] == "1",
            State = byte.Parse(f[7]),
            OtherClient = IPAddress.Parse(f[8]),
            Description = f.Length > 9 ? f[9].Trim() : "",
        };
    }

    static byte[] Reply(int length, byte command)
    {
        var b = new byte[length];
        b[3] = command;
        return b;
    }

    // Serial number as BCD, most significant pair first: 12345678 -> 12 34 56 78.
    void PutSerial(byte[] b, int offset)
    {
        int v = Serial;
        for (int i = 3; i >= 0; i--, v /= 100)
        {
            b[offset + i] = (byte)((v / 10 % 10) << 4 | v % 10);
        }
    }

    void PutDescription(byte[] b, int offset) =>
        Encoding.ASCII.GetBytes(Description, 0, Math.Min(Description.Length, 64), b, offset);

    public byte[] Discovery()
    {
        var b = Reply(30, 0xF7);
        Mac.CopyTo(b, 24);
        return b;
    }

    public byte[] Details()
    {
        var b = Reply(130, 0xE5);
        PutDescription(b, 4);
        b[81] = (byte)(Ethernet ? 1 : 0);
        Firmware.CopyTo(b, 82);
        b[86] = Type;
        BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(88), Port);
        PutSerial(b, 90);
        return b;
    }

    public byte[] OldDescription()
    {
        var b = Reply(130, 0xE7);
        PutDescription(b, 36);
        return b;
    }

    public byte[] BySerial()
    {
        var b = Reply(22, 0x4F);
        PutSerial(b, 4);
        b[8] = (byte)(Ethernet ? 1 : 0);
        b[9] = Type;
        Firmware.CopyTo(b, 11);
        BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(15), Port);
        b[17] = State;
        OtherClient.GetAddressBytes().CopyTo(b, 18);
        return b;
    }
}
