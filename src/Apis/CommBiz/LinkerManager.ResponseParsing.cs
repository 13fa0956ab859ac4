/*
 * Turns quote-side server replies into typed results. Each Response* handler decodes the datagram
 * to text with MessageDataResolver and parses that text into an XmlDataSet. It then either builds
 * a result and raises Response with ServerType.Quote and the incoming function code, or, for the
 * reconnect reply, rebuilds connections. News rows from the first table become QuoteNewsLine
 * items, and cache rows become string dictionaries. The reconnect handler parses a packed server
 * list, stores the check code in m_HQCheckCode, and replaces flagged entries in netlinkerList with
 * new linkers wired to the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Communication;
using Zalrilia.Messages;
using Zalrilia.Diagnostics;
using CommResponse = Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.CommonControl;


namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 通讯管理
    /// </summary>
    public static partial class LinkerManager
    {
#region 解析报文


        /// <summary>
        /// 返回主页上新闻
        /// </summary>
        private static CommResponse.NewsResponseData UnpackRollingNews(XmlDataSet pRs)
        {
            // item stays null when the set has no tables, so the caller gets null both for a null
            // set and for an empty one.
            CommResponse.NewsResponseData item = null;

            Collection<QuoteNewsLine> newsCollection = null;

            DateTime mDate = DateTime.MinValue;

            if (null == pRs)
            {
                return null;
            }

            // A missing key, a null entry or an unparsable value all leave mDate at
            // DateTime.MinValue.
            if (!pRs.Primary.Contains("MDATE") || pRs.Primary["MDATE"] == null || !DateTimeHelper.TryParse(pRs.Primary["MDATE"].Value, out mDate))
                mDate = DateTime.MinValue;

            string Mark = string.Empty;
            // The literal "N/A" is treated as absent, so Mark becomes an empty string in that case
            // as well as when the key is missing.
            Mark = (pRs.Primary.Contains("Mark") && pRs.Primary["Mark"].Value.ToString() != "N/A") ? pRs.Primary["Mark"].Value.ToString() : string.Empty;

            if (pRs.Count > 0)
            {
                newsCollection = new Collection<QuoteNewsLine>();

                item = new CommResponse.NewsResponseData(mDate, newsCollection);
                item.Mark = Mark;

                // kind is reused across rows, but it is assigned to a line only when "type"
                // parses, so a failed parse leaves that line's Kind at its default.
                int kind = 0;

                // Only the first table, pRs[0], is read; any further tables in the set are
                // ignored.
                foreach (XmlDataRow row in pRs[0])
                {
                    QuoteNewsLine newsLine;
                    try
                    {
                        newsLine = null;
                        int id = 0;
                        // Rows whose id is not an integer are skipped without a log entry; for
                        // example, id "abc" produces no line and no message.
                        if (!int.TryParse(row["id"].Value.ToString(), out id))
                            continue;

                        newsLine = new QuoteNewsLine(id);

                        if (null != row)
                        {
                            newsLine.Title = row["edittit"].Value.ToString();
                        }
                        // type, declaredate and databasetype are optional: when a value fails to
                        // parse, the QuoteNewsLine keeps its default for that field.
                        if (int.TryParse(row["type"].Value.ToString(), out kind))
                        {
                            newsLine.Kind = kind;
                        }
                        DateTime declareDate = DateTime.MinValue;
                        if (DateTimeHelper.TryParse(row["declaredate"].Value, out declareDate))
                        {
                            newsLine.Time = declareDate;
                        }
                        if (null != row)
                        {
                            newsLine.Code = row["classcode"].Value.ToString();
                        }
                        if (null != row)
                        {
                            newsLine.KindName = row["classname"].Value.ToString();
                        }
                        int databaseType = 0;
                        // databasetype maps to Category; UnpackNews below does not read this
                        // column.
                        if (int.TryParse(row["databasetype"].Value.ToString(), out databaseType))
                        {
                            newsLine.Category = databaseType;
                        }
                        // A line is added only after every field read succeeded. Any exception,
                        // such as a missing column, drops the row, logs it and moves on to the
                        // next row.
                        newsCollection.Add(newsLine);
                    }
                    catch
                    {
                        AddinConsole.FileLog.Write("滚动新闻解析有错漏：" + row.ToString());
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 返回行情新闻
        /// </summary>
        private static void ResponseNews(Communication.ResponseEventArgs e)
        {
            // The handlers in this file share the same two-step decoding: datagram to text, then
            // text to XmlDataSet.
            string message = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet pRs = MessageDataResolver.ToXmlDataSet(message);

            // 解析报价新闻
            QuoteNews item = UnpackNews(pRs);
            // No event is raised when parsing yields null, so listeners hear nothing for a news
            // reply without Exchange/SecCode or without tables.
            if (null != item)
            {
                // The sender is null and the server type is fixed to Quote; the request's function
                // code is passed through unchanged.
                Response(null, new ResponseEventArgs(ServerType.Quote, e.FunctionCode, item));
            }
        }

        /// <summary>
        /// 解析行情新闻
        /// </summary>
        private static QuoteNews UnpackNews(XmlDataSet pRs)
        {
            if (null == pRs)
                return null;
            // Exchange and SecCode must both be present, and must be non-empty by the next check,
            // because together they form the Goods the news list is attached to.
            if (!pRs.Primary.Contains("Exchange") || !pRs.Primary.Contains("SecCode"))
            {
                AddinConsole.FileLog.Write("解析报价新闻出错:" + pRs.ToString());
                return null;
            }
            QuoteNews item = null;
            string exchange = pRs.Primary["Exchange"].Value.ToString();
            string code = pRs.Primary["SecCode"].Value.ToString();

            if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(code))
            {
                AddinConsole.FileLog.Write("解析报价新闻出错:交易所或分类代码为空");
                return null;
            }

            // With no tables, item stays null even when exchange and code were valid.
            if (null != pRs && pRs.Count > 0)
            {
                Goods goods = new Goods(exchange, code);

                item = new QuoteNews(goods);

                int kind = 0;
                foreach (XmlDataRow row in pRs[0])
                {
                    QuoteNewsLine newsLine;
                    try
                    {
                        newsLine = null;
                        int id = 0;
                        if (!int.TryParse(row["id"].Value.ToString(), out id))
                            continue;

                        newsLine = new QuoteNewsLine(id);

                        // Title is read without a row check; if the edittit column is missing, the
                        // read throws and the catch below drops and logs the row.
                        newsLine.Title = row["edittit"].Value.ToString();
                        if (int.TryParse(row["type"].Value.ToString(), out kind))
                        {
                            newsLine.Kind = kind;
                        }
                        DateTime declareDate = DateTime.MinValue;
                        if (DateTimeHelper.TryParse(row["declaredate"].Value, out declareDate))
                        {
                            newsLine.Time = declareDate;
                        }
                        if (null != row)
                        {
                            newsLine.Code = row["classcode"].Value.ToString();
                        }
                        if (null != row)
                        {
                            newsLine.KindName = row["classname"].Value.ToString();
                        }
                        // Lines go into item.List in row order; skipped rows leave no gap.
                        item.List.Add(newsLine);
                    }
                    catch
                    {
                        AddinConsole.FileLog.Write("解析报价新闻有错漏:" + row.ToString());
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 解析普通缓存请求
        /// </summary>
        private static void ResponseCache(Communication.ResponseEventArgs e)
        {
            string message = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet rs = MessageDataResolver.ToXmlDataSet(message);

            if (null == rs)
                return;

            DateTime mDate = DateTime.MinValue;
            // MDATE takes precedence over MDate when both keys exist. When neither exists, mDate
            // stays DateTime.MinValue. The TryParse result is ignored, so a bad date does not stop
            // the handler.
            if (rs.Primary.Contains("MDATE"))
                DateTimeHelper.TryParse(rs.Primary["MDATE"].Value, out mDate);
            else if (rs.Primary.Contains("MDate"))
                DateTimeHelper.TryParse(rs.Primary["MDate"].Value, out mDate);

            // The response object is created before the row check, so an empty reply still
            // produces an event with an empty DataCollection.
            CommResponse.CacheResponseData responseItem = new CommResponse.CacheResponseData(mDate);

            if (rs.Count > 0)
            {
                foreach (XmlDataRow row in rs[0])
                {
                    Dictionary<string, string> data = BuildCacheData(row);
                    responseItem.DataCollection.Add(data);
                }
            }

            // Unlike the news handler, this event is raised whenever the set parsed, even if it
            // has no tables.
            Response(null, new ResponseEventArgs(ServerType.Quote, e.FunctionCode, responseItem));
        }


        /// <summary>
        /// Converts one row into a key-to-value map. Keys match by
        /// FormatHelper.StringEqualityComparer, and a key repeated within the row makes Add throw,
        /// with no catch here.
        /// </summary>
        private static Dictionary<string, string> BuildCacheData(XmlDataRow items)
        {
            Dictionary<string, string> data = new Dictionary<string, string>(FormatHelper.StringEqualityComparer);

            int count = items.Count;
            for (int i = 0; i < count; i++)
            {
                // 原始数据类型转字符
                string value = items[i].Value.ToString();
                // 判断数据是否为空，为空即不处理
                if (!string.IsNullOrEmpty(value) && !value.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                {
                    // Values that are empty or equal to "N/A" in any letter case (for example
                    // "n/a") are left out, so consumers must treat an absent key as no data.
                    data.Add(items[i].Key, value);
                }
            }
            return data;
        }

        /// <summary>
        /// 解析重连行情服务器应答
        /// </summary>
        private static void ResponseRepeat(Communication.ResponseEventArgs e)
        {
            string message = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet rs = MessageDataResolver.ToXmlDataSet(message);
            if (null == rs)
            { 
                return; 
            }

            // 返回代码
            int code = 0;
            // The initial ConnectError is always overwritten from code below, so a missing or
            // unparsable RetCode gives (LogOnState)0.
            CommResponse.LogOnState state = CommResponse.LogOnState.ConnectError;

            // 更新的服务器集合
            Collection<ServerInfo> newServerList = new Collection<ServerInfo>();

            // 解析返回值
            if (rs.Primary.Contains("RetCode"))
                int.TryParse(rs.Primary["RetCode"].Value.ToString(), out code);

            // 1 登陆行情成功 2行情清理中 0重连失败
            state = (CommResponse.LogOnState)code;

            // 解析行情服务器IP
            if (rs.Primary.Contains("Server"))
            {
                // Server is a comma-separated list of entries shaped type_host:port_level_name.
                // For example, "3_hostA:8080_2_NameA" gives type 3, host "hostA", port 8080, level
                // 2 and name "NameA".
                string serverValue = rs.Primary["Server"].Value.ToString();
                // Empty entries from doubled or trailing commas are dropped before parsing.
                string[] serverGroup = serverValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string serverItem in serverGroup)
                {
                    string[] serverAttrGroup = serverItem.Split(new char[] { '_' });
                    if (serverAttrGroup.Length > 0)
                    {
                        int serverType = 0;
                        string host = string.Empty;
                        // These defaults apply only when a field is absent. A field that is
                        // present but fails to parse becomes 0, because TryParse writes 0 on
                        // failure; "x_hostA:abc" therefore gives type 0 and port 0.
                        short port = 80;
                        int serverLevel = 1;
                        string serverName = string.Empty;

                        for (int i = 0; i < serverAttrGroup.Length; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    int.TryParse(serverAttrGroup[i], out serverType);
                                    break;
                                case 1:
                                    // Splitting at the last colon puts the port after the final
                                    // ':'. Without any colon, host and port keep their defaults.
                                    int index = serverAttrGroup[i].LastIndexOf(':');
                                    if (index < 0)
                                        break;
                                    host = serverAttrGroup[i].Substring(0, index);
                                    string p = serverAttrGroup[i].Substring(index + 1);
                                    short.TryParse(p, out port);
                                    break;
                                case 2:
                                    int.TryParse(serverAttrGroup[i], out serverLevel);
                                    break;
                                // Fields after the fourth underscore-separated part are ignored.
                                case 3:
                                    serverName = serverAttrGroup[i];
                                    break;
                            }
                        }

                        // The casts accept any integer; invalid types are filtered only when the
                        // servers are grouped below.
                        ServerInfo serverInfo = new ServerInfo((ServerType)serverType, host, port, (ServerLevel)serverLevel);
                        serverInfo.Name = serverName;
                        newServerList.Add(serverInfo);
                    }
                }
            }

            //行情服务器验证码
            if (state == CommResponse.LogOnState.Succeed && rs.Primary.Contains("HqCheck"))
            {
                if (rs.Primary.Contains("HqCheck"))
                {
                    m_HQCheckCode = rs.Primary["HqCheck"].Value.ToString();
                }
            }

            /*更新地址成功后，重新连接*/
            {
                // Maps a server type to every server of that type from this reply, keeping reply
                // order within each list.
                Dictionary<int, List<ServerInfo>> requestServerTypePair = new Dictionary<int, List<ServerInfo>>();
                {
                    /*将服务器信息添加到“(类型-(地址-端口))”表中*/

                    // 按类型把服务器地址分组
                    foreach (ServerInfo serverItem in newServerList)
                    {
                        // 不合法的类型, 默认为0, 订阅行情时无效!
                        if ((int)serverItem.ServerType > 0 && (int)serverItem.ServerType < 9 || (int)serverItem.ServerType == 999)
                        {
                            if (!requestServerTypePair.ContainsKey((int)serverItem.ServerType))
                            {
                                List<ServerInfo> serverInfoList = new List<ServerInfo>();
                                serverInfoList.Add(serverItem);
                                requestServerTypePair.Add((int)serverItem.ServerType, serverInfoList);
                            }
                            else
                            {
                                requestServerTypePair[(int)serverItem.ServerType].Add(serverItem);
                            }
                        }
                    }

                    // 把返回的连接重新生成Linker，替换原有连接
                    foreach (KeyValuePair<int, List<ServerInfo>> kvpTypeServer in requestServerTypePair)
                    {
                        // 仅考虑替换已有连接
                        if (netlinkerList.ContainsKey(kvpTypeServer.Key) && netlinkerList[kvpTypeServer.Key].IsNeedReCreate)
                        {
                            // 移除原有事件
                            netlinkerList[kvpTypeServer.Key].NetLinker.NetEvents -= netLinkers_NetMaintainMsg;
                            netlinkerList[kvpTypeServer.Key].NetLinker.Quote -= netLinkers_QuoteMsg;
                            netlinkerList[kvpTypeServer.Key].NetLinker.HistoryQuoteReceive -= netLinkers_HisQuoteMsg;
                            netlinkerList[kvpTypeServer.Key].NetLinker.QuoteControl -= netLinkers_QuoteCtrlMsg;
                            netlinkerList[kvpTypeServer.Key].NetLinker.QuoteControl2 -= NetLinker_QuoteControl2;
                            netlinkerList[kvpTypeServer.Key].NetLinker.Response -= QuoteLink_Response;
                            // The old linker is closed outside the lock, after all six handlers
                            // are detached, so its later events no longer reach this manager.
                            netlinkerList[kvpTypeServer.Key].Close();

                            // The Remove and Add happen under the dictionary's SyncRoot, so code
                            // that locks the same root never sees the key missing between the two
                            // steps.
                            lock (((System.Collections.ICollection)netlinkerList).SyncRoot)
                            {
                                // 移除原有连接
                                netlinkerList.Remove(kvpTypeServer.Key);

                                // 重新生成连接
                                QuoteLinker linker = new QuoteLinker();
                                // The replacement starts unflagged, so a later reconnect reply
                                // skips it until IsNeedReCreate is set again.
                                linker.IsNeedReCreate = false;
                                foreach (ServerInfo si in kvpTypeServer.Value)
                                {
                                    // All servers of one type go into a single linker's
                                    // ServerList, in reply order.
                                    linker.NetLinker.ServerList.Add(si);
                                }
                                linker.SetCheckCode(m_HQCheckCode);
                                linker.NetLinker.TakeLinkCount = 0;
                                // 绑定事件
                                linker.NetLinker.NetEvents += netLinkers_NetMaintainMsg;
                                linker.NetLinker.Quote += netLinkers_QuoteMsg;
                                linker.NetLinker.HistoryQuoteReceive += netLinkers_HisQuoteMsg;
                                linker.NetLinker.QuoteControl += netLinkers_QuoteCtrlMsg;
                                linker.NetLinker.QuoteControl2 += NetLinker_QuoteControl2;
                                // These are the same six handlers detached from the old linker, so
                                // subscribers keep receiving quote, history, control and response
                                // events from the replacement.
                                linker.NetLinker.Response += QuoteLink_Response;

                                // 启动连接
                                linker.Connect();

                                // 添加到连接列表中
                                netlinkerList.Add(kvpTypeServer.Key, linker); 
                            }
                        }
                    }

                    // This reset runs for every parsed reconnect reply, whatever the state and
                    // whether or not any linker was rebuilt.
                    IsReSendedLogin = false;

                    // 清空行情连接重连缓存
                    lock(OutTimeQuoteLinker)
                    {
                        // The outdated-linker cache is cleared under its own lock, as the last
                        // step of every parsed reconnect reply.
                        OutTimeQuoteLinker.Clear();
                    }
                }
            }
        }
#endregion 解析报文
    }
}
