/*
 * Extends Goods with settlement price, last price and quote time, and finds the goods-group
 * configuration for the instrument. Config reads the shared GroupConfigManager collection under
 * its SyncRoot lock. It tries the instrument's own group first and falls back to the
 * whole-exchange entry. QuoteClear resets only the quote fields and leaves the identity fields
 * from Goods untouched.
 */
using System;
using Zalrilia.Apis.CommonControl;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 带行情的商品
    /// </summary>
    public class QuoteGoods : Goods
    {
        private decimal m_settle;
        private decimal m_last;
        private DateTime m_time = DateTime.MinValue;

        public QuoteGoods(string exchangeCode, string goodsCode)
            : base(exchangeCode, goodsCode)
        {
        }

        /// <summary>
        /// "交易所 商品代码"
        /// </summary>
        public string Id
        {
            // Same "exchange code" text as Goods.ToString produces.
            get { return ExchangeCode + " " + GoodsCode; }
        }

        /// <summary>
        /// 所属商品组配置："交易所 商品组"，否则 "交易所 0"，都没有为 null
        /// </summary>
        public GoodsGroupConfig Config
        {
            get
            {
                // Holding the lock across both Contains checks and the indexer reads means another
                // thread using the same lock cannot remove an entry between the check and the
                // read.
                lock (GroupConfigManager.SyncRoot)
                {
                    GroupConfigCollection configs = GroupConfigManager.Configs;
                    // Example: exchange "A1" with Sort 5 tries "A1 5", then "A1 0" if that is
                    // absent, and returns null when neither exists, so callers must handle null.
                    string key = ExchangeCode + " " + Sort;
                    if (configs.Contains(key))
                    {
                        return configs[key];
                    }
                    key = ExchangeCode + " " + (int)GoodsType.交易所;
                    if (configs.Contains(key))
                    {
                        return configs[key];
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// 结算价
        /// </summary>
        public decimal Settle
        {
            get { return m_settle; }
            set { m_settle = value; }
        }

        /// <summary>
        /// 最新价
        /// </summary>
        public decimal Last
        {
            get { return m_last; }
            set { m_last = value; }
        }

        /// <summary>
        /// 行情时间
        /// </summary>
        public DateTime Time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        /// <summary>
        /// 清除行情字段
        /// </summary>
        public void QuoteClear()
        {
            m_settle = 0;
            m_last = 0;
            // MinValue equals the field's initial value, so a cleared object's quote fields match
            // those of a newly built one.
            m_time = DateTime.MinValue;
        }
    }
}
