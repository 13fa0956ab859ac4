// Stand-in for the company's application and quote servers, which can't be had:
// the listeners, the connections, the data files and the standard-input commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Zalrilia.Communication;
using Zalrilia.Messages;
using Zalrilia.Quote;

namespace Zalrilia.StandIn
{
    /// <summary>
    /// Plays the application server and every quote server over TCP on 127.0.0.1, serving the files of a data folder.
    /// </summary>
    public partial class StandInServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        private readonly string m_folder;
        private readonly object m_sync = new object();
        private readonly List<Connection> m_connections = new List<Connection>();
        private readonly Dictionary<string, string> m_checkCodes = new Dictionary<string, string>(); // check code -> user
        private readonly List<Tick> m_ticks = new List<Tick>();
        private readonly Random m_random = new Random();
        private readonly XmlDocument m_users, m_servers, m_caches, m_news, m_mines, m_factors, m_goods, m_calendar;
        private TcpListener m_appListener;
        private TcpListener m_quoteListener;
        private int m_appPort;
        private int m_quotePort;
        private int m_connectionCount;

        public StandInServer(string dataFolder, int appPort, int quotePort)
        {
            m_folder = dataFolder;
            m_appPort = appPort;
            m_quotePort = quotePort;
            m_users = Load("users.xml");
            m_servers = Load("servers.xml");
            m_caches = Load("caches.xml");
            m_news = Load("news.xml");
            m_mines = Load("mines.xml");
            m_factors = Load("factors.xml");
            m_goods = Load("goods.xml");
            m_calendar = Load("calendar.xml");
            foreach (XmlElement e in Load("ticks.xml").DocumentElement.SelectNodes("Tick"))
            {
                Tick tick = new Tick(e.GetAttribute("Exchange"), e.GetAttribute("Code"), ParseTime(e.GetAttribute("Time"), false));
                foreach (XmlAttribute a in e.Attributes)
                {
                    if (a.Name != "Exchange" && a.Name != "Code" && a.Name != "Time")
                    {
                        tick.Parts.Add(new KeyValuePair<string, string>(a.Name, a.Value));
                    }
                }
                m_ticks.Add(tick);
            }
        }

        public int AppPort
        {
            get { return m_appPort; }
        }

        public int QuotePort
        {
            get { return m_quotePort; }
        }

        /// <summary>
        /// Listens on both ports (the same ones again after a Stop).
        /// </summary>
        public void Start()
        {
            TcpListener app = null, quote = null;
            lock (m_sync)
            {
                if (m_appListener == null)
                {
                    m_appListener = app = Listen(ref m_appPort, m_quotePort);
                }
                if (m_quoteListener == null)
                {
                    m_quoteListener = quote = Listen(ref m_quotePort, m_appPort);
                }
            }
            if (app != null)
            {
                Background(() => AcceptLoop(app, false));
            }
            if (quote != null)
            {
                Background(() => AcceptLoop(quote, true));
            }
        }

        /// <summary>
        /// Stops listening and closes the connections, of the quote port only when asked; the state is kept.
        /// </summary>
        public void Stop(bool quoteOnly = false)
        {
            List<Connection> open;
            lock (m_sync)
            {
                if (m_appListener != null && !quoteOnly)
                {
                    m_appListener.Stop();
                    m_appListener = null;
                }
                if (m_quoteListener != null)
                {
                    m_quoteListener.Stop();
                    m_quoteListener = null;
                }
                open = m_connections.FindAll(c => c.IsQuote || !quoteOnly);
                m_connections.RemoveAll(c => c.IsQuote || !quoteOnly);
            }
            foreach (Connection c in open)
            {
                c.Close();
            }
        }

