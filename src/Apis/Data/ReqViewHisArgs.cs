/*
 * Carries the parameters of a history chart request as a settable property bag: exchange, goods
 * code and group, request type, data length, and a start and end time. No value is checked or
 * converted here, so a consumer reads exactly what the caller assigned.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 历史图表请求参数
    /// </summary>
    public class ReqViewHisArgs
    {
        private string m_exchangeCode;
        private string m_wareCode;
        private string m_wareSort;
        private string m_reqType;
        /// <summary>
        /// Starts at 0 and is not range-checked, so a consumer sees 0 when the caller never set it.
        /// </summary>
        private int m_dataLen;
        /// <summary>
        /// Both times are kept as plain strings with no parsing, so their format is whatever the
        /// caller writes.
        /// </summary>
        private string m_startTime;
        private string m_endTime;

        /// <summary>
        /// 交易所代码
        /// </summary>
        public string ExchangeCode
        {
            get { return m_exchangeCode; }
            set { m_exchangeCode = value; }
        }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string WareCode
        {
            get { return m_wareCode; }
            set { m_wareCode = value; }
        }

        /// <summary>
        /// 商品组
        /// </summary>
        public string WareSort
        {
            get { return m_wareSort; }
            set { m_wareSort = value; }
        }

        /// <summary>
        /// 请求类型字符
        /// </summary>
        public string ReqType
        {
            get { return m_reqType; }
            set { m_reqType = value; }
        }

        /// <summary>
        /// 数据长度
        /// </summary>
        public int DataLen
        {
            get { return m_dataLen; }
            set { m_dataLen = value; }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }
    }
}
