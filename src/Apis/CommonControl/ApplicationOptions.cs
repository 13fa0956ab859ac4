/*
 * Holds process-wide option values behind one shared instance. Default is created once in a static
 * field, and each instance owns one QuoteListOptions created with it, so callers read and write
 * ApplicationOptions.Default.QuoteList directly instead of building their own.
 */
namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 应用程序选项
    /// </summary>
    public class ApplicationOptions
    {
        private static ApplicationOptions m_default = new ApplicationOptions();
        private QuoteListOptions m_quoteList = new QuoteListOptions();

        /// <summary>
        /// 当前选项
        /// </summary>
        public static ApplicationOptions Default
        {
            get { return m_default; }
        }

        /// <summary>
        /// 报价列表选项
        /// </summary>
        public QuoteListOptions QuoteList
        {
            get { return m_quoteList; }
        }

        /// <summary>
        /// 报价列表选项
        /// </summary>
        public class QuoteListOptions
        {
            private string m_defaultQuoteList;

            /// <summary>
            /// 默认打开的报价列表（交易所简称或代码），默认为 null
            /// </summary>
            public string DefaultQuoteList
            {
                get { return m_defaultQuoteList; }
                // Any string is stored as given, empty included; InitDefaultQuoteList treats null
                // and empty alike as no default list.
                set { m_defaultQuoteList = value; }
            }
        }
    }
}
