/*
 * Tick history request parameters, all strings. ReqHisQuoteTikToRow sends ExchangeId, GoodsCode
 * and Type, in that order, into the tick layout's String, String and Short fields.
 */
namespace Zalrilia.Apis.CommBiz
{
    public class ReqHisQuoteTik
    {
        private string m_exchangeId;
        private string m_sort;
        private string m_goodsCode;
        private string m_type;
        public string ExchangeId
        {
            get{return m_exchangeId;}
            set{m_exchangeId = value;}
        }
        public string Sort
        {
            get{return m_sort;}
            set{m_sort = value;}
        }
        public string GoodsCode
        {
            get { return m_goodsCode; }
            set { m_goodsCode = value; }
        }
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
    }
}
