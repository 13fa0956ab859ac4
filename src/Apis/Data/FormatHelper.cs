/*
 * Converts the server's date and time text into DateTime values and supplies a case-insensitive
 * string comparer for field names. Both parsers use the invariant culture and trim the input
 * first. Both return DateTime.MinValue instead of throwing on null or unreadable text, so callers
 * test for MinValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 格式转换
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// Both patterns are tried against the whole string. Eight digits give midnight of that
        /// day, fourteen digits give a full time, and any other length, such as twelve digits,
        /// yields MinValue.
        /// </summary>
        private static readonly string[] m_dateFormats = new string[] { "yyyyMMddHHmmss", "yyyyMMdd" };

        /// <summary>
        /// 不区分大小写的字符串比较（回应中 MDATE 与 MDate 并存）
        /// </summary>
        public static IEqualityComparer<string> StringEqualityComparer
        {
            get { return StringComparer.OrdinalIgnoreCase; }
        }

        /// <summary>
        /// "yyyyMMdd" 或 "yyyyMMddHHmmss" 转时间，不能识别为 MinValue
        /// </summary>
        public static DateTime DateTimeFromString(string text)
        {
            DateTime value;
            if (text != null && DateTime.TryParseExact(text.Trim(), m_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// "HHmm" 加上日期，不能识别为 MinValue
        /// </summary>
        public static DateTime DateTimeFromTimeString(string hhmm, DateTime date)
        {
            DateTime value;
            if (hhmm != null && DateTime.TryParseExact(hhmm.Trim(), "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                // Only the time of day from the parse is kept and added to date.Date, so any time
                // already on the date argument is discarded. Example: "0930" yields 09:30 on the
                // given day, while "2400" fails the HH range and returns MinValue.
                return date.Date + value.TimeOfDay;
            }
            return DateTime.MinValue;
        }
    }
}
