/*
 * Holds one pushed quote: its exchange code, its goods code, its time, and a dictionary of field
 * values keyed by QuoteTikPart. It has no logic; writers set the three properties and add entries
 * to Fields.
 */
using System;
using System.Collections.Generic;

namespace Zalrilia.Quote.Messages
{
    /// <summary>
    /// 行情服务推送的一笔行情
    /// </summary>
    public class QuoteTik
    {
        private int m_exchangeCode;
        private string m_goodsCode;
        /// <summary>
        /// Until AtTime is set, the time stays MinValue.
        /// </summary>
        private DateTime m_atTime = DateTime.MinValue;
        /// <summary>
        /// The dictionary is created with the object and Fields returns this same instance, so
        /// callers add to it directly. Values are typed object, so their runtime type depends on
        /// whoever writes them.
        /// </summary>
        private Dictionary<QuoteTikPart, object> m_fields = new Dictionary<QuoteTikPart, object>();

        /// <summary>
        /// 交易所代码
        /// </summary>
        public int ExchangeCode
        {
            get { return m_exchangeCode; }
            set { m_exchangeCode = value; }
        }

        /// <summary>
        /// 商品代码（可能以空格补位）
        /// </summary>
        public string GoodsCode
        {
            get { return m_goodsCode; }
            set { m_goodsCode = value; }
        }

        /// <summary>
        /// 行情时间，MinValue 表示没有
        /// </summary>
        public DateTime AtTime
        {
            get { return m_atTime; }
            set { m_atTime = value; }
        }

        /// <summary>
        /// 各字段的值
        /// </summary>
        public Dictionary<QuoteTikPart, object> Fields
        {
            get { return m_fields; }
        }
    }
}
