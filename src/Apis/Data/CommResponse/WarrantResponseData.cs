/*
 * Carries the warrant figures returned for one instrument. Exchange and warrant code are fixed in
 * the constructor. Every other figure is a settable field that keeps its type default until
 * assigned: 0 for numbers and DateTime.MinValue for LastTradeDate. No field is derived from
 * another, so related values such as MaturityDays and LastTradeDate are stored independently and
 * nothing here keeps them consistent.
 */
using System;

namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 权证数据回应
    /// </summary>
    public class WarrantResponseData
    {
        private string m_exchangeCode;
        private string m_goodsCode;
        /// <summary>
        /// Stays 0 until set, which reads the same as a real zero volatility.
        /// </summary>
        private decimal m_impliedVolatility;
        private decimal m_entitlementRatio;
        private decimal m_exercisePrice;
        private decimal m_outRate;
        /// <summary>
        /// Issue size is a long, while OutstandingQuantity and the bid and ask volumes are int.
        /// Only this field can hold counts above int.MaxValue (2,147,483,647), and an unchecked
        /// cast of a larger value into one of those int fields would wrap.
        /// </summary>
        private long m_totalQuantity;
        private decimal m_callPrice;
        /// <summary>
        /// An int, so an outstanding quantity above 2,147,483,647 cannot be stored here.
        /// </summary>
        private int m_outstandingQuantity;
        /// <summary>
        /// Pairs with m_outBidAverage; both are stored as given, so setting one does not update the
        /// other.
        /// </summary>
        private int m_outBidVolume;
        private decimal m_outBidAverage;
        /// <summary>
        /// Pairs with m_outAskAverage in the same way as the bid-side fields, with no link between
        /// volume and average.
        /// </summary>
        private int m_outAskVolume;
        private decimal m_outAskAverage;
        /// <summary>
        /// MinValue marks a date not yet set. FormatHelper.DateTimeFromString also returns MinValue
        /// for unreadable text, so both cases look the same here.
        /// </summary>
        private DateTime m_lastTradeDate = DateTime.MinValue;
        /// <summary>
        /// Stored as given rather than computed from LastTradeDate, so it does not change as days
        /// pass.
        /// </summary>
        private int m_maturityDays;

        public WarrantResponseData(string exchangeCode, string goodsCode)
        {
            m_exchangeCode = exchangeCode;
            m_goodsCode = goodsCode;
        }

        /// <summary>
        /// 交易所代码
        /// </summary>
        public string ExchangeCode
        {
            get { return m_exchangeCode; }
        }

        /// <summary>
        /// 权证代码
        /// </summary>
        public string GoodsCode
        {
            get { return m_goodsCode; }
        }

        /// <summary>
        /// 引伸波幅
        /// </summary>
        public decimal ImpliedVolatility
        {
            get { return m_impliedVolatility; }
            set { m_impliedVolatility = value; }
        }

        /// <summary>
        /// 换股比率
        /// </summary>
        public decimal EntitlementRatio
        {
            get { return m_entitlementRatio; }
            set { m_entitlementRatio = value; }
        }

        /// <summary>
        /// 行使价
        /// </summary>
        public decimal ExercisePrice
        {
            get { return m_exercisePrice; }
            set { m_exercisePrice = value; }
        }

        /// <summary>
        /// 街货比率
        /// </summary>
        public decimal OutRate
        {
            get { return m_outRate; }
            set { m_outRate = value; }
        }

        /// <summary>
        /// 发行量
        /// </summary>
        public long TotalQuantity
        {
            get { return m_totalQuantity; }
            set { m_totalQuantity = value; }
        }

        /// <summary>
        /// 收回价
        /// </summary>
        public decimal CallPrice
        {
            get { return m_callPrice; }
            set { m_callPrice = value; }
        }

        /// <summary>
        /// 街货量
        /// </summary>
        public int OutstandingQuantity
        {
            get { return m_outstandingQuantity; }
            set { m_outstandingQuantity = value; }
        }

        /// <summary>
        /// 街货买入量
        /// </summary>
        public int OutBidVolume
        {
            get { return m_outBidVolume; }
            set { m_outBidVolume = value; }
        }

        /// <summary>
        /// 街货买入均价
        /// </summary>
        public decimal OutBidAverage
        {
            get { return m_outBidAverage; }
            set { m_outBidAverage = value; }
        }

        /// <summary>
        /// 街货卖出量
        /// </summary>
        public int OutAskVolume
        {
            get { return m_outAskVolume; }
            set { m_outAskVolume = value; }
        }

        /// <summary>
        /// 街货卖出均价
        /// </summary>
        public decimal OutAskAverage
        {
            get { return m_outAskAverage; }
            set { m_outAskAverage = value; }
        }

        /// <summary>
        /// 最后交易日
        /// </summary>
        public DateTime LastTradeDate
        {
            get { return m_lastTradeDate; }
            set { m_lastTradeDate = value; }
        }

        /// <summary>
        /// 距到期日天数
        /// </summary>
        public int MaturityDays
        {
            get { return m_maturityDays; }
            set { m_maturityDays = value; }
        }
    }
}
