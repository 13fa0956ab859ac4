/*
 * Caches two kinds of per-goods chart data, information-mine entries and price-adjustment records,
 * each in a dictionary keyed by "exchange code" whose values are lists of object arrays. Adding an
 * item replaces any earlier item with the same first element, reads return copies, and the single
 * lock m_syncRoot guards both dictionaries. RefreshChart tells charts when to redraw; raising it
 * takes no lock.
 */
using System;
using System.Collections.Generic;

namespace Zalrilia.Apis.CommonControl.Quote
{
    /// <summary>
    /// 图表的信息地雷与复权数据
    /// </summary>
    public static class QuoteChartManager
    {
        /// <summary>
        /// One lock serves both dictionaries, so ChartClearCache empties them together and no
        /// reader sees one cleared while the other is not.
        /// </summary>
        private static readonly object m_syncRoot = new object();
        private static Dictionary<string, List<object[]>> m_mineInfo = new Dictionary<string, List<object[]>>();
        private static Dictionary<string, List<object[]>> m_fqInfo = new Dictionary<string, List<object[]>>();

        /// <summary>
        /// 通知图表重画
        /// </summary>
        public static event EventHandler RefreshChart;

        /// <summary>
        /// 保存一条信息地雷，同一商品同一 id 只留最新的
        /// </summary>
        public static void AddMineInfo(string exchange, string code, string id, string title, int type, string date)
        {
            // Element 0 is the id, which AddItem uses as the replacement key.
            AddItem(m_mineInfo, exchange, code, new object[] { id, title, type, date });
        }

        /// <summary>
        /// 保存一条复权数据，同一商品同一日期只留最新的
        /// </summary>
        public static void AddFQInfo(string date, double bonusPShare, double allotPShare, double subdiPShare, double consoPShare,
            double cashPShare1, double scashPShare1, double allotPrice, double trunPShare, string exchange, string code)
        {
            // Element 0 is the date, so a second record for the same date replaces the first.
            AddItem(m_fqInfo, exchange, code, new object[] { date, bonusPShare, allotPShare, subdiPShare, consoPShare,
                cashPShare1, scashPShare1, allotPrice, trunPShare });
        }

        /// <summary>
        /// 商品的信息地雷，每项为 { id, title, type, date }
        /// </summary>
        public static IList<object[]> GetMineInfo(string exchange, string code)
        {
            return GetItems(m_mineInfo, exchange, code);
        }

        /// <summary>
        /// 商品的复权数据，每项为 { date, BonusPShare, AllotPShare, SubdiPShare, ConsoPShare, CashPShare1, ScashPShare1, AllotPrice, TrunPShare }
        /// </summary>
        public static IList<object[]> GetFQInfo(string exchange, string code)
        {
            return GetItems(m_fqInfo, exchange, code);
        }

        /// <summary>
        /// 通知图表重画
        /// </summary>
        public static void ChartRefresh()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation; handlers then run on the calling
            // thread with a null sender.
            EventHandler handler = RefreshChart;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 清除保存的数据
        /// </summary>
        public static void ChartClearCache()
        {
            lock (m_syncRoot)
            {
                m_mineInfo.Clear();
                m_fqInfo.Clear();
            }
        }

        private static void AddItem(Dictionary<string, List<object[]>> store, string exchange, string code, object[] item)
        {
            string key = exchange + " " + code;
            lock (m_syncRoot)
            {
                List<object[]> list;
                if (!store.TryGetValue(key, out list))
                {
                    list = new List<object[]>();
                    store.Add(key, list);
                }
                // object.Equals compares values, so two equal id strings match and a null element
                // 0 matches only another null. The new item is then appended, which leaves the
                // latest one at the end.
                list.RemoveAll(delegate(object[] old) { return Equals(old[0], item[0]); });
                list.Add(item);
            }
        }

        private static IList<object[]> GetItems(Dictionary<string, List<object[]>> store, string exchange, string code)
        {
            lock (m_syncRoot)
            {
                List<object[]> list;
                if (store.TryGetValue(exchange + " " + code, out list))
                {
                    // A copy is returned so callers can enumerate it after the lock is released,
                    // while AddItem keeps changing the list.
                    return list.ToArray();
                }
                return new object[0][];
            }
        }
    }
}
