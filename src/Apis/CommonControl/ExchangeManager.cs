/*
 * Keeps two shared registries, exchanges keyed by code and display modes keyed by Key, in static
 * fields created once; the getters return those same instances and take no lock.
 */
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 交易所与显示模式
    /// </summary>
    public static class ExchangeManager
    {
        private static ExchangeCollection m_exchanges = new ExchangeCollection();
        private static ExchangeChangeCollection m_changeList = new ExchangeChangeCollection();

        /// <summary>
        /// 交易所，以代码为键
        /// </summary>
        public static ExchangeCollection Exchanges
        {
            get { return m_exchanges; }
        }

        /// <summary>
        /// 显示模式，以 Key 为键
        /// </summary>
        public static ExchangeChangeCollection ChangeList
        {
            get { return m_changeList; }
        }
    }
}
