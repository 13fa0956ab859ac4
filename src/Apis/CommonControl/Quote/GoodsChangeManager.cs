/*
 * Owns a shared cache keyed by "exchange code" and removes entries for one goods item or a whole
 * exchange. Every access locks the dictionary itself, and outside users of Changes must do the
 * same.
 */
using System.Collections.Generic;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommonControl.Quote
{
    /// <summary>
    /// 商品分笔成交缓存
    /// </summary>
    public static class GoodsChangeManager
    {
        private static Dictionary<string, object> m_changes = new Dictionary<string, object>();

        /// <summary>
        /// 以 "交易所 商品代码" 为键的分笔缓存（访问时锁定该字典）
        /// </summary>
        public static Dictionary<string, object> Changes
        {
            get { return m_changes; }
        }

        /// <summary>
        /// 删除该商品的缓存
        /// </summary>
        public static void RemoveGoods(Goods goods)
        {
            lock (m_changes)
            {
                m_changes.Remove(goods.ExchangeCode + " " + goods.GoodsCode);
            }
        }

        /// <summary>
        /// 删除该交易所全部商品的缓存
        /// </summary>
        public static void RemoveGoodsByExchangeCode(string exchangeCode)
        {
            // The trailing space keeps exchange "AB" from matching keys that belong to exchange
            // "ABC".
            string prefix = exchangeCode + " ";
            lock (m_changes)
            {
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws InvalidOperationException.
                List<string> keys = new List<string>();
                foreach (string key in m_changes.Keys)
                {
                    if (key.StartsWith(prefix))
                    {
                        keys.Add(key);
                    }
                }
                foreach (string key in keys)
                {
                    m_changes.Remove(key);
                }
            }
        }
    }
}
