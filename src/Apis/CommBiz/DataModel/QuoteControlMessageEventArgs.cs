/*
 * Event data that pairs one QuoteGoods with a QuoteControlMessage. The constructor sets both
 * values, no null checks are made, and both properties are read-only, so a given instance cannot
 * be changed after creation.
 */
using System;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommBiz.DataModel
{
    /// <summary>
    /// 行情控制信号事件参数
    /// </summary>
    public class QuoteControlMessageEventArgs : EventArgs
    {
        private QuoteGoods m_goods;
        public QuoteGoods Goods
        {
            get
            {
                return m_goods;
            }
        }

        private QuoteControlMessage m_message;
        public QuoteControlMessage Message
        {
            get
            {
                return m_message;
            }
        }

        public QuoteControlMessageEventArgs(QuoteGoods goods, QuoteControlMessage message)
        {
            m_goods = goods;
            m_message = message;
        }
    }
}
