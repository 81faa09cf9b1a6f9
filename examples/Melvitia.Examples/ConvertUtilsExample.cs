/*
 * Runs each Melvitia.Utils.ConvertUtils helper once on fixed inputs and prints the results: an
 * integer encoded to BCD and a BCD serial number decoded, a device float decoded and one encoded,
 * a timestamp written to four bytes and read back, a broadcast address and a pressure conversion.
 */
using Melvitia.Utils.ConvertUtils;

// Melvitia.Utils.ConvertUtils: BCD serial numbers, device floats, device timestamps, net masks and pressure units.
static class ConvertUtilsExample
{
    public static void Run(string[] args)
    {
        var bcd = new byte[4];
        Numerics.IntToBcd(12345678, bcd, 0, 4);
        Console.WriteLine("IntToBcd(12345678): " + BitConverter.ToString(bcd));
        Console.WriteLine("BcdSnToInt(12-34-56-78): " + Numerics.BcdSnToInt(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0));

        var state = Numerics.BytesToFloat(new byte[] { 0x39, 0x00, 0x81, 0xFF }, 0, out float value, out uint detail);
        Console.WriteLine($"BytesToFloat(39-00-81-FF): {state} {detail}");

        var msp = new byte[4];
        Numerics.FloatToMSPBytes(1.5f, msp, 0);
        Console.WriteLine("FloatToMSPBytes(1.5): " + BitConverter.ToString(msp));

        var time = new DateTime(2024, 5, 6, 7, 8, 9);
        // The msp buffer is reused, so the encoded float is overwritten here; the next line prints
        // the new bytes next to the time read back from them.
        DateTimeUtils.DateTimeToMSPBytes(time, msp, 0);
        Console.WriteLine($"DateTimeToMSPBytes({time:s}): {BitConverter.ToString(msp)} -> {DateTimeUtils.MSPBytesToDateTime(msp, 0):s}");

        Console.WriteLine("BroadcastAddress(192.168.1.10/255.255.255.0): " + Numerics.BroadcastAddress("192.168.1.10", "255.255.255.0"));
        Console.WriteLine("ConvertPressure(hPa -> kPa, 1013.25): " + MultiloggerConvertPressure.ConvertPressure(0, 1, 1013.25));
    }
}
