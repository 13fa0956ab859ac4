/*
 * Two value types each hold one row of a quote control signal. GoodInfoReckon repeats GoodInfo's
 * fields and adds goods code, settlement time and settlement price. As structs, they are copied on
 * assignment, so changing a property on a copy read from a collection leaves the stored row
 * unchanged. Codes are plain ints and dates and times stay as text; nothing here parses or
 * validates them.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 行情控制信号的一行
    /// </summary>
    public struct GoodInfo
    {
        /// <summary>
        /// An int here, while Goods and Exchange keep exchange codes as strings, so matching the
        /// two needs a conversion, and leading zeros in the text form are not kept.
        /// </summary>
        private int m_exchangeCode;
        private int m_goodsGroupCode;
        /// <summary>
        /// Holds a QuoteControlMessage number as an int: 1 to 3 are named, and a default struct
        /// carries 0, which names nothing.
        /// </summary>
        private int m_hqTradeStatus;
        private string m_hqCode;
        /// <summary>
        /// Kept as text; FormatHelper.DateTimeFromString turns "yyyyMMdd" into a DateTime and gives
        /// MinValue for anything it cannot read.
        /// </summary>
        private string m_hqTradeDate;

        /// <summary>
        /// 交易所代码
        /// </summary>
        public int ExchangeCode
        {
            get { return m_exchangeCode; }
            set { m_exchangeCode = value; }
        }

        /// <summary>
        /// 商品组编号
        /// </summary>
        public int GoodsGroupCode
        {
            get { return m_goodsGroupCode; }
            set { m_goodsGroupCode = value; }
        }

        /// <summary>
        /// 控制信号（QuoteControlMessage）
        /// </summary>
        public int HqTradeStatus
        {
            get { return m_hqTradeStatus; }
            set { m_hqTradeStatus = value; }
        }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string HqCode
        {
            get { return m_hqCode; }
            set { m_hqCode = value; }
        }

        /// <summary>
        /// 交易日 yyyyMMdd
        /// </summary>
        public string HqTradeDate
        {
            get { return m_hqTradeDate; }
            set { m_hqTradeDate = value; }
        }
    }

    /// <summary>
    /// 结算价信号的一行
    /// </summary>
    public struct GoodInfoReckon
    {
        private int m_exchangeCode;
        private int m_goodsGroupCode;
        private int m_hqTradeStatus;
        private string m_hqCode;
        /// <summary>
        /// Same text trade date as in GoodInfo; it is not parsed here.
        /// </summary>
        private string m_hqTradeDate;
        private string m_goodsCode;
        /// <summary>
        /// Plain text, not parsed; if it holds "HHmm" text, FormatHelper.DateTimeFromTimeString can
        /// combine it with the parsed trade date.
        /// </summary>
        private string m_tradeTime;
        /// <summary>
        /// A decimal keeps the settlement price exact in base ten; it is 0 in a default struct.
        /// </summary>
        private decimal m_reckonData;

        /// <summary>
        /// 交易所代码
        /// </summary>
        public int ExchangeCode
        {
            get { return m_exchangeCode; }
            set { m_exchangeCode = value; }
        }

        /// <summary>
        /// 商品组编号
        /// </summary>
        public int GoodsGroupCode
        {
            get { return m_goodsGroupCode; }
            set { m_goodsGroupCode = value; }
        }

        /// <summary>
        /// 控制信号（QuoteControlMessage）
        /// </summary>
        public int HqTradeStatus
        {
            get { return m_hqTradeStatus; }
            set { m_hqTradeStatus = value; }
        }

        /// <summary>
        /// 行情代码
        /// </summary>
        public string HqCode
        {
            get { return m_hqCode; }
            set { m_hqCode = value; }
        }

        /// <summary>
        /// 交易日
        /// </summary>
        public string HqTradeDate
        {
            get { return m_hqTradeDate; }
            set { m_hqTradeDate = value; }
        }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string GoodsCode
        {
            get { return m_goodsCode; }
            set { m_goodsCode = value; }
        }

        /// <summary>
        /// 结算时间（文本）
        /// </summary>
        public string TradeTime
        {
            get { return m_tradeTime; }
            set { m_tradeTime = value; }
        }

        /// <summary>
        /// 结算价
        /// </summary>
        public decimal ReckonData
        {
            get { return m_reckonData; }
            set { m_reckonData = value; }
        }
    }
}
