/*
 * Describes an instrument by exchange and goods code, both fixed in the constructor. It also has a
 * settable group number and a second exchange and code pair for the related quote instrument.
 * ToString joins the two codes with one space, the same form QuoteGoods uses for its Id.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Goods
    {
        private string m_exchangeCode;
        private string m_goodsCode;
        /// <summary>
        /// The goods-group number. QuoteGoods.Config combines it with the exchange code to find the
        /// group configuration, and 0 is the whole-exchange group in GoodsType.
        /// </summary>
        private int m_sort;
        private string m_sectorCode;
        private string m_relevanceCode;

        public Goods(string exchangeCode, string goodsCode)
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
        /// 商品组编号
        /// </summary>
        public int Sort
        {
            get { return m_sort; }
            set { m_sort = value; }
        }

        /// <summary>
        /// 对应的行情交易所
        /// </summary>
        public string SectorCode
        {
            get { return m_sectorCode; }
            set { m_sectorCode = value; }
        }

        /// <summary>
        /// 对应的行情商品代码
        /// </summary>
        public string RelevanceCode
        {
            get { return m_relevanceCode; }
            set { m_relevanceCode = value; }
        }

        /// <summary>
        /// Example: exchange "A1" and code "700" give "A1 700"; a null part becomes an empty string
        /// in the concatenation.
        /// </summary>
        public override string ToString()
        {
            return m_exchangeCode + " " + m_goodsCode;
        }
    }
}
