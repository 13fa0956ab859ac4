/*
 * Holds process-wide settings: the server list, saved as ServerList.xml in the program directory;
 * the offset between the local and server clocks; and plain values set at login or startup, such
 * as service addresses and debug servers. The server list loads lazily on first read and is cached
 * for the life of the process. SaveServerList writes it back in the same attribute layout that
 * LoadServerList reads. Only the server list is guarded by a lock; the other fields are read and
 * written without one.
 */
using System;
using System.IO;
using System.Xml;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 应用程序全局参数
    /// </summary>
    public static class ApplicationParamater
    {
        private const string ServerListFileName = "ServerList.xml";

        /// <summary>
        /// Guards both the lazy creation and the enumeration of m_serverList.
        /// </summary>
        private static readonly object m_serverListLock = new object();
        private static ServerInfoCollection m_serverList;
        private static readonly DateTime m_basicDateTime = new DateTime(1970, 1, 1);
        private static TimeSpan m_serverTimeOffset = TimeSpan.Zero;
        private static string m_tradeGoodsString = string.Empty;
        private static MarketInfo m_marketInfo;
        private static bool m_isMultiLisence;
        private static bool m_debug;
        /// <summary>
        /// The debug servers default to empty strings; the Uri settings below default to null.
        /// </summary>
        private static string m_debugTradeServer1 = string.Empty;
        private static string m_debugTradeServer2 = string.Empty;
        private static Uri m_informationRoot;
        private static Uri m_passWordService;
        private static Uri m_myInfromationRoot;
        private static Uri m_newsAddressRoot;

        /// <summary>
        /// 应用服务器列表，首次使用时从程序目录的 ServerList.xml 读入
        /// </summary>
        public static ServerInfoCollection ServerList
        {
            get
            {
                // The lock makes concurrent first reads load the file only once. Because any
                // non-null list is kept, even an empty one, changes made to the file after the
                // first read are not seen.
                lock (m_serverListLock)
                {
                    if (m_serverList == null)
                    {
                        m_serverList = LoadServerList();
                    }
                    return m_serverList;
                }
            }
        }

        /// <summary>
        /// 把应用服务器列表写入 ServerList.xml
        /// </summary>
        public static void SaveServerList()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement root = doc.CreateElement("ServerList");
                doc.AppendChild(root);
                // ServerList takes this same lock again inside the loop; C# locks are re-entrant
                // for the owning thread, so this does not deadlock.
                lock (m_serverListLock)
                {
                    foreach (ServerInfo info in ServerList)
                    {
                        XmlElement node = doc.CreateElement("Server");
                        node.SetAttribute("Type", ((int)info.ServerType).ToString());
                        node.SetAttribute("Address", info.Address);
                        node.SetAttribute("Port", info.Port.ToString());
                        node.SetAttribute("Level", ((int)info.Level).ToString());
                        // A null Name is written as empty and reads back as an empty string, not
                        // null.
                        node.SetAttribute("Name", info.Name ?? string.Empty);
                        root.AppendChild(node);
                    }
                }
                doc.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServerListFileName));
            }
            catch (Exception ex)
            {
                AddinConsole.FileLog.Write("保存服务器列表出错:" + ex.Message);
            }
        }

        private static ServerInfoCollection LoadServerList()
        {
            ServerInfoCollection list = new ServerInfoCollection();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServerListFileName);
            // A missing file yields an empty list, which the getter then caches.
            if (!File.Exists(file))
            {
                return list;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading cannot fetch external entities or DTDs.
                doc.XmlResolver = null;
                doc.Load(file);
                foreach (XmlNode node in doc.GetElementsByTagName("Server"))
                {
                    XmlElement element = (XmlElement)node;
                    int type;
                    short port;
                    int level;
                    int.TryParse(element.GetAttribute("Type"), out type);
                    // Port is a short, so a value above 32767, e.g. 40000, fails to parse and
                    // becomes 0. Missing or non-numeric Type, Port and Level attributes also
                    // become 0.
                    short.TryParse(element.GetAttribute("Port"), out port);
                    int.TryParse(element.GetAttribute("Level"), out level);
                    ServerInfo info = new ServerInfo((ServerType)type, element.GetAttribute("Address"), port, (ServerLevel)level);
                    info.Name = element.GetAttribute("Name");
                    list.Add(info);
                }
            }
            catch (Exception ex)
            {
                // A failure partway through keeps the servers already read, so a partial list is
                // returned and cached.
                AddinConsole.FileLog.Write("读取服务器列表出错:" + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 行情服务秒数的起点 1970-01-01
        /// </summary>
        public static DateTime BasicDateTime
        {
            // The Kind is Unspecified, so adding server seconds gives a value with no time-zone
            // conversion.
            get { return m_basicDateTime; }
        }

        /// <summary>
        /// 服务器当前时间（本地时钟加上与服务器的差）
        /// </summary>
        public static DateTime ServerTimeNow
        {
            // Example: if SetServerTime ran when the server was 30 seconds ahead of the local
            // clock, the offset is +30 s, and every later read adds 30 seconds to DateTime.Now.
            get { return DateTime.Now + m_serverTimeOffset; }
        }

        /// <summary>
        /// 以服务器时间校准
        /// </summary>
        public static void SetServerTime(DateTime serverTime)
        {
            // serverTime must use the same basis as the local DateTime.Now; a UTC value on a
            // machine not set to UTC would store the time-zone difference as the offset. Until
            // this runs, the offset is zero and ServerTimeNow equals local time.
            m_serverTimeOffset = serverTime - DateTime.Now;
        }

        /// <summary>
        /// 交易行情商品过滤串，空为不过滤
        /// </summary>
        public static string TradeGoodsString
        {
            get { return m_tradeGoodsString; }
            set { m_tradeGoodsString = value; }
        }

        /// <summary>
        /// 市场设置，默认为 null
        /// </summary>
        public static MarketInfo MarketInfo
        {
            get { return m_marketInfo; }
            set { m_marketInfo = value; }
        }

        /// <summary>
        /// 是否为集团用户
        /// </summary>
        public static bool IsMultiLisence
        {
            get { return m_isMultiLisence; }
            set { m_isMultiLisence = value; }
        }

        /// <summary>
        /// 调试模式
        /// </summary>
        public static bool Debug
        {
            get { return m_debug; }
            set { m_debug = value; }
        }

        /// <summary>
        /// 调试用交易行情服务器1
        /// </summary>
        public static string DebugTradeServer1
        {
            get { return m_debugTradeServer1; }
            set { m_debugTradeServer1 = value; }
        }

        /// <summary>
        /// 调试用交易行情服务器2
        /// </summary>
        public static string DebugTradeServer2
        {
            get { return m_debugTradeServer2; }
            set { m_debugTradeServer2 = value; }
        }

        /// <summary>
        /// 资讯服务地址
        /// </summary>
        public static Uri InformationRoot
        {
            get { return m_informationRoot; }
            set { m_informationRoot = value; }
        }

        /// <summary>
        /// 密码修改服务地址
        /// </summary>
        public static Uri PassWordService
        {
            get { return m_passWordService; }
            set { m_passWordService = value; }
        }

        /// <summary>
        /// 我的资讯服务地址
        /// </summary>
        public static Uri MyInfromationRoot
        {
            get { return m_myInfromationRoot; }
            set { m_myInfromationRoot = value; }
        }

        /// <summary>
        /// 综合新闻服务地址
        /// </summary>
        public static Uri NewsAddressRoot
        {
            get { return m_newsAddressRoot; }
            set { m_newsAddressRoot = value; }
        }
    }
}
