/*
 * Parameters for history quote sort requests, all strings, read by three ConverPack converters.
 * The goods-code form sends ExchangeId, GoodsCode, SortType and Column1 to Column3. The two
 * goods-group forms send Sort in place of GoodsCode, and the multi-column form adds Column4 to
 * Column10. A property left null reaches BuildRow and is sent as "".
 */
namespace Zalrilia.Apis.CommBiz
{
    public class ReqHisQuoteSort
    {
        #region 属性
        private string m_exchangeId;
        private string m_sort;
        private string m_goodsCode;
        private string m_sorttype;
        private string m_column1;
        private string m_column2;
        private string m_column3;
        //多列暂定10列
        private string m_column4;
        private string m_column5;
        private string m_column6;
        private string m_column7;
        private string m_column8;
        private string m_column9;
        private string m_column10;

        /// <summary>
        /// Sent first by every sort converter; every sort layout types it as Short.
        /// </summary>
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


        /// <summary>
        /// Sent as the Short GoodsGroupId by both group converters.
        /// </summary>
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

        /// <summary>
        /// Sent only by ReqHisQuoteSortCodeToRow, into a String field.
        /// </summary>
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
        /// Goes into the Short Type field of every sort layout.
        /// </summary>
        public string SortType
        {
            get
            {
                return m_sorttype;
            }
            set
            {
                m_sorttype = value;
            }
        }

        /// <summary>
        /// Column1 to Column3 are sent by all three sort converters and go into Int fields.
        /// </summary>
        public string Column1
        {
            get
            {
                return m_column1;
            }
            set
            {
                m_column1 = value;
            }
        }

        public string Column2
        {
            get
            {
                return m_column2;
            }
            set
            {
                m_column2 = value;
            }
        }

        public string Column3
        {
            get
            {
                return m_column3;
            }
            set
            {
                m_column3 = value;
            }
        }

        /// <summary>
        /// 多列暂定10列
        /// </summary>
        public string Column4
        {
            get
            {
                return m_column4;
            }
            set
            {
                m_column4 = value;
            }
        }
        public string Column5
        {
            get
            {
                return m_column5;
            }
            set
            {
                m_column5 = value;
            }
        }
        public string Column6
        {
            get
            {
                return m_column6;
            }
            set
            {
                m_column6 = value;
            }
        }
        public string Column7
        {
            get
            {
                return m_column7;
            }
            set
            {
                m_column7 = value;
            }
        }
        public string Column8
        {
            get
            {
                return m_column8;
            }
            set
            {
                m_column8 = value;
            }
        }
        public string Column9
        {
            get
            {
                return m_column9;
            }
            set
            {
                m_column9 = value;
            }
        }
        /// <summary>
        /// The last column read by ReqHisQuoteSortGroupToRowMultiCol; the layout has no field after
        /// Column10.
        /// </summary>
        public string Column10
        {
            get
            {
                return m_column10;
            }
            set
            {
                m_column10 = value;
            }
        }

        #endregion
    }
}
