/*
 * Request parameters for a multi-line history quote query, all held as strings.
 * ReqHisQuoteMultiLineToRow passes ExchangeId, GoodsCode, Type, DataLen, StartTime and EndTime, in
 * that order, into a layout where ExchangeId is Short and the last three fields are Int.
 * Properties left null reach BuildRow and are sent as "".
 */
namespace Zalrilia.Apis.CommBiz
{
    public class ReqHisQuoteMultiLine
    {
        /// <summary>
        /// 所需数据多少 可以是以下:
        /// such as 1M, 5M, 15M, 30M, 1H, 2H,  3H  , 4H 
        ///         6H  , 12H, 24H, 1D, 2D, 3D, 5D, 10D
        /// </summary>
        private string m_exchangeId;
        private string m_sort;
        private string m_goodsCode;
        private string m_Type;
        private string m_dataLen;
        private string m_startTime;
        private string m_endTime;

        public string ExchangeId
        {
            get
            {
                return m_exchangeId;
            }
            set
            {
                m_exchangeId = value;
            }
        }
        public string Sort
        {
            get
            {
                return m_sort;
            }
            set
            {
                m_sort = value;
            }
        }
        public string GoodsCode
        {
            get
            {
                return m_goodsCode;
            }
            set
            {
                m_goodsCode = value;
            }
        }
        /// <summary>
        /// Fills the Short Type field of the layout.
        /// </summary>
        public string Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }
        /// <summary>
        /// Fills the Int DataLen field of the request layout.
        /// </summary>
        public string DataLen
        {
            get
            {
                return m_dataLen;
            }
            set
            {
                m_dataLen = value;
            }
        }

        /// <summary>
        /// StartTime and EndTime go into the layout's Int StartTime and EndTime fields.
        /// </summary>
        public string StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        public string EndTime
        {
            get
            {
                return m_endTime;
            }
            set
            {
                m_endTime = value;
            }
        }

    }
}
