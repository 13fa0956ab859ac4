/*
 * Keeps one TCP connection to a type of server and turns its traffic into events. Connect tries
 * ServerList in order and keeps the first server that answers. When a sweep fails, or a connection
 * is later lost, a single background thread retries once a second until a server connects, Close
 * is called or Retry is turned off. The receive thread of TcpLink calls LinkStateMsg, which either
 * passes a datagram to Dispatch or, on loss, clears the link and schedules a retry. m_sync
 * serializes the install and removal of the current link and of the retry thread across the
 * calling, retry and receive threads, and events are raised on whichever of those threads is
 * running.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Threading;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;
using Zalrilia.Messages;
using Zalrilia.Quote;
using Zalrilia.Quote.Messages;

namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 到一类服务器的连接：按列表顺序连接，断线重连，收发报文并分发为事件
    /// </summary>
    public class NetLinker
    {
        /// <summary>
        /// A retry round also spends up to 6000 ms of connect timeout on each unreachable server,
        /// so a list of three dead servers makes a round take about 19 seconds.
        /// </summary>
        private const int RetryInterval = 1000;
        private readonly object m_sync = new object();
        private TcpLink m_link;
        private ServerInfo m_server;
        private Thread m_retryThread;
        /// <summary>
        /// Read by the retry and receive threads without the lock. Close sets it to stop connect
        /// sweeps and to silence later Disabled events and retries.
        /// </summary>
        private volatile bool m_closed;
        /// <summary>
        /// The credentials are kept so that MakeLogOn can rebuild the logon datagram after a
        /// password change.
        /// </summary>
        private string m_password;
        private string m_newPassword;
        private string m_userName;
        private string m_version;

        public event EventHandler<NetEventsEventArgs> NetEvents;
        public event EventHandler<ResponseEventArgs> Response;
        public event EventHandler<QuoteTickEventArgs> Quote;
        public event EventHandler<HistoryQuoteEventArgs> HistoryQuoteReceive;
        public event EventHandler<QuoteControlEventArgs> QuoteControl;
        public event EventHandler<QuoteControlPriecEventArgs> QuoteControl2;

        private static bool m_applicotionLogOn;
        /// <summary>
        /// 应用服务是否已登录(之后的登录应答为重新登录)
        /// </summary>
        public static bool ApplicotionLogOn
        {
            get
            {
                return m_applicotionLogOn;
            }
            set
            {
                m_applicotionLogOn = value;
            }
        }

        private Collection<ServerInfo> m_serverList = new Collection<ServerInfo>();
        public Collection<ServerInfo> ServerList
        {
            get
            {
                return m_serverList;
            }
        }

        /// <summary>
        /// 服务器类型编号，0为应用服务
        /// </summary>
        public int Id
        {
            get
            {
                // Example: a list whose first entry has ServerType 3 gives 3, and an empty list
                // gives 0.
                return m_serverList.Count > 0 ? (int)m_serverList[0].ServerType : 0;
            }
        }

        private IPEndPoint m_connectedEndPoint;
        public IPEndPoint ConnectedEndPoint
        {
            get
            {
                return m_connectedEndPoint;
            }
        }

        /// <summary>
        /// Set only after a connection is installed and cleared on loss or Close; RetryLoop polls
        /// it between rounds.
        /// </summary>
        private volatile bool m_enabled;
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
        }

        /// <summary>
        /// Checked by StartRetry and at each retry round. Turning it off ends retrying after the
        /// current sleep but does not drop an existing link.
        /// </summary>
        private bool m_retry = true;
        /// <summary>
        /// 断线后是否重连
        /// </summary>
        public bool Retry
        {
            get
            {
                return m_retry;
            }
            set
            {
                m_retry = value;
            }
        }

        private int m_maxLinkCount = 3;
        public int MaxLinkCount
        {
            get
            {
                return m_maxLinkCount;
            }
        }

        /// <summary>
        /// Goes up once per server tried and back to 0 on success. Example: two failed sweeps over
        /// a three-server list leave it at 6.
        /// </summary>
        private int m_takeLinkCount;
        /// <summary>
        /// 上次连上以来的连接次数
        /// </summary>
        public int TakeLinkCount
        {
            get
            {
                return m_takeLinkCount;
            }
            set
            {
                m_takeLinkCount = value;
            }
        }

        private bool m_isNeedReCreate;
        public bool IsNeedReCreate
        {
            get
            {
                return m_isNeedReCreate;
            }
            set
            {
                m_isNeedReCreate = value;
            }
        }

        private EpmTrader m_epmTrader;
        public EpmTrader EpmTrader
        {
            get
            {
                return m_epmTrader;
            }
        }

        public NetLinker()
        {
            m_epmTrader = new EpmTrader(this);
        }

        #region 连接

        /// <summary>
        /// 连接列表中第一个应答的服务器，连不上时在后台重试
        /// </summary>
        public void Connect()
        {
            // Clearing m_closed lets a closed linker connect again. The first sweep runs on the
            // calling thread and can block up to 6000 ms for each unreachable server.
            m_closed = false;
            if (!ConnectOnce())
            {
                StartRetry();
            }
        }

        public void Close()
        {
            // m_closed is set before Drop so that the loss reported by the reader thread raises no
            // Disabled event and starts no retry. m_link itself is cleared later, by LinkStateMsg.
            m_closed = true;
            m_enabled = false;
            Drop();
        }

        public void ReInitLinker()
        {
            Close();
            Connect();
        }

        /// <summary>
        /// 断开当前连接，断线处理随后重连
        /// </summary>
        internal void Drop()
        {
            // The field is copied to a local because LinkStateMsg may clear it at the same moment
            // on the reader thread.
            TcpLink link = m_link;
            if (link != null)
            {
                link.Dispose();
            }
            else if (!m_closed)
            {
                StartRetry();
            }
        }

        private bool ConnectOnce()
        {
            // Holds the last server tried, so that the single Disabled event after a failed sweep
            // names it.
            ServerInfo last = null;
            foreach (ServerInfo server in m_serverList)
            {
                // Checked before each server, so a Close during a long sweep stops it before the
                // next attempt.
                if (m_closed)
                {
                    return false;
                }
                last = server;
                m_takeLinkCount++;
                RaiseNetEvent(server, ClientNetState.Attempt);
                TcpLink link = new TcpLink();
                link.HostList.Add(server);
                // Each closure captures its own link, so LinkStateMsg can ignore losses from links
                // that are no longer current. The int code is unused because Dispatch reads Tag2
                // from the datagram itself.
                link.LinkStateMsg = delegate(int code, Datagram datagram) { LinkStateMsg(link, datagram); };
                if (!link.CreateConnectDisRepair())
                {
                    continue;
                }
                // Close may have run while the connect was in progress; in that case the new link
                // is disposed instead of installed.
                lock (m_sync)
                {
                    if (m_closed)
                    {
                        link.Dispose();
                        return false;
                    }
                    m_link = link;
                    m_server = server;
                    // IPAddress.Parse works because TcpLink stores the numeric remote address
                    // after connecting, not the host name from the list.
                    m_connectedEndPoint = new IPEndPoint(IPAddress.Parse(link.RemoteIP), link.RemotePort);
                    m_takeLinkCount = 0;
                    m_enabled = true;
                }
                // The remembered logon is sent before the Enabled event, so handlers react to a
                // link that has already sent its logon.
                m_epmTrader.Connected(link);
                RaiseNetEvent(server, ClientNetState.Enabled);
                return true;
            }
            // Disabled is raised once per failed sweep, not once per server, and not at all for an
            // empty list or a closed linker.
            if (last != null && !m_closed)
            {
                RaiseNetEvent(last, ClientNetState.Disabled);
            }
            return false;
        }

        private void StartRetry()
        {
            lock (m_sync)
            {
                // At most one retry thread runs at a time, and none is started once closed or with
                // Retry off.
                if (m_retryThread != null || m_closed || !m_retry)
                {
                    return;
                }
                m_retryThread = new Thread(RetryLoop);
                // A background thread does not keep the process alive.
                m_retryThread.IsBackground = true;
                m_retryThread.Start();
            }
        }

        private void RetryLoop()
        {
            try
            {
                while (!m_closed && m_retry && !m_enabled)
                {
                    Thread.Sleep(RetryInterval);
                    // The conditions are checked again after the sleep, because Close, Retry being
                    // turned off or a connect elsewhere may happen during it.
                    if (m_closed || !m_retry || m_enabled || ConnectOnce())
                    {
                        break;
                    }
                }
            }
            finally
            {
                lock (m_sync)
                {
                    m_retryThread = null;
                }
                //连上后运行事件处理时又断开：那时的重连因本线程还在而跳过，这里补上
                if (!m_enabled)
                {
                    StartRetry();
                }
            }
        }

        private void LinkStateMsg(TcpLink link, Datagram datagram)
        {
            // Datagrams are dispatched even from a link that is not yet, or no longer, the current
            // one.
            if (datagram != null)
            {
                Dispatch(datagram);
                return;
            }
            ServerInfo server;
            lock (m_sync)
            {
                // A stale link is ignored, so one loss produces at most one Disabled event and one
                // retry.
                if (link != m_link)
                {
                    return;
                }
                m_link = null;
                m_enabled = false;
                server = m_server;
            }
            // The link is disposed outside the lock.
            link.Dispose();
            if (m_closed)
            {
                return;
            }
            RaiseNetEvent(server, ClientNetState.Disabled);
            StartRetry();
        }

        private void RaiseNetEvent(ServerInfo server, ClientNetState state)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // leave a null delegate to invoke.
            EventHandler<NetEventsEventArgs> handler = NetEvents;
            if (handler != null)
            {
                handler(this, new NetEventsEventArgs(server, (int)state));
            }
        }

        #endregion

        #region 应用请求

        public void Login(string userName, string password, string version)
        {
            // The logon datagram is built once and stored in the EpmTrader for resending on
            // reconnect, then sent now. Without a current link the immediate send is dropped.
            m_userName = userName;
            m_password = password;
            m_version = version;
            m_epmTrader.LogOn = MakeLogOn();
            Send(m_epmTrader.LogOn);
        }

        public void ModifyPassword(string userName, string oldPassword, string newPassword)
        {
            // The new password waits here until SetNewPassWord, so the remembered one stays
            // unchanged if the change is refused.
            m_newPassword = newPassword;
            ConverPack pack = new ConverPack();
            XmlDataSet set = pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestModifyPassword),
                ((int)AppFunction.ModifyPassword).ToString(), userName, oldPassword, newPassword);
            Send(MakeDatagram(PrimaryFunction.RequestAppData, (int)AppFunction.ModifyPassword, set));
        }

        /// <summary>
        /// 修改成功后，新密码成为记住的密码
        /// </summary>
        public void SetNewPassWord()
        {
            // Without an earlier ModifyPassword, the remembered password becomes null and
            // IsPassWord then returns false for any input.
            m_password = m_newPassword;
            if (m_epmTrader.LogOn != null)
            {
                // The logon is rebuilt only if one was stored, so the next reconnect sends the new
                // password. The address fields are taken from the connection current at this call.
                m_epmTrader.LogOn = MakeLogOn();
            }
        }

        public bool IsPassWord(string password)
        {
            // A null remembered password matches nothing, not even a null argument.
            return m_password != null && m_password == password;
        }

        public void RequestApp(Datagram datagram)
        {
            Send(datagram);
        }

        /// <summary>
        /// 发送行情请求
        /// </summary>
        public void RequestQuoteData(short code, XmlDataTable rows)
        {
            // The dataset starts with an empty row followed by the caller's table, and the request
            // code travels as Tag2 under QUERY.
            XmlDataSet set = new XmlDataSet(new XmlDataRow());
            set.Add(rows);
            Send(MakeDatagram(PrimaryFunction.QUERY, code, set));
        }

        private Datagram MakeLogOn()
        {
            // Before any connection, the address and port are sent as empty strings.
            IPEndPoint remote = m_connectedEndPoint;
            ConverPack pack = new ConverPack();
            XmlDataSet set = pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestLoginItems),
                ((int)AppFunction.LogOn).ToString(), m_userName, m_password, m_version,
                remote == null ? string.Empty : remote.Address.ToString(),
                remote == null ? string.Empty : remote.Port.ToString());
            return MakeDatagram(PrimaryFunction.RequestAppData, (int)AppFunction.LogOn, set);
        }

        /// <summary>
        /// Tag carries the primary function and Tag2 the code; Dispatch routes incoming datagrams
        /// by Tag2.
        /// </summary>
        internal static Datagram MakeDatagram(PrimaryFunction function, int code, XmlDataSet set)
        {
            DatagramPack pack = new DatagramPack();
            pack.SetFunctionTag((int)function);
            pack.SetFunctionTag2(code);
            pack.SetDataSet(set);
            return pack.MakeDatagramByDataSet();
        }

        private void Send(Datagram datagram)
        {
            // Without a current link the datagram is dropped, and the result of TcpLink.Send is
            // not checked.
            TcpLink link = m_link;
            if (link != null)
            {
                link.Send(datagram);
            }
        }

        #endregion

        #region 报文分发

        private void Dispatch(Datagram datagram)
        {
            // Examples: Tag2 21 raises NetEvents with UserLogOn, 12 raises Quote, 8 raises
            // HistoryQuoteReceive, and 30 raises Response.
            int code = datagram.Tag2;
            switch (code)
            {
                case (int)ControlFunction.StatisticalCommunication:
                    return;
                case (int)ControlFunction.UserLogOn:
                    RaiseNetEvent(m_server, ClientNetState.UserLogOn);
                    return;
                case (int)ControlFunction.QuoteControl:
                    RaiseQuoteControl(datagram);
                    return;
                case (int)ControlFunction.QuoteControl2:
                    RaiseQuoteControl2(datagram);
                    return;
                case (int)ReqHisQuote.ReqHisQuoteNotify:
                    RaiseQuote(datagram);
                    return;
            }
            // Codes 6 through 13, except 12, which the switch already handled, pass their raw data
            // to HistoryQuoteReceive.
            if (code >= (int)ReqHisQuote.ReqHisOpenClose && code <= (int)ReqHisQuote.ReqQuoteExchangeDate)
            {
                EventHandler<HistoryQuoteEventArgs> history = HistoryQuoteReceive;
                if (history != null)
                {
                    history(this, new HistoryQuoteEventArgs(datagram.GetData()));
                }
                return;
            }
            // Every remaining Tag2, including unknown codes, reaches Response together with the
            // whole datagram.
            EventHandler<ResponseEventArgs> response = Response;
            if (response != null)
            {
                response(this, new ResponseEventArgs(code, datagram));
            }
        }

        private static XmlDataTable Rows(Datagram datagram)
        {
            XmlDataSet set = MessageDataResolver.ToXmlDataSet(MessageDataResolver.FromDatagram(datagram));
            // Only the first table is used; a dataset that cannot be decoded or is empty yields an
            // empty table, so the callers loop zero times.
            return set != null && set.Count > 0 ? set[0] : new XmlDataTable(string.Empty);
        }

        private static string Text(XmlDataRow row, string key)
        {
            XmlFieldValue field = row[key];
            // A missing field reads as an empty string. Invariant conversion keeps the text
            // independent of the machine culture.
            return field == null ? string.Empty : Convert.ToString(field.Value, CultureInfo.InvariantCulture);
        }

        private static int Number(XmlDataRow row, string key)
        {
            int value;
            // TryParse leaves 0 on failure, so missing or non-numeric fields read as 0.
            int.TryParse(Text(row, key), out value);
            return value;
        }

        private void RaiseQuote(Datagram datagram)
        {
            EventHandler<QuoteTickEventArgs> handler = Quote;
            // With no subscribers, the datagram is not decoded at all.
            if (handler == null)
            {
                return;
            }
            foreach (XmlDataRow row in Rows(datagram))
            {
                QuoteTik tik = new QuoteTik();
                tik.ExchangeCode = Number(row, "ExchangeCode");
                tik.GoodsCode = Text(row, "GoodsCode");
                DateTime atTime;
                // A missing or unparseable AtTime becomes DateTime.MinValue.
                tik.AtTime = DateTime.TryParse(Text(row, "AtTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out atTime) ? atTime : DateTime.MinValue;
                foreach (XmlFieldValue field in row)
                {
                    QuoteTikPart part;
                    // IsDefined with a string needs an exact, case-sensitive member name, so
                    // numeric keys such as "3" and differently cased names are skipped.
                    if (Enum.IsDefined(typeof(QuoteTikPart), field.Key) && Enum.TryParse(field.Key, out part))
                    {
                        tik.Fields[part] = field.Value;
                    }
                }
                // One event is raised per row, so a datagram carrying five rows raises Quote five
                // times.
                handler(this, new QuoteTickEventArgs(tik));
            }
        }

        private void RaiseQuoteControl(Datagram datagram)
        {
            // Unlike RaiseQuote, the list is built even when no handler is attached, and all rows
            // go out in a single event.
            GoodInfoList<GoodInfo> content = new GoodInfoList<GoodInfo>();
            foreach (XmlDataRow row in Rows(datagram))
            {
                GoodInfo info = new GoodInfo();
                info.ExchangeCode = Number(row, "ExchangeCode");
                info.GoodsGroupCode = Number(row, "GoodsGroupCode");
                info.HqTradeStatus = Number(row, "HqTradeStatus");
                info.HqCode = Text(row, "HqCode");
                info.HqTradeDate = Text(row, "HqTradeDate");
                content.Add(info);
            }
            EventHandler<QuoteControlEventArgs> handler = QuoteControl;
            if (handler != null)
            {
                handler(this, new QuoteControlEventArgs(content));
            }
        }

        private void RaiseQuoteControl2(Datagram datagram)
        {
            GoodInfoList<GoodInfoReckon> content = new GoodInfoList<GoodInfoReckon>();
            foreach (XmlDataRow row in Rows(datagram))
            {
                GoodInfoReckon info = new GoodInfoReckon();
                info.ExchangeCode = Number(row, "ExchangeCode");
                info.GoodsGroupCode = Number(row, "GoodsGroupCode");
                info.HqTradeStatus = Number(row, "HqTradeStatus");
                info.HqCode = Text(row, "HqCode");
                info.HqTradeDate = Text(row, "HqTradeDate");
                info.GoodsCode = Text(row, "GoodsCode");
                info.TradeTime = Text(row, "TradeTime");
                decimal reckon;
                // Example: "1,234.5" parses to 1234.5, and unparseable text leaves ReckonData at
                // 0.
                decimal.TryParse(Text(row, "ReckonData"), NumberStyles.Number, CultureInfo.InvariantCulture, out reckon);
                info.ReckonData = reckon;
                content.Add(info);
            }
            EventHandler<QuoteControlPriecEventArgs> handler = QuoteControl2;
            if (handler != null)
            {
                handler(this, new QuoteControlPriecEventArgs(content));
            }
        }

        #endregion
    }
}
