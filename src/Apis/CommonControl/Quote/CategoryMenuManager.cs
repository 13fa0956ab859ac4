/*
 * Chooses the goods the quote view shows by replacing QuoteCategoryManager.VisibleGoods with one
 * exchange's goods from the QuoteMenu cache. The exchange is either the nominal exchange or the
 * one named by the default quote-list option.
 */
using System.Collections.Generic;
using System.Data;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommonControl.Quote
{
    /// <summary>
    /// 报价分类菜单
    /// </summary>
    public static class CategoryMenuManager
    {
        /// <summary>
        /// 显示交易行情交易所的商品
        /// </summary>
        public static void InitNominalTab()
        {
            QuoteCategoryManager.VisibleGoods = GetExchangeGoods(QuoteCategoryManager.NominalExchangeCode);
        }

        /// <summary>
        /// 显示默认报价列表所指交易所的商品
        /// </summary>
        public static void InitDefaultQuoteList()
        {
            string name = ApplicationOptions.Default.QuoteList.DefaultQuoteList;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            foreach (Exchange exchange in ExchangeManager.Exchanges)
            {
                // The option may hold either the abbreviation or the code; the first exchange
                // matching either one wins, and with no match VisibleGoods is left unchanged.
                if (name == exchange.Abbreviation || name == exchange.Code)
                {
                    QuoteCategoryManager.VisibleGoods = GetExchangeGoods(exchange.Code);
                    return;
                }
            }
        }

        private static IList<QuoteGoods> GetExchangeGoods(string exchange)
        {
            List<QuoteGoods> list = new List<QuoteGoods>();
            foreach (DataRow row in QuoteCategoryManager.GetGoodsByQuery(exchange))
            {
                // Each lookup builds a fresh QuoteGoods from its row. A null result, as when the
                // row is gone by then, is skipped, so the list may be empty but is never null.
                QuoteGoods goods = QuoteCategoryManager.FindGoods(exchange, row["SecCode"].ToString());
                if (goods != null)
                {
                    list.Add(goods);
                }
            }
            return list;
        }
    }
}
