/*
 * Turns enum values into request text: a history request type becomes its single character and a
 * function code becomes its decimal number.
 */
using Zalrilia.Apis.Data.CommResponse;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 枚举转请求文本
    /// </summary>
    public static class EnumTypeToString
    {
        /// <summary>
        /// 请求类型的字符
        /// </summary>
        public static string GetStringQuoteHistoryRequestType(QuoteHistoryRequestType type)
        {
            // The enum values are character codes, so SendDetailTrans gives "w".
            return ((char)type).ToString();
        }

        /// <summary>
        /// 功能号的十进制文本
        /// </summary>
        public static string GetStringAppFunctionCode(AppFunction function)
        {
            return ((int)function).ToString();
        }
    }
}
