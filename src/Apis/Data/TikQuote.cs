/*
 * Holds one real-time quote for a goods item as a sparse set of fields keyed by QuoteTikPart,
 * along with the quote time and the local receive time. Fields are added one at a time with Add
 * and read back through the indexer.
 */
using System;
using System.Collections.Generic;
using Zalrilia.Quote;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 一笔即时行情
    /// </summary>
    public class TikQuote
    {
        private Goods m_goods;
        /// <summary>
        /// Both times start at DateTime.MinValue until they are set.
        /// </summary>
        private DateTime m_time = DateTime.MinValue;
        private DateTime m_localTime = DateTime.MinValue;
        private Dictionary<QuoteTikPart, object> m_parts = new Dictionary<QuoteTikPart, object>();

        public TikQuote(Goods goods)
        {
            m_goods = goods;
        }

        /// <summary>
        /// 商品
        /// </summary>
        public Goods Goods
        {
            get { return m_goods; }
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
        /// 收到时间
        /// </summary>
        public DateTime LocalTime
        {
            get { return m_localTime; }
            set { m_localTime = value; }
        }

        /// <summary>
        /// 加入一个字段
        /// </summary>
        public void Add(QuoteTikPart part, object value)
        {
            // Assigning through the dictionary indexer means that adding the same part twice keeps
            // the last value instead of throwing.
            m_parts[part] = value;
        }

        /// <summary>
        /// 取字段值，没有为 null
        /// </summary>
        public object this[QuoteTikPart part]
        {
            get
            {
                object value;
                return m_parts.TryGetValue(part, out value) ? value : null;
            }
        }
    }
}
