/*
 * Describes an exchange whose code is fixed at construction, while its abbreviation and name stay
 * settable. ExchangeCollection keys each item by that code. Lookups are therefore by exact,
 * case-sensitive string, and adding a second exchange with the same code throws ArgumentException.
 */
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 交易所
    /// </summary>
    public class Exchange
    {
        private string m_code;
        private string m_abbreviation;
        private string m_name;

        public Exchange(string code)
        {
            m_code = code;
        }

        /// <summary>
        /// 交易所代码
        /// </summary>
        public string Code
        {
            get { return m_code; }
        }

        /// <summary>
        /// 简称
        /// </summary>
        public string Abbreviation
        {
            get { return m_abbreviation; }
            set { m_abbreviation = value; }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }

    /// <summary>
    /// 以代码为键的交易所集合
    /// </summary>
    public class ExchangeCollection : KeyedCollection<string, Exchange>
    {
        protected override string GetKeyForItem(Exchange item)
        {
            // Code is read-only on Exchange, so a stored item's key cannot change while it sits in
            // the collection.
            return item.Code;
        }
    }
}
