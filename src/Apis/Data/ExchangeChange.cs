/*
 * Records one day-or-night display marker for an exchange, goods group and trade date.
 * ExchangeChangeCollection indexes items by the composite Key, so the collection holds at most one
 * entry per exchange, group and day.
 */
using System;
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 交易所某交易日的显示模式
    /// </summary>
    public class ExchangeChange
    {
        private string m_exchangeCode;
        private int m_goodsType;
        private DateTime m_tradeDate;
        private string m_mark;

        public ExchangeChange(string exchangeCode, int goodsType, DateTime tradeDate)
        {
            m_exchangeCode = exchangeCode;
            m_goodsType = goodsType;
            m_tradeDate = tradeDate;
        }

        /// <summary>
        /// 夜盘、日盘时间标记
        /// </summary>
        public string Mark
        {
            get { return m_mark; }
            set { m_mark = value; }
        }

        /// <summary>
        /// "交易所 商品组 yyyyMMdd"
        /// </summary>
        public string Key
        {
            // Example: exchange "A1" with group 3 gives "A1 3 " followed by the eight-digit year,
            // month and day. Only the date part of m_tradeDate counts, so two times on the same
            // day share one key.
            get { return m_exchangeCode + " " + m_goodsType + " " + m_tradeDate.ToString("yyyyMMdd"); }
        }
    }

    /// <summary>
    /// 以 Key 为键的显示模式集合
    /// </summary>
    public class ExchangeChangeCollection : KeyedCollection<string, ExchangeChange>
    {
        protected override string GetKeyForItem(ExchangeChange item)
        {
            return item.Key;
        }
    }
}
