/*
 * Checks the string helpers against fixed inputs: indenting, hanging list items, truncation, and
 * reading a terminated run out of a byte array.
 */
using System.Text;
using Melvitia.StringUtils;
using Xunit;

namespace Melvitia.Tests.StringUtils
{
    public class StringUtilsTests
    {
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void IndentTrimsAndIndentsEveryLine()
        {
            Assert.Equal("  a" + NL + "  b" + NL, StringHelper.Indent("a" + NL + "b"));
            // The text is trimmed before it is indented, so "  x  " with 4 gives four spaces, x
            // and a newline.
            Assert.Equal("    x" + NL, StringHelper.Indent("  x  ", 4));
            var e = Assert.Throws<ArgumentOutOfRangeException>(() => StringHelper.Indent("x", -1));
            Assert.Equal("identSpacesCnt", e.ParamName);
        }

        [Fact]
        public void ListItemHangsFollowingLinesUnderTheText()
        {
            var sb = new StringBuilder().AppendListItem("- ", "first" + NL + "second");
            Assert.Equal("- first" + NL + "  second" + NL, sb.ToString());
        }

        [Fact]
        public void TruncateCutsOnlyLongStrings()
        {
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Null(((string)null).Truncate(3));
        }

        [Fact]
        public void TerminatedStringEndsAtTerminatorOrCount()
        {
            Assert.Equal(new byte[] { 65, 66 }, StringHelper.GetTerminatedBytes(new byte[] { 65, 66, 0, 67 }, 0, 4, 0));
            // From offset 1 two bytes are taken and no 0 is met, so the count ends the string;
            // above, the 0 at index 2 ends it first.
            Assert.Equal("BC", StringHelper.GetTerminatedString(new byte[] { 0x41, 0x42, 0x43, 0x44 }, 1, 2, 0));
        }
    }
}
