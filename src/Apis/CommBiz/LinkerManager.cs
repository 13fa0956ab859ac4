/*
 * Keeps the process-wide network links and re-raises their traffic as its own static events: one
 * application link, an optional temporary application link, and one quote link per server type
 * number. InitAppLinker builds the application link from a server list. InitQuoteLinker and
 * CreateQuoteLinker go through SetQuoteServerList, which closes and drops the old quote links,
 * groups servers by type into QuoteLinker objects, and then calls Connection to attach handlers
 * and connect. The temporary link answers only logon and password-change replies; it decodes each
 * datagram into a DataSet and reads RetCode from the first row. All state lives in static fields,
 * and BreakRetry, CloseAllLinker and ReSetAppLinkerServerlist expect AppLink to have been created
 * first.
 */
#region using
using System;
using System.Collections.Generic;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using System.Collections.ObjectModel;
using static Zalrilia.Diagnostics.AddinConsole;
using System.Threading;
using Zalrilia.Messages;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Apis.CommBiz.DataModel;
using System.Data;
#endregion


namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 处理网络连接的类
    /// </summary>
    public static partial class LinkerManager
    {

        public static event EventHandler<EventArgs> DelCacheGoodsByExchange;
        public static event EventHandler<GoodsGroupConfigEventArgs> GoodsGroupConfigUp;//最新推送商品分类配置
        public static event EventHandler<GoodsGroupConfigEventArgs> GoodsGroupHistoryConfigAccept;//商品分类历史配置版本

        #region public static event EventHandler<ResponseEventArgs> Response

        /// <summary>
        /// 网络响应事件
        /// </summary>
        public static event EventHandler<ResponseEventArgs> Response;
        #endregion

        #region public static event EventHandler<ClientNetEventArgs> NetEvents

        /// <summary>
        /// 网络状态改变事件，通知外部当前网络的状态
        /// </summary>
        public static event EventHandler<ClientNetEventArgs> NetEvents;
        #endregion

        #region public static event EventHandler<ResponseTikQuoteEventArgs> TikQuote

        /// <summary>
        /// 行情及时送达事件
        /// </summary>
        public static event EventHandler<ResponseTikQuoteEventArgs> TikQuote;
        #endregion

        #region public static event EventHandler<ResponseEventArgs> HisResponse

        /// <summary>
        /// 历史行情响应事件
        /// </summary>
        public static event EventHandler<ResponseEventArgs> HisResponse;
        #endregion
        #region public static event EventHandler<QuoteControlMessageEventArgs> QuoteControl

        public static event EventHandler<QuoteControlMessageEventArgs> QuoteControl;
        public static event EventHandler<QuoteControlMessageEventArgs> QuoteControl2;
        #endregion
        #region public static LinkerManager.MainGoodsHandleDelegate GetMainGoodsHandle
        /// <summary>
        /// Public delegate field that callers assign; it is stored here for code that needs a
        /// QuoteGoods on demand.
        /// </summary>
        public static MainGoodsHandleDelegate GetMainGoodsHandle;
        #endregion
        #region public static void CreateTempAppLink(ServerInfo ser)

        /// <summary>
        /// 创建临时链接 用于临时连接服务器
        /// </summary>
        /// <param name="ser"></param>
        public static void CreateTempAppLink(ServerInfo ser)
        {
            
         
            // A non-null server replaces TempAppLink with a fresh AppLinker whose list holds only
            // that server; with null, the existing TempAppLink is rewired and connected again.
            if (ser != null)
            {
                TempAppLink = new AppLinker();
                TempAppLink.Netlinker.ServerList.Add(ser);
            }
           
            // Removing before adding leaves exactly one subscription of each handler when the same
            // TempAppLink object passes through here twice, so replies are not dispatched twice.
            TempAppLink.Netlinker.NetEvents -= new EventHandler<NetEventsEventArgs>(AppLinkers_NetMaintainMsg);
            TempAppLink.Netlinker.Response -= new EventHandler<Communication.ResponseEventArgs>(TempAppLink_Response); 

            TempAppLink.Netlinker.NetEvents += new EventHandler<NetEventsEventArgs>(AppLinkers_NetMaintainMsg);
            TempAppLink.Netlinker.Response += new EventHandler<Communication.ResponseEventArgs>(TempAppLink_Response); 


            // Connecting only after subscribing means events raised while connecting already reach
            // the handlers above.
            TempAppLink.Connect();
        }
        #endregion

        #region public static void CloseTempLinke()

        /// <summary>
        /// 关闭临时连接
        /// </summary>
        public static void CloseTempLinke()
        {
            // Requires that CreateTempAppLink ran first; after this the field is null, so the next
            // CreateTempAppLink needs a non-null server to build a new link.
            TempAppLink.Close();
            TempAppLink = null;
        }

        #endregion


 
        #region private static void TempAppLink_Response(object sender, ResponseEventArgs e)

        static void TempAppLink_Response(object sender, Communication.ResponseEventArgs e)
        {
          
            // The raw function code is cast to AppFunction; only LogOn and ModifyPassword are
            // acted on, and every other code arriving on the temporary link is dropped.
            switch ((AppFunction)e.FunctionCode)
            {
                case AppFunction.LogOn:
                    TempAppLinkResponLogOn(e);
                    break;
                case AppFunction.ModifyPassword:
                    TempAppLinkeResponseMoifyPassword(e);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region private static void TempAppLinkeResponseMoifyPassword(ResponseEventArgs e)

        static void TempAppLinkeResponseMoifyPassword(Communication.ResponseEventArgs e)
        {
              // The datagram is turned into XML, then an XmlDataSet, then a DataSet; only column
              // RetCode of row 0 in table 0 is read afterwards.
              string xml = MessageDataResolver.FromDatagram(e.Datagram);
              XmlDataSet ds = MessageDataResolver.ToXmlDataSet(xml);
              DataSet data = XmlDataSet.ToDataSet(ds);
              ResponseEventArgs args;
              // A missing or empty result is reported as Failure instead of being ignored, so
              // every branch below raises Response once for each password-change reply.
              if (data == null ||
                  data.Tables.Count <= 0 ||
                  data.Tables[0].Rows.Count <= 0)
              {
                  // The server type is the password service number 12 cast to ServerType, which
                  // tells Response listeners the answer came from that service even though it
                  // arrived on the temporary link.
                  args = new ResponseEventArgs((ServerType)ModifyPasswordServerId, e.FunctionCode, ModifyPasswordState.Failure);
                  Response(null, args);
                  return;
              }
              string retCode = data.Tables[0].Rows[0]["RetCode"].ToString();
            
              // RetCode is compared as text: "1" gives Success, "2" gives NotAllowed, and anything
              // else, such as "0", "01" or " 1", gives Failure.
              if (retCode == "1")
              {
                  args = new ResponseEventArgs((ServerType)ModifyPasswordServerId, e.FunctionCode, ModifyPasswordState.Success);
                  Response(null, args);
              }
              else if (retCode == "2") 
              {
                  args = new ResponseEventArgs((ServerType)ModifyPasswordServerId, e.FunctionCode, ModifyPasswordState.NotAllowed);
                    Response(null, args);
              }
              else
              {
                  args = new ResponseEventArgs((ServerType)ModifyPasswordServerId, e.FunctionCode, ModifyPasswordState.Failure);
                  Response(null, args);
              }
           
        }
        #endregion


        #region private static void TempAppLinkResponLogOn(ResponseEventArgs e)
        static void TempAppLinkResponLogOn(Communication.ResponseEventArgs e)
        {

               string xml=MessageDataResolver.FromDatagram(e.Datagram);

               XmlDataSet ds=MessageDataResolver.ToXmlDataSet(xml);
               DataSet data=XmlDataSet.ToDataSet(ds);
               if (data == null ||
                   data.Tables.Count <= 0 ||
                   data.Tables[0].Rows.Count <= 0)
               {
                   return;
               }
                 
               // Unlike the password handler, RetCode is parsed as an integer here: "01" parses to
               // 1 and counts as success, while "abc" leaves state at 0. An empty result returns
               // early, so TempResponse fires only for a RetCode that parses to 1.
               object obj=data.Tables[0].Rows[0]["RetCode"];
               int state = 0;
               if (obj != null)
               {
                   int.TryParse(obj.ToString(), out state);
               }
               
               //登录成功（RetCode为1）时通知外部
               if (state == 1)
               {
                   if (TempResponse != null)
                       TempResponse(null, new EventArgs());
               }


        }
        #endregion

          
        #region public static void SetLinkerStatus(int id, string Name, string ipInfo, string port, bool available)

        /// <summary>
        /// 设置linkerStatus状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="Name"></param>
        /// <param name="ipInfo"></param>
        /// <param name="port"></param>
        /// <param name="available"></param>
        public static void SetLinkerStatus(int id, string Name, string ipInfo, string port,bool available)
        {
            // Known ids overwrite the caller's Name with a fixed display label, so id 12 always
            // gets the password-service label whatever was passed; unknown ids keep the caller's
            // Name.
            switch (id)
            {
                case 19:
                    Name = "我的资讯服务"; break;
                case 0:
                    Name = "应用服务"; break;
                case 1:
                    Name = "港股行情"; break;
                case 2:
                    Name = "国内股票黄金外汇"; break;
                case 3:
                    Name = "国内股票"; break;
                case 8:
                    Name = "港股延迟行情服务"; break;
                case 9:
                    Name = "资讯服务"; break;
                case 10:
                    Name = "升级服务"; break;
                case 11:
                    Name = "综合新闻服务"; break;
                case 12:
                    Name = "密码修改服务"; break;
                case 14:
                    Name = "Bug报告服务"; break;
                case 999:
                    Name = "交易行情服务"; break;
                default:
                    break;
            }
            // Without both an IP and a port nothing is stored or updated, so the name lookup above
            // then has no effect.
            if (string.IsNullOrEmpty(ipInfo)) return;
            if (string.IsNullOrEmpty(port)) return;

            // The public static dictionary itself is the lock object, which serializes writers
            // that use this method.
            lock (linkerStatus)
            {
                if (linkerStatus.ContainsKey(id))
                {
                    // A key mapped to null gets a new object, while an existing entry is updated
                    // in place, so anyone holding that LinkerStatus reference sees the new values.
                    if (linkerStatus[id] == null)
                    {
                        LinkerStatus ls = new LinkerStatus(Name, ipInfo, port, available);
                        linkerStatus[id] = ls;
                    }
                    else
                    {
                        linkerStatus[id].Ip = ipInfo;
                        linkerStatus[id].Name = Name;
                        linkerStatus[id].Port = port;
                        linkerStatus[id].IsEnabled = available;
                    }
                }
                else
                {
                    LinkerStatus ls = new LinkerStatus(Name, ipInfo, port, available);
                    linkerStatus.Add(id, ls);
                }
            }

        }

        #endregion



        #region public static string TestServerSpeed(string ip, short port)
        /// <summary>
        /// 测试服务器连接速度
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        /// <returns>A 到 B 平均消耗的毫秒数</returns>
        public static string TestServerSpeed(string ip, short port,ProxyServerInfo proxy)
        {
            int speed=-1;
            // The code treats a result of -1 from TestSpeed as a failed test.
            speed = TcpLink.TestSpeed(ip,port ,proxy);

            // A failed test is reported as the text "> 6000"; otherwise the millisecond count is
            // returned as digits, for example 35 becomes "35".
            if (speed.Equals(-1))

                return "> 6000";
            else
                return speed.ToString();
        }

        #endregion

        #region public static string TestProxySpeed(ProxyServerInfo proxy)

        /// <summary>
        /// 测试代理服务器速度
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static string TestProxySpeed(ProxyServerInfo proxy)
        {
            string info = "代理服务器测试结果如下：" + Environment.NewLine;
            int speed = 0;
            // Each configured server is tested in turn through the given proxy. As a side effect,
            // the result is also written into that ServerInfo's Speed, for example "35ms", or ">
            // 6000 ms" on failure. An empty server list returns only the header line.
            foreach (ServerInfo ser in ApplicationParamater.ServerList)
            {
                speed = TcpLink.TestSpeed(ser.Address, ser.Port, proxy);
                if (speed != -1)
                {
                    ser.Speed = speed + "ms";
                    info += ser.Name + "延时:" + speed + "ms" + Environment.NewLine;
                }
                else
                {
                    ser.Speed = "> 6000 ms";
                    info += ser.Name + "超时:> 6000 ms" + Environment.NewLine;
                }
            }
            return info;
        }

        #endregion



        #region public static void ReSetAppLinkerServerlist(Collection<ServerInfo> appserverlist)

        /// <summary>
        /// 重新加载应用服务器列表
        /// </summary>
        /// <param name="appserverlist"></param>
        public static void ReSetAppLinkerServerlist(Collection<ServerInfo> appserverlist)
        {


            // The passed list is not consulted here; the existing application link's EpmTrader is
            // simply reconnected, so AppLink must already exist.
            AppLink.Netlinker.EpmTrader.ReConnect();


        }

        #endregion

        #region public static void InitAppLinker(Collection<ServerInfo> appserverlist)


        /// <summary>
        /// 初始化AppLinker
        /// </summary>
        /// <param name="appserverlist">服务器列表</param>
        public static void InitAppLinker(Collection<ServerInfo> appserverlist)
        {
            // Validation happens before the old link is closed, so a null argument leaves the
            // current AppLink untouched.
            if (appserverlist == null)
                throw new ArgumentNullException("appserverlist");

            // The old link is closed and replaced by a new object, so the += subscriptions below
            // can never stack on the same instance.
            if(AppLink!=null)
            {
                AppLink.Close();
                AppLink = null ;
            }
            AppLink = new AppLinker();
            foreach (ServerInfo ser in appserverlist)
            {
                // Only Application-type servers join AppLink, so the same mixed collection can
                // also be handed to InitQuoteLinker, which picks out the quote types.
                if (ser.ServerType == ServerType.Application)
                {
                    AppLink.Netlinker.ServerList.Add(ser); 
                }

             }

            AppLink.Netlinker.NetEvents += new EventHandler<NetEventsEventArgs>(AppLinkers_NetMaintainMsg);
            AppLink.Netlinker.Response += new EventHandler<Communication.ResponseEventArgs>(AppLinkers_Response);

            AppLink.Connect();
        }
        #endregion

        #region public static void InitQuoteLinker(Collection<ServerInfo> quoteServerList)


        /// <summary>
        /// 初始化QuoteLinker
        /// </summary>
        /// <param name="quoteServerList"></param>
        public static void InitQuoteLinker(Collection<ServerInfo> quoteServerList)
        {
            
            if (quoteServerList == null) throw new ArgumentNullException("quoteServerList");
            // The list passed here is used directly; CreateQuoteLinker rebuilds from m_servers
            // instead.
            SetQuoteServerList(quoteServerList);
        }


        public static void CreateQuoteLinker()
        {
            SetQuoteServerList(m_servers);

        }

        #endregion

        #region public static bool BreakRetry

        /// <summary>
        /// 停止重新连接
        /// </summary>
        public static bool BreakRetry
        {
            // The getter reflects only AppLink's Retry flag. The setter writes the value to
            // AppLink and to every quote linker currently in netlinkerList, but quote linkers
            // created later keep their own default.
            get
            {
                return AppLink.Netlinker.Retry;
            }
            set
            {
                AppLink.Netlinker.Retry = value;
                foreach (KeyValuePair<int, QuoteLinker> quote in netlinkerList)
                {
                    quote.Value.NetLinker.Retry = value;
                }
            }
        }

        #endregion

        #region public static void CloseAllLinker()

        /// <summary>
        /// 关闭所有Linker
        /// </summary>
        public static void CloseAllLinker()
        {
            // Retry is switched off on all links before any of them is closed. netlinkerList is
            // not cleared here, so its entries stay until the next SetQuoteServerList closes and
            // removes them.
            BreakRetry = false;
            AppLink.Close();
            foreach (KeyValuePair<int, QuoteLinker> quote in netlinkerList)
            {

               
                quote.Value.Close();
            }

        }

        #endregion

        #region private static void SetQuoteServerList(Collection<ServerInfo> serverList)


        /// <summary>
        /// 设置netLinker
        /// </summary>
        /// <param name="serverList">服务器列表</param>
        private static void SetQuoteServerList(Collection<ServerInfo> serverList)
        {
            QuoteLinker quoteLinker;

            // Existing quote linkers are closed and removed first, so the dictionary ends up
            // holding only linkers for this list.
            ClearQuoteList();

            foreach (ServerInfo ser in serverList)
            {
                quoteLinker = null;
                // Only server types 1 through 8 and 999 are taken; types 0 and 9 and above, other
                // than 999, are skipped. Servers of the same type share one QuoteLinker: two
                // type-2 servers yield one linker whose ServerList holds both.
                if (((int)ser.ServerType > 0 && (int)ser.ServerType < 9) || (int)ser.ServerType==999)
                {
                    if (!netlinkerList.ContainsKey((int)ser.ServerType))
                    {
                        quoteLinker = new QuoteLinker();
                        // The check code is applied only when a linker is created, so changing
                        // m_HQCheckCode later affects nothing until the quote list is rebuilt.
                        quoteLinker.SetCheckCode(m_HQCheckCode);
                        netlinkerList.Add((int)ser.ServerType, quoteLinker);
                    }
                    else
                        quoteLinker = netlinkerList[(int)ser.ServerType];

                    quoteLinker.NetLinker.ServerList.Add(ser);

                }

            }
            // Connecting after the loop means each linker starts with its complete ServerList.
            Connection();
        }

        #endregion
        #region private static List<ServerInfo> GetTestSpeed(Collection<ServerInfo> ser)

        /// <summary>
        /// 通过速度返回serverinfo
        /// </summary>
        /// <param name="ser"></param>
        /// <returns></returns>
        private static List<ServerInfo> GetTestSpeed(Collection<ServerInfo> ser)
        {
            // Results are appended in order of completion, so the fastest servers come first.
            // Example: if A answers in 50 ms, B in 20 ms and C not within the wait, the result is
            // B, A, C.
            List<ServerInfo> sts = new List<ServerInfo>();

            Thread thred;
            foreach (ServerInfo serverinfo in ser)
            {
                // Each server is tested on its own thread, so one slow server does not delay the
                // others.
                thred = new Thread(() =>
                {
                    int speed = TcpLink.TestSpeed(serverinfo.Address, serverinfo.Port,
                        ApplicationParamater.ServerList.Proxy);
                    FileLog.Write("address:" + (int)serverinfo.ServerType+" "+serverinfo.Address + ":" + serverinfo.Port.ToString() + "的连接速度为：" + speed.ToString());
                    lock (sts)
                    {
                        if (!sts.Contains(serverinfo))
                            sts.Add(serverinfo);
                    }
                });
                thred.Start();
            }
            // The caller is blocked for a fixed six seconds, however quickly the threads finish.
            Thread.Sleep(6000);
            lock (sts)
            {
                // Servers whose test had not finished by now are appended in their original order.
                // Threads finishing later find them already present and add nothing.
                foreach (ServerInfo serverinfo in ser)
                {
                    if (!sts.Contains(serverinfo))
                    {
                        sts.Add(serverinfo);
                    }
                }

                // A copy is returned, so the late threads still locking sts cannot change the
                // caller's list.
                return new List<ServerInfo>(sts);
            }
        }

        #endregion
        #region private static void Connection()

        /// <summary>
        /// 为各行情链接注册事件并发起连接
        /// </summary>
        private static void Connection()
        {
         
           
            if (AppLink != null)
            {
                // AppLink's observers are cleared each time the quote links are rewired.
                AppLink.ClearOberServers();
            }


            foreach (KeyValuePair<int, QuoteLinker> quote in netlinkerList)
            {
                // Each handler is removed before it is added, so a linker that passes through here
                // more than once still holds exactly one subscription of each.
                quote.Value.NetLinker.NetEvents -= new EventHandler<NetEventsEventArgs>(netLinkers_NetMaintainMsg);
                quote.Value.NetLinker.Quote -= new EventHandler<QuoteTickEventArgs>(netLinkers_QuoteMsg);
                quote.Value.NetLinker.HistoryQuoteReceive -= new EventHandler<HistoryQuoteEventArgs>(netLinkers_HisQuoteMsg);
                quote.Value.NetLinker.QuoteControl -= new EventHandler<QuoteControlEventArgs>(netLinkers_QuoteCtrlMsg);
                quote.Value.NetLinker.QuoteControl2 -= new EventHandler<QuoteControlPriecEventArgs>(NetLinker_QuoteControl2);
                quote.Value.NetLinker.Response -= new EventHandler<Communication.ResponseEventArgs>(QuoteLink_Response);

                quote.Value.NetLinker.NetEvents += new EventHandler<NetEventsEventArgs>(netLinkers_NetMaintainMsg);
                quote.Value.NetLinker.Quote += new EventHandler<QuoteTickEventArgs>(netLinkers_QuoteMsg);
                quote.Value.NetLinker.HistoryQuoteReceive += new EventHandler<HistoryQuoteEventArgs>(netLinkers_HisQuoteMsg);
                quote.Value.NetLinker.QuoteControl += new EventHandler<QuoteControlEventArgs>(netLinkers_QuoteCtrlMsg);
                quote.Value.NetLinker.QuoteControl2 += new EventHandler<QuoteControlPriecEventArgs>(NetLinker_QuoteControl2);
                quote.Value.NetLinker.Response += new EventHandler<Communication.ResponseEventArgs>(QuoteLink_Response);
            
                // Each linker connects right after its own handlers are attached, so its first
                // events are not lost.
                quote.Value.Connect();
            }


        }

        #endregion
        #region private static void ClearQuoteList

        private static void ClearQuoteList()
        {
            foreach (KeyValuePair<int, QuoteLinker> quote in netlinkerList)
            {
                // Each linker is closed before the dictionary is cleared, so none is dropped from
                // the list while still connected.
                quote.Value.Close();

            }
            netlinkerList.Clear();
        }

        #endregion


 

        #region private_static_fields

        /// <summary>
        /// 密码修改服务的服务器类型编号
        /// </summary>
        private const int ModifyPasswordServerId = 12;

        /// <summary>
        /// Server list that CreateQuoteLinker rebuilds the quote links from.
        /// </summary>
        private static Collection<ServerInfo> m_servers;
        /// <summary>
        /// Check code handed to each QuoteLinker when SetQuoteServerList creates it.
        /// </summary>
        private static string m_HQCheckCode;

        private static bool IsReSendedLogin = false;

        public static AppLinker AppLink;
        private static AppLinker TempAppLink;
        /// <summary>
        /// One QuoteLinker per server type number; rebuilt by SetQuoteServerList and iterated by
        /// Connection, BreakRetry and CloseAllLinker.
        /// </summary>
        private static Dictionary<int, QuoteLinker> netlinkerList = new Dictionary<int, QuoteLinker>();
        /// <summary>
        /// Status entries keyed by the same ids as SetLinkerStatus, which locks on this dictionary
        /// while writing.
        /// </summary>
        public static Dictionary<int, LinkerStatus> linkerStatus = new Dictionary<int, LinkerStatus>();
        private static Dictionary<int, string> OutTimeQuoteLinker = new Dictionary<int, string>();

        public delegate QuoteGoods MainGoodsHandleDelegate();
        #endregion


        #region 临时服务工作站
        /// <summary>
        /// 临时连接登录成功时触发
        /// </summary>
        public static event EventHandler TempResponse;


        #endregion


        #region public static event EventHandler<ConnditionArgs> ConnditionResponse


        /// <summary>
        /// 响应服务器权限设置
        /// </summary>
        public static event EventHandler<ConnditionArgs> ConnditionResponse;
        #endregion


    }

}
