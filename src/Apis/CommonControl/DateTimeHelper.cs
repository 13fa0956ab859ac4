/*
 * Converts loosely typed values, such as database fields, into DateTime. Parse calls TryParse and
 * drops its success flag, so for Parse callers an unrecognised value looks the same as a real
 * MinValue.
 */
using System;
using System.Globalization;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 时间解析
    /// </summary>
    public static class DateTimeHelper
    {
        private static readonly string[] m_formats = new string[] { "yyyyMMddHHmmss", "yyyyMMdd" };

        /// <summary>
        /// 解析时间，不能识别为 MinValue
        /// </summary>
        public static DateTime Parse(object value)
        {
            DateTime result;
            TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// 解析时间，不能识别时返回 false，结果为 MinValue
        /// </summary>
        public static bool TryParse(object value, out DateTime result)
        {
            result = DateTime.MinValue;
            if (value == null || value is DBNull)
            {
                return false;
            }
            if (value is DateTime)
            {
                result = (DateTime)value;
                return true;
            }
            string text = value.ToString().Trim();
            // Culture-dependent parsing runs first; only text it rejects falls through to the
            // compact exact formats, eight digits for a date alone or fourteen digits with the
            // time.
            if (DateTime.TryParse(text, out result))
            {
                return true;
            }
            if (DateTime.TryParseExact(text, m_formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return true;
            }
            result = DateTime.MinValue;
            return false;
        }
    }
}
