/*
 * Builds a two-line list item and indented text in a StringBuilder and prints it, then truncates a
 * string and reads a zero-terminated string out of a byte array.
 */
using System.Text;
using Melvitia.StringUtils;

// Melvitia.StringUtils: indenting text, list items, truncation and zero-terminated strings.
static class StringUtilsExample
{
    public static void Run(string[] args)
    {
        var sb = new StringBuilder();
        sb.AppendListItem("- ", "first line" + Environment.NewLine + "second line");
        sb.AppendTextWithIndent("indented", 4);
        Console.Write(sb);
        Console.WriteLine("Truncate(3): " + "abcdef".Truncate(3));
        Console.WriteLine("zero-terminated: " + StringHelper.GetTerminatedString(new byte[] { 0x41, 0x42, 0x43, 0x00, 0x44 }, 0, 5, 0));
    }
}
