/*
 * Carries extended quote figures for one instrument. Exchange and goods code are set once in the
 * constructor and are read-only afterwards. The four decimal figures are settable and stay 0 until
 * assigned, so a 0 cannot be told apart from a value that was never filled in.
 */
namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 行情扩展数据回应
    /// </summary>
    public class ExtendInfoResponseData
    {
        private string m_exchangeCode;
        private string m_goodsCode;
        private decimal m_yearHigh;
        private decimal m_yearLow;
        /// <summary>
        /// Kept as decimal, so a per-minute average with a fractional part is stored exactly.
        /// </summary>
        private decimal m_avpmPer5Day;
        private decimal m_marketValue;

        /// <summary>
        /// Neither code is checked; a null is stored as given and returned by the getters.
        /// </summary>
        public ExtendInfoResponseData(string exchangeCode, string goodsCode)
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
        /// 商品代码
        /// </summary>
        public string GoodsCode
        {
            get { return m_goodsCode; }
        }

        /// <summary>
        /// 52周最高
        /// </summary>
        public decimal YearHigh
        {
            get { return m_yearHigh; }
            set { m_yearHigh = value; }
        }

        /// <summary>
        /// 52周最低
        /// </summary>
        public decimal YearLow
        {
            get { return m_yearLow; }
            set { m_yearLow = value; }
        }

        /// <summary>
        /// 5日每分钟平均成交量
        /// </summary>
        public decimal AvpmPer5Day
        {
            get { return m_avpmPer5Day; }
            set { m_avpmPer5Day = value; }
        }

        /// <summary>
        /// 市值
        /// </summary>
        public decimal MarketValue
        {
            get { return m_marketValue; }
            set { m_marketValue = value; }
        }
    }
}
