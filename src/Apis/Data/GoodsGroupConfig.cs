/*
 * Holds the trading calendar for one exchange and goods group: the current trade date, its open
 * and close times, and two text markers. GroupConfigCollection keys each configuration by Id.
 * QuoteGoods.Config builds its lookup keys in the same "exchange group" form, so the two formats
 * must stay identical. TradeTime pairs a moment with its TradeTimeType.
 */
using System;
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 商品组配置（交易日、开收盘时间）
    /// </summary>
    public class GoodsGroupConfig
    {
        private string m_exchangeCode;
        private GoodsType m_goodsType;
        /// <summary>
        /// MinValue until a trade date is assigned.
        /// </summary>
        private DateTime m_tradeDate = DateTime.MinValue;
        /// <summary>
        /// Starts empty and has no setter, so it can only be filled in place. Entries keep
        /// insertion order; nothing here sorts them or checks that an open precedes its close.
        /// </summary>
        private Collection<TradeTime> m_time = new Collection<TradeTime>();
        private string m_mark;
        private string m_historyMark;

        public GoodsGroupConfig(string exchangeCode, GoodsType goodsType)
        {
            m_exchangeCode = exchangeCode;
            m_goodsType = goodsType;
        }

        /// <summary>
        /// 交易所代码
        /// </summary>
        public string ExchangeCode
        {
            get { return m_exchangeCode; }
        }

        /// <summary>
        /// "交易所 商品组"
        /// </summary>
        public string Id
        {
            // Example: exchange "A1" with GoodsType 0 gives "A1 0". Other group numbers are stored
            // as GoodsType values and cast back, so group 5 gives "A1 5".
            get { return m_exchangeCode + " " + (int)m_goodsType; }
        }

        /// <summary>
        /// 交易日
        /// </summary>
        public DateTime TradeDate
        {
            get { return m_tradeDate; }
            set { m_tradeDate = value; }
        }

        /// <summary>
        /// 开收盘时间
        /// </summary>
        public Collection<TradeTime> Time
        {
            get { return m_time; }
        }

        /// <summary>
        /// 开收盘标记
        /// </summary>
        public string Mark
        {
            get { return m_mark; }
            set { m_mark = value; }
        }

        /// <summary>
        /// 历史开收盘标记
        /// </summary>
        public string HistoryMark
        {
            get { return m_historyMark; }
            set { m_historyMark = value; }
        }
    }

    /// <summary>
    /// 以 Id 为键的商品组配置集合
    /// </summary>
    public class GroupConfigCollection : KeyedCollection<string, GoodsGroupConfig>
    {
        protected override string GetKeyForItem(GoodsGroupConfig item)
        {
            // Id is built from two read-only fields, so a stored configuration's key cannot change
            // while it is in the collection.
            return item.Id;
        }
    }

    /// <summary>
    /// 一个交易时间点
    /// </summary>
    public class TradeTime
    {
        private DateTime m_time;
        private TradeTimeType m_type;

        public TradeTime(DateTime time, TradeTimeType type)
        {
            m_time = time;
            m_type = type;
        }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time
        {
            get { return m_time; }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public TradeTimeType Type
        {
            get { return m_type; }
        }
    }
}
