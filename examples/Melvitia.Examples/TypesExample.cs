/*
 * Prints device names looked up by type code, including an Ethernet name lookup that also hands
 * back a code, a firmware version parsed from a string, and three readings decoded from four bytes
 * each, with their states.
 */
using Melvitia.Types;

// Melvitia.Types: device names by type code, firmware versions and readings with their states.
static class TypesExample
{
    public static void Run(string[] args)
    {
        var types = new DeviceTypes();
        // id goes to GetEthName by ref and is printed after that call as four hex digits.
        ushort id = 0;
        Console.WriteLine("GetName(0x100B): " + types.GetName(0x100B));
        Console.WriteLine("GetEthName(0x0805): " + types.GetEthName(0x0805, ref id) + $" (0x{id:X4})");
        Console.WriteLine("GetName(0xFFFF): " + types.GetName(0xFFFF));

        var firmware = new FirmwareType();
        firmware.SetData("8.5.0.0");
        Console.WriteLine("Firmware 8.5.0.0: " + firmware);

        Console.WriteLine("FloatAndState(00-00-C0-3F): " + new FloatAndState(new byte[] { 0x00, 0x00, 0xC0, 0x3F }));
        Console.WriteLine("FloatAndState(0C-00-81-FF): " + new FloatAndState(new byte[] { 0x0C, 0x00, 0x81, 0xFF }));
        Console.WriteLine("FloatAndState(39-00-81-FF): " + new FloatAndState(new byte[] { 0x39, 0x00, 0x81, 0xFF }));
    }
}
