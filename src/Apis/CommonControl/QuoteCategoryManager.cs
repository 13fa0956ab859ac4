/*
 * Holds the state of the nominal (third-party) quote feed and the goods list shown in the view,
 * and reads goods from the QuoteMenu table in the shared memory cache. Both lookups lock the
 * DataTable instance itself, so other code that touches the table should lock it too. VisibleGoods
 * is a plain reference that callers such as CategoryMenuManager replace as a whole.
 */
using System.Collections.Generic;
using System.Data;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 报价分类与交易行情（第三方行情）状态
    /// </summary>
    public static class QuoteCategoryManager
    {
        /// <summary>
        /// The code and abbreviation start as empty strings, not null.
        /// </summary>
        private static string m_nominalExchangeCode = string.Empty;
        private static string m_nominalExchangeAbbr = string.Empty;
        private static bool m_hasNominal;
        private static bool m_hasNominalQuote;
        private static string m_nominalQuoteFilterExpression;
        private static IList<QuoteGoods> m_visibleGoods;

        /// <summary>
        /// 交易行情的交易所代码
        /// </summary>
        public static string NominalExchangeCode
        {
            get { return m_nominalExchangeCode; }
            set { m_nominalExchangeCode = value; }
        }

        /// <summary>
        /// 交易行情的交易所简称
        /// </summary>
        public static string NominalExchangeAbbr
        {
            get { return m_nominalExchangeAbbr; }
            set { m_nominalExchangeAbbr = value; }
        }

        /// <summary>
        /// 交易行情商品是否已收到
        /// </summary>
        public static bool HasNominal
        {
            get { return m_hasNominal; }
            set { m_hasNominal = value; }
        }

        /// <summary>
        /// 用户是否有交易行情
        /// </summary>
        public static bool HasNominalQuote
        {
            get { return m_hasNominalQuote; }
            set { m_hasNominalQuote = value; }
        }

        /// <summary>
        /// 交易行情商品的筛选表达式
        /// </summary>
        public static string NominalQuoteFilterExpression
        {
            get { return m_nominalQuoteFilterExpression; }
            set { m_nominalQuoteFilterExpression = value; }
        }

        /// <summary>
        /// 界面上显示的商品，可为 null
        /// </summary>
        public static IList<QuoteGoods> VisibleGoods
        {
            get { return m_visibleGoods; }
            set { m_visibleGoods = value; }
        }

        /// <summary>
        /// 从 QuoteMenu 表取商品，没有为 null
        /// </summary>
        public static QuoteGoods FindGoods(string exchange, string code)
        {
            DataTable table = Caches.MemoryData[MemoryCacheType.QuoteMenu];
            lock (table)
            {
                // Find matches primary key values in order, so the table's key must be exchange
                // then code; DataRowCollection.Find throws if the table has no primary key.
                DataRow row = table.Rows.Find(new object[] { exchange, code });
                if (row == null)
                {
                    return null;
                }
                // A new QuoteGoods is built on each call, so callers never share an instance.
                QuoteGoods goods = new QuoteGoods(exchange, code);
                int sort;
                // An empty or non-numeric Sort becomes 0; a DBNull field reads as an empty string
                // through ToString.
                int.TryParse(row["Sort"].ToString(), out sort);
                goods.Sort = sort;
                goods.SectorCode = row["SectorCode"].ToString();
                goods.RelevanceCode = row["RelateCode"].ToString();
                return goods;
            }
        }

        /// <summary>
        /// QuoteMenu 表中该交易所的商品
        /// </summary>
        public static DataRow[] GetGoodsByQuery(string exchange)
        {
            DataTable table = Caches.MemoryData[MemoryCacheType.QuoteMenu];
            lock (table)
            {
                // Single quotes are doubled for the filter expression, e.g. O'K becomes
                // Exchange='O''K'; a null exchange filters on the empty string.
                return table.Select("Exchange='" + (exchange ?? string.Empty).Replace("'", "''") + "'");
            }
        }
    }
}
