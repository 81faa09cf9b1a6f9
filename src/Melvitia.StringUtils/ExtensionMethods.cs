/*
 * StringBuilder extensions that chain StringHelper's indenting, format multi-line list items and
 * truncate strings. Each builder method returns the same builder so calls can be chained.
 */
using System;
using System.Text;


namespace Melvitia.StringUtils
{
    // note: расширение методов класса StringBuilder
    public static class ExtensionMethods
    {
        public static StringBuilder AppendTextWithIndent(this StringBuilder sb, string text, int indentSpacesCnt)
        {
            StringHelper.AppendWithIndent(text, sb, indentSpacesCnt);
            return sb;
        }


        public static StringBuilder AppendTextWithIndent(this StringBuilder sb, string text)
        {
            StringHelper.AppendWithIndent(text, sb);
            return sb;
        }


        /// <summary>
        /// Every line after the first is padded with as many spaces as the dash is long, so
        /// continuation lines align under the text. For example, dash "- " with "a", NewLine, "b"
        /// gives "- a" and "  b".
        /// </summary>
        public static StringBuilder AppendListItem(this StringBuilder sb, string dash, string text)
        {
            var dashLen = dash.Length;

            var trimmed = text.Trim();
            var items = trimmed.Split(new[] {Environment.NewLine}, StringSplitOptions.None);
            
            sb.Append(dash).AppendLine(items[0]);

            for (var i = 1; i < items.Length; i++)
            {
                sb.Append(new string(StringHelper.SPACE, dashLen)).AppendLine(items[i]);
            }
            
            return sb;
        }


        public static string Truncate(this string value, int maxLength)
        {
            // Null or empty values are returned unchanged; otherwise at most the first maxLength
            // characters are kept.
            if (string.IsNullOrEmpty(value)) return value;

            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

    }
}
