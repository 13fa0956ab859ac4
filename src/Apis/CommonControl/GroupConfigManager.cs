/*
 * Holds the process-wide goods-group configurations and the lock that guards them.
 * InitNominalGroupConfig adds configurations read from an XML file, and GetClearTime reads a goods
 * item's configuration to find its clearing time. Both take m_syncRoot, which SyncRoot exposes so
 * other code can take the same lock. PageList and NominalGroupFileName are plain settings with no
 * locking.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalrilia.Apis.Data;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 商品组配置
    /// </summary>
    public static class GroupConfigManager
    {
        private static readonly object m_syncRoot = new object();
        private static GroupConfigCollection m_configs = new GroupConfigCollection();
        private static IList<string> m_pageList;
        private static string m_nominalGroupFileName;

        /// <summary>
        /// 访问配置的锁
        /// </summary>
        public static object SyncRoot
        {
            get { return m_syncRoot; }
        }

        /// <summary>
        /// 全部商品组配置
        /// </summary>
        public static GroupConfigCollection Configs
        {
            get { return m_configs; }
        }

        /// <summary>
        /// 报价页列表，可为 null
        /// </summary>
        public static IList<string> PageList
        {
            get { return m_pageList; }
            set { m_pageList = value; }
        }

        /// <summary>
        /// 交易行情商品组配置文件
        /// </summary>
        public static string NominalGroupFileName
        {
            get { return m_nominalGroupFileName; }
            set { m_nominalGroupFileName = value; }
        }

        /// <summary>
        /// 清盘时间：配置中的准备收盘时间，否则为交易日；没有配置为 MinValue
        /// </summary>
        public static DateTime GetClearTime(QuoteGoods goods)
        {
            lock (m_syncRoot)
            {
                GoodsGroupConfig config = goods.Config;
                if (config == null)
                {
                    return DateTime.MinValue;
                }
                // The first time entry of type 准备收盘 wins and later ones are ignored; if there is
                // none, the trade date is returned instead.
                foreach (TradeTime time in config.Time)
                {
                    if (time.Type == TradeTimeType.准备收盘)
                    {
                        return time.Time;
                    }
                }
                return config.TradeDate;
            }
        }

        /// <summary>
        /// 从文件读入 &lt;Config Exchange=".." Type=".." /&gt;，已有的跳过
        /// </summary>
        public static void InitNominalGroupConfig(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading cannot pull in external entities or DTDs.
                doc.XmlResolver = null;
                doc.Load(file);
                // The file is read before the lock is taken, so slow disk I/O does not block
                // readers of the configs.
                lock (m_syncRoot)
                {
                    foreach (XmlNode node in doc.GetElementsByTagName("Config"))
                    {
                        XmlElement element = (XmlElement)node;
                        int type;
                        // A missing or non-numeric Type parses to 0 and still produces a config
                        // with GoodsType 0.
                        int.TryParse(element.GetAttribute("Type"), out type);
                        GoodsGroupConfig config = new GoodsGroupConfig(element.GetAttribute("Exchange"), (GoodsType)type);
                        // For duplicate Ids, the config already present is kept, whether it came
                        // from an earlier file or from earlier in this one.
                        if (!m_configs.Contains(config.Id))
                        {
                            m_configs.Add(config);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load errors and failures partway through are only logged; configs added before
                // the failure stay in the collection.
                AddinConsole.FileLog.Write("读取商品组配置出错:" + file + " " + ex.Message);
            }
        }
    }
}