        // port 0: a free port below 32768 (the client reads ports as Int16)
        private TcpListener Listen(ref int port, int taken)
        {
            for (int attempt = 0; ; attempt++)
            {
                int tryPort = port != 0 ? port : m_random.Next(20000, 32768);
                if (tryPort == taken)
                {
                    continue;
                }
                TcpListener listener = new TcpListener(IPAddress.Loopback, tryPort);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                try
                {
                    listener.Start();
                    port = tryPort;
                    return listener;
                }
                catch (SocketException)
                {
                    if (attempt > 200 || (port != 0 && attempt > 20))
                    {
                        throw;
                    }
                    if (port != 0)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        private static void Background(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        private void AcceptLoop(TcpListener listener, bool quote)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Connection c = new Connection(client, Interlocked.Increment(ref m_connectionCount), quote);
                lock (m_sync)
                {
                    m_connections.Add(c);
                }
                Background(() => ReadLoop(c));
            }
        }

        private void ReadLoop(Connection c)
        {
            try
            {
                while (true)
                {
                    Datagram d = Datagram.Read(c.Stream);
                    if (d == null)
                    {
                        break;
                    }
                    c.Received++;
                    bool answered = false;
                    try
                    {
                        answered = c.IsQuote ? HandleQuote(c, d) : HandleApp(c, d);
                    }
                    catch (Exception ex)
                    {
                        Log(c, "request " + d.Tag2 + " failed: " + ex.Message);
                    }
                    if (!answered)
                    {
                        c.Unanswered++;
                    }
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            lock (m_sync)
            {
                m_connections.Remove(c);
            }
            c.Close();
        }

        private static void Log(Connection c, string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss", Inv) + (c.IsQuote ? " quote #" : " app #") + c.Number
                + (c.User == null ? "" : " " + c.User) + (c.ServerType < 0 ? "" : "/" + c.ServerType) + ": " + text);
        }

        private XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(Path.Combine(m_folder, file));
            return doc;
        }

        private static IEnumerable<XmlElement> Elements(XmlDocument doc, string name)
        {
            return doc.DocumentElement.SelectNodes(name).Cast<XmlElement>();
        }

        private XmlElement FindUser(string uid)
        {
            return Elements(m_users, "User").FirstOrDefault(u => u.GetAttribute("UID") == uid);
        }

        private XmlElement FindGoods(string exchange, string code)
        {
            return Elements(m_goods, "Item").FirstOrDefault(g => g.GetAttribute("Exchange") == exchange && g.GetAttribute("SecCode") == code);
        }

        /// <summary>
        /// The calendar entry of that exchange and goods group, else the exchange's group 0, else null.
        /// </summary>
        private XmlElement Entry(string exchange, string group)
        {
            List<XmlElement> entries = Elements(m_calendar, "Entry").Where(e => e.GetAttribute("Exchange") == exchange).ToList();
            return entries.FirstOrDefault(e => e.GetAttribute("GoodsGroup") == (group.Length == 0 ? "0" : group))
                ?? entries.FirstOrDefault(e => e.GetAttribute("GoodsGroup") == "0");
        }

        private static DateTime TradeDate(XmlElement entry)
        {
            return entry == null ? DateTime.Today : ParseTime(entry.GetAttribute("TradeDate"), false).Date;
        }

        /// <summary>
        /// The ticks of a goods in time order within [start, end], the last dataLen of them when dataLen > 0.
        /// </summary>
        private List<Tick> Ticks(string exchange, string code, DateTime start, DateTime end, int dataLen)
        {
            List<Tick> ticks = m_ticks.Where(t => t.Exchange == exchange && t.Code == code.Trim() && t.Time >= start && t.Time <= end)
                .OrderBy(t => t.Time).ToList();
            return dataLen > 0 && ticks.Count > dataLen ? ticks.Skip(ticks.Count - dataLen).ToList() : ticks;
        }

        private Tick Latest(string exchange, string code)
        {
            return Ticks(exchange, code, DateTime.MinValue, DateTime.MaxValue, 1).FirstOrDefault();
        }

        /// <summary>
        /// A request field as text, "" when absent.
        /// </summary>
        private static string Get(XmlDataRow row, string key)
        {
            XmlFieldValue field = row == null ? null : row[key];
            return field == null ? string.Empty : Convert.ToString(field.Value, Inv).Trim();
        }

        private static int GetInt(XmlDataRow row, string key)
        {
            int value;
            return int.TryParse(Get(row, key), NumberStyles.Integer, Inv, out value) ? value : 0;
        }

        /// <summary>
        /// yyyyMMdd[HHmm[ss]] or any invariant date text; unreadable = open (MinValue, or MaxValue for an end).
        /// A date without time as an end means the end of that day.
        /// </summary>
        private static DateTime ParseTime(string text, bool end)
        {
            text = (text ?? string.Empty).Trim();
            DateTime open = end ? DateTime.MaxValue : DateTime.MinValue;
            DateTime value;
            bool dateOnly;
            if (text.Length > 0 && text.All(char.IsDigit))
            {
                if (!DateTime.TryParseExact(text, new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMdd" }, Inv, DateTimeStyles.None, out value))
                {
                    return open;
                }
                dateOnly = text.Length == 8;
            }
            else if (DateTime.TryParse(text, Inv, DateTimeStyles.None, out value))
            {
                dateOnly = text.IndexOf(':') < 0;
            }
            else
            {
                return open;
            }
            return end && dateOnly ? value.AddDays(1).AddTicks(-1) : value;
        }

        private static int Seconds(DateTime time)
        {
            return (int)(time - Epoch).TotalSeconds;
        }

        private static decimal Number(string text)
        {
            decimal value;
            return decimal.TryParse(text, NumberStyles.Number, Inv, out value) ? value : 0m;
        }

        /// <summary>
        /// A field typed by its value: int Int, long Long, decimal MoneyCount, the rest String.
        /// </summary>
        private static XmlFieldValue F(string key, object value)
        {
            if (value is int)
            {
                return new XmlFieldValue(key, FieldValueType.Int, value);
            }
            if (value is long)
            {
                return new XmlFieldValue(key, FieldValueType.Long, value);
            }
            if (value is decimal)
            {
                return new XmlFieldValue(key, FieldValueType.MoneyCount, value);
            }
            return new XmlFieldValue(key, FieldValueType.String, Convert.ToString(value, Inv) ?? string.Empty);
        }

        /// <summary>
        /// Text from a data file: a plain integer becomes an int, the rest stays text.
        /// </summary>
        private static object Typed(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.AllowLeadingSign, Inv, out value) && value.ToString(Inv) == text ? (object)value : text;
        }

        /// <summary>
        /// A lot or a sum of lots: an int when it is one.
        /// </summary>
        private static object Lot(decimal value)
        {
            return value == decimal.Truncate(value) && value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
        }

        private static XmlDataRow Row(params object[] pairs)
        {
            XmlDataRow row = new XmlDataRow();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                row.Add(F((string)pairs[i], pairs[i + 1]));
            }
            return row;
        }

        /// <summary>
        /// The element's attributes as fields: the keys given (missing ones ""), or all of them.
        /// </summary>
        private static XmlDataRow RowOf(XmlElement e, params string[] keys)
        {
            XmlDataRow row = new XmlDataRow();
            IEnumerable<string> names = keys.Length > 0 ? keys : e.Attributes.Cast<XmlAttribute>().Select(a => a.Name);
            foreach (string key in names)
            {
                row.Add(F(key, Typed(e.GetAttribute(key))));
            }
            return row;
        }

        private static XmlDataTable Table(string name, IEnumerable<XmlDataRow> rows)
        {
            XmlDataTable table = new XmlDataTable(name);
            foreach (XmlDataRow row in rows)
            {
                table.Add(row);
            }
            return table;
        }

        private static XmlDataSet Set(XmlDataRow primary, params XmlDataTable[] tables)
        {
            XmlDataSet set = new XmlDataSet(primary);
            foreach (XmlDataTable table in tables)
            {
                set.Add(table);
            }
            return set;
        }

        private static Datagram Frame(int tag2, XmlDataSet set)
        {
            DatagramPack pack = new DatagramPack();
            pack.SetFunctionTag(1);
            pack.SetFunctionTag2(tag2);
            pack.SetDataSet(set);
            return pack.MakeDatagramByDataSet();
        }

        private static Datagram Frame(int tag2, byte[] data)
        {
            return new Datagram(1, (ushort)tag2, data);
        }

        /// <summary>
        /// A history reply: the type character, then the set's XML text.
        /// </summary>
        private static Datagram Frame(int tag2, char type, XmlDataSet set)
        {
            byte[] xml = Encoding.UTF8.GetBytes(set.ToString());
            byte[] data = new byte[xml.Length + 1];
            data[0] = (byte)type;
            xml.CopyTo(data, 1);
            return Frame(tag2, data);
        }

        /// <summary>
        /// close|rest &lt;exchange&gt; &lt;goodsGroup&gt; &lt;goodsCode|-&gt; [yyyyMMdd]; settle &lt;exchange&gt; &lt;goodsCode&gt; &lt;price&gt; [yyyy-MM-dd HH:mm:ss];
        /// tick &lt;exchange&gt; &lt;code&gt; Part=value ...; stop [quote]; start
        /// </summary>
        public string Command(string line)
        {
            string[] w = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string usage = "commands: close|rest <exchange> <goodsGroup> <goodsCode|-> [yyyyMMdd], settle <exchange> <goodsCode> <price> [yyyy-MM-dd HH:mm:ss], tick <exchange> <code> Part=value ..., stop [quote], start, quit";
            if (w.Length == 0)
            {
                return usage;
            }
            switch (w[0].ToLowerInvariant())
            {
                case "close":
                case "rest":
                    return w.Length < 4 ? usage : Control(w);
                case "settle":
                    return w.Length < 4 ? usage : Settle(w);
                case "tick":
                    return w.Length < 4 ? usage : AddTick(w);
                case "stop":
                    if (w.Length > 2 || (w.Length == 2 && w[1].ToLowerInvariant() != "quote"))
                    {
                        return usage;
                    }
                    Stop(w.Length == 2);
                    return w.Length == 2 ? "quote port " + m_quotePort + " stopped" : "application port " + m_appPort + " and quote port " + m_quotePort + " stopped";
                case "start":
                    Start();
                    return "application server 127.0.0.1:" + m_appPort + ", quote server 127.0.0.1:" + m_quotePort;
                default:
                    return "unknown command '" + w[0] + "'; " + usage;
            }
        }

        private string Control(string[] w)
        {
            int status = w[0].ToLowerInvariant() == "close" ? 1 : 2;
            string exchange = w[1], group = w[2], code = w[3] == "-" ? string.Empty : w[3];
            DateTime date;
            lock (m_sync)
            {
                XmlElement entry = Entry(exchange, group);
                date = TradeDate(entry);
                if (w.Length > 4)
                {
                    if (!DateTime.TryParseExact(w[4], "yyyyMMdd", Inv, DateTimeStyles.None, out date))
                    {
                        return "not a date (yyyyMMdd): " + w[4];
                    }
                    if (entry != null)
                    {
                        entry.SetAttribute("TradeDate", date.ToString("yyyy-MM-dd", Inv));
                    }
                }
            }
            XmlDataRow row = Row("ExchangeCode", ToInt(exchange), "GoodsGroupCode", ToInt(group), "HqTradeStatus", status,
                "HqCode", code, "HqTradeDate", date.ToString("yyyyMMdd", Inv));
            int count = Push(exchange, Frame(22, Set(new XmlDataRow(), Table("Control", new[] { row }))));
            return w[0] + " " + exchange + " " + group + " " + w[3] + " " + date.ToString("yyyyMMdd", Inv) + ": pushed to " + count + " connections";
        }

        private string Settle(string[] w)
        {
            string exchange = w[1], code = w[2];
            decimal price;
            if (!decimal.TryParse(w[3], NumberStyles.Number, Inv, out price))
            {
                return "not a price: " + w[3];
            }
            string time = w.Length > 5 ? w[4] + " " + w[5] : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
            int sort;
            DateTime date;
            lock (m_sync)
            {
                XmlElement goods = FindGoods(exchange, code);
                sort = goods == null ? 0 : ToInt(goods.GetAttribute("Sort"));
                date = TradeDate(Entry(exchange, sort.ToString(Inv)));
            }
            XmlDataRow row = Row("ExchangeCode", ToInt(exchange), "GoodsGroupCode", sort, "HqTradeStatus", 3, "HqCode", code,
                "HqTradeDate", date.ToString("yyyyMMdd", Inv), "GoodsCode", code, "TradeTime", time, "ReckonData", price);
            int count = Push(exchange, Frame(23, Set(new XmlDataRow(), Table("Reckon", new[] { row }))));
            return "settle " + exchange + " " + code + " " + price.ToString(Inv) + ": pushed to " + count + " connections";
        }

        private string AddTick(string[] w)
        {
            Tick tick = new Tick(w[1], w[2], DateTime.Now);
            for (int i = 3; i < w.Length; i++)
            {
                int eq = w[i].IndexOf('=');
                QuoteTikPart part;
                if (eq <= 0 || !Enum.TryParse(w[i].Substring(0, eq), out part) || !Enum.IsDefined(typeof(QuoteTikPart), part))
                {
                    return "not a Part=value of a QuoteTikPart name: " + w[i];
                }
                tick.Parts.Add(new KeyValuePair<string, string>(part.ToString(), w[i].Substring(eq + 1)));
            }
            List<Connection> subscribers;
            lock (m_sync)
            {
                m_ticks.Add(tick);
                subscribers = m_connections.Where(c => c.Subscribed.Contains(tick.Exchange + " " + tick.Code)).ToList();
            }
            Datagram frame = Frame(12, Set(new XmlDataRow(), Table("Tick", new[] { TickRow(tick) })));
            int count = subscribers.Count(c => c.Send(frame));
            return "tick " + tick.Exchange + " " + tick.Code + ": pushed to " + count + " connections";
        }

        /// <summary>
        /// Sends a frame to every checked quote connection serving that exchange.
        /// </summary>
        private int Push(string exchange, Datagram frame)
        {
            List<Connection> targets;
            lock (m_sync)
            {
                targets = m_connections.Where(c => c.IsQuote && c.Exchanges.Contains(exchange)).ToList();
            }
            return targets.Count(c => c.Send(frame));
        }

        private static int ToInt(string text)
        {
            int value;
            int.TryParse(text, NumberStyles.Integer, Inv, out value);
            return value;
        }

        /// <summary>
        /// One client connection, on the application port or on the quote port.
        /// </summary>
        private sealed class Connection
        {
            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public readonly int Number;
            public readonly bool IsQuote;
            public readonly Stopwatch Age = Stopwatch.StartNew();
            public readonly List<string> Exchanges = new List<string>();
            public readonly HashSet<string> Subscribed = new HashSet<string>(); // "exchange code", under m_sync
            public int Received;
            public int Unanswered;
            public string User;
            public int ServerType = -1;

            public Connection(TcpClient client, int number, bool quote)
            {
                Client = client;
                Client.NoDelay = true;
                Stream = client.GetStream();
                Number = number;
                IsQuote = quote;
            }

            public bool Send(Datagram frame)
            {
                byte[] bytes = frame.ToBytes();
                lock (this)
                {
                    try
                    {
                        Stream.Write(bytes, 0, bytes.Length);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            public void Close()
            {
                try
                {
                    Client.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// One tick of a goods: its time and its QuoteTikPart values as text.
        /// </summary>
        private sealed class Tick
        {
            public readonly string Exchange;
            public readonly string Code;
            public readonly DateTime Time;
            public readonly List<KeyValuePair<string, string>> Parts = new List<KeyValuePair<string, string>>();

            public Tick(string exchange, string code, DateTime time)
            {
                Exchange = exchange;
                Code = code;
                Time = time;
            }

            public decimal this[string part]
            {
                get { return Number(Parts.FirstOrDefault(p => p.Key == part).Value); }
            }
        }
    }
}
