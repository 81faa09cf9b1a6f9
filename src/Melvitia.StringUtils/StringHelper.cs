/*
 * Indents text line by line: the input is trimmed, split on Environment.NewLine, and each line is
 * written to a StringBuilder after a run of spaces, two by default. Indent builds a fresh builder
 * through AppendWithIndent and returns its text. The terminator helpers copy bytes up to a
 * terminator byte and decode them with Encoding.Default.
 */
using System;
using System.Text;
using Melvitia.StringUtils.Constants;

namespace Melvitia.StringUtils
{
    public class StringHelper
    {
        public const char SPACE = ' ';
        
        private const int INDENT_SPACES_CNT = 2; 

  
        public static void AppendWithIndent(string source, StringBuilder dest)
        {
            AppendWithIndent(source, dest, INDENT_SPACES_CNT); // отступ в 2 пробела, если не задан в явном виде
        }


        public static void AppendWithIndent(string source, StringBuilder dest, int indentSpacesCnt)
        {
            // A null source is treated as empty, which still produces one line holding only the
            // indent.
            source = source ?? ""; // обработка null-параметра

            if (dest == null)
            {
                throw new ArgumentNullException(StrConst.FixExceptionDest);
            }

            if (indentSpacesCnt < 0)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionIdentSpacesCnt);
            }

            
            // Trimming removes outer whitespace, including leading and trailing line breaks, so
            // blank lines at either end are not indented or emitted.
            var src = source.Trim();
            var lines = src.Split(new[] { Environment.NewLine }, StringSplitOptions.None);  
            foreach (var line in lines)
            {
                // добавим отступы
                for (var i = 0; i < indentSpacesCnt; i++)
                {
                    dest.Append(SPACE);
                }

                dest.AppendLine(line);
            }
        }


        public static string Indent(string source)
        {
            return Indent(source, INDENT_SPACES_CNT);
        }


        public static string Indent(string source, int indentSpacesCnt)
        {
            var result = new StringBuilder();

            AppendWithIndent(source, result, indentSpacesCnt);

            return result.ToString();
        }
        
        public static byte[] GetTerminatedBytes(byte [] data, int offset, int count, byte terminator)
        {
            var actualCount = 0;
            // Counts bytes from offset until the terminator or count is reached. For example,
            // terminator 0 over {65,66,0,67} with offset 0 and count 4 gives 2.
            for (; actualCount < count && data[actualCount + offset] != terminator; actualCount++) ;
            
            var result = new byte[actualCount];
            Array.Copy(data, offset, result, 0, actualCount);
            
            return result;
        }


        public static string GetTerminatedString(byte [] data, int offset, int count, byte terminator)
        {
            return Encoding.Default.GetString(GetTerminatedBytes(data, offset, count, terminator));
        }

    }

}
