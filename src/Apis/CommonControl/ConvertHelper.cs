/*
 * Turns Chinese text into uppercase pinyin initials by encoding each character with code page 936
 * and placing its two-byte code among ascending start codes; characters outside the covered range
 * are appended unchanged.
 */
using System.Text;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 文字转换
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>GB2312 各拼音首字母的起始编码</summary>
        private static readonly int[] m_areaCodes = new int[]
        {
            45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896,
            50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481
        };

        /// <summary>
        /// Parallel to m_areaCodes: the initial at index i covers codes from m_areaCodes[i] up to
        /// the next start code, so both arrays must keep the same length and order.
        /// </summary>
        private static readonly char[] m_initials = new char[]
        {
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M',
            'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'W', 'X', 'Y', 'Z'
        };

        private const int LastCode = 55289;

        /// <summary>
        /// 汉字转拼音首字母（大写），其它字符原样保留
        /// </summary>
        public static string GetPinYinFromChsWord(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return string.Empty;
            }
            Encoding gb2312 = Encoding.GetEncoding(936);
            StringBuilder result = new StringBuilder(word.Length);
            foreach (char c in word)
            {
                byte[] bytes = gb2312.GetBytes(c.ToString());
                // Single-byte results such as ASCII get code 0, which is below the first start
                // code, so the character is kept as is.
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                if (code < m_areaCodes[0] || code > LastCode)
                {
                    result.Append(c);
                    continue;
                }
                int index = m_areaCodes.Length - 1;
                // Walks down from the last start code to the first one not above the code; e.g.
                // 45300 stops at index 1 (45253) and yields 'B'. The range check above makes the
                // loop end at index 0 or higher.
                while (code < m_areaCodes[index])
                {
                    index--;
                }
                result.Append(m_initials[index]);
            }
            return result.ToString();
        }
    }
}
