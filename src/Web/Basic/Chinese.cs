/*
 * Maps each character of the first level of GB2312, whose codes are ordered by pinyin, to the
 * initial letter of its reading. It does this by finding which range of the starts table the
 * character's two-byte code falls in.
 */
using System.Text;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 汉字拼音首字母
    /// </summary>
    public static class Chinese
    {
        // GB2312 一级汉字按拼音排列：各首字母的起始区位码
        private static readonly int[] starts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        /// <summary>
        /// Has one letter fewer than starts has entries, so starts[i + 1] is always the upper bound
        /// of range i; i, u and v are absent because no syllable begins with them.
        /// </summary>
        private const string letters = "abcdefghjklmnopqrstwxyz";

        /// <summary>
        /// 每个一级汉字的小写拼音首字母；字母与数字保留，其余去掉
        /// </summary>
        public static string FirstLetter(string text)
        {
            StringBuilder sb = new StringBuilder();
            Encoding gb = Encoding.GetEncoding("GB2312");
            foreach (char c in text ?? "")
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        sb.Append(char.ToLower(c));
                    }
                    continue;
                }
                // Characters with no two-byte GB2312 form add nothing, and neither do codes
                // outside every range, such as second-level characters or symbols.
                byte[] b = gb.GetBytes(c.ToString());
                if (b.Length != 2)
                {
                    continue;
                }
                // Example: bytes 0xB0 and 0xC5 give 0xB0C5, which falls in the second range and
                // yields 'b'.
                int code = b[0] * 256 + b[1];
                for (int i = 0; i < letters.Length; i++)
                {
                    if (code >= starts[i] && code < starts[i + 1])
                    {
                        sb.Append(letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
