// Stand-in for the company's application and quote servers, which can't be had:
// the quote port's replies and pushes, computed from the request, the calendar, the goods and the ticks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Zalrilia.Communication;
using Zalrilia.Messages;
using Zalrilia.Quote;

namespace Zalrilia.StandIn
{
    public partial class StandInServer
    {
        private bool HandleQuote(Connection c, Datagram d)
        {
            XmlDataSet request = MessageDataResolver.ToXmlDataSet(MessageDataResolver.FromDatagram(d));
            if (c.User == null)
            {
                return CheckCode(c, d, request);
            }
            XmlDataTable rows = request != null && request.Count > 0 ? request[0] : new XmlDataTable(string.Empty);
            List<Datagram> replies = new List<Datagram>();
            lock (m_sync)
            {
                switch (d.Tag2)
                {
                    case 6:
                        replies.AddRange(rows.Select(OpenClose));
                        break;
                    case 7:
                        replies.Add(LatestTicks(rows));
                        break;
                    case 8:
                        replies.AddRange(rows.Select(MultiLine));
                        break;
                    case 9:
                        replies.Add(Extended(rows));
                        break;
                    case 10:
                    case 11:
                        replies.AddRange(rows.Select(row => Sorted(d.Tag2, row)));
                        break;
                    case 12:
                        replies.AddRange(Subscribe(c, rows));
                        break;
                    case 13:
                        replies.Add(TradeDates(c));
                        break;
                }
            }
            replies.RemoveAll(r => r == null);
            Log(c, "request " + d.Tag2 + ", " + rows.Count + " rows -> " + replies.Count + " replies");
            foreach (Datagram reply in replies)
            {
                c.Send(reply);
            }
            return replies.Count > 0;
        }

        /// <summary>
        /// The first frame: a check code issued by a log-on, and the server type; else the connection is closed.
        /// </summary>
        private bool CheckCode(Connection c, Datagram d, XmlDataSet request)
        {
            string user = null;
            Datagram goods = null;
            lock (m_sync)
            {
                if (d.Tag2 == 1 && request != null)
                {
                    m_checkCodes.TryGetValue(Get(request.Primary, "HqCheck"), out user);
                }
                if (user != null)
                {
                    c.User = user;
                    c.ServerType = GetInt(request.Primary, "ServerType");
                    XmlElement u = FindUser(user);
                    foreach (string item in u.GetAttribute("Hq").Split(','))
                    {
                        string[] parts = item.Split('_');
                        if (parts.Length >= 3 && parts[2] == c.ServerType.ToString(Inv))
                        {
                            c.Exchanges.Add(parts[0]);
                        }
                    }
                    string trade = u.GetAttribute("TradeExchangeCode");
                    if (c.ServerType == 999 && trade.Length > 0 && trade != "N/A" && !c.Exchanges.Contains(trade))
                    {
                        c.Exchanges.Add(trade);
                    }
                    if (c.ServerType == 999)
                    {
                        goods = AdditionalGoods(u);
                    }
                }
            }
            if (user == null)
            {
                Log(c, "refused: first frame " + d.Tag2 + " without a check code issued here");
                c.Close();
                return false;
            }
            Log(c, "check code accepted, serving " + string.Join(",", c.Exchanges));
            if (goods != null)
            {
                c.Send(goods);
                Log(c, "pushed the trade exchange's goods");
            }
            return true;
        }

        /// <summary>
        /// AdditionalGoods (110): the goods of the user's trade exchange, limited to TradeGoods when it names some.
        /// </summary>
        private Datagram AdditionalGoods(XmlElement user)
        {
            string exchange = user.GetAttribute("TradeExchangeCode");
            string trade = user.GetAttribute("TradeGoods");
            List<string> allowed = trade.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0 && s != "N/A").ToList();
            IEnumerable<XmlDataRow> rows = Elements(m_goods, "Item")
                .Where(g => g.GetAttribute("Exchange") == exchange && (allowed.Count == 0 || allowed.Contains(exchange + "_" + g.GetAttribute("SecCode"))))
                .Select(g => RowOf(g, "Exchange", "SecCode", "SName", "Sort", "HqExchange", "HqCode", "IsValid", "DPlace", "MarketCode", "MinQPrice"));
            return Frame(110, Set(Row("Exchange", exchange), Table("Goods", rows)));
        }

        /// <summary>
        /// 'b': 10 header bytes, then per calendar entry served: exchange, goods type, int32 seconds of the trade date.
        /// </summary>
        private Datagram TradeDates(Connection c)
        {
            List<byte> data = new List<byte> { (byte)'b' };
            data.AddRange(new byte[9]);
            foreach (XmlElement e in Elements(m_calendar, "Entry").Where(e => c.Exchanges.Contains(e.GetAttribute("Exchange"))))
            {
                data.Add(ToByte(e.GetAttribute("Exchange")));
                data.Add(ToByte(e.GetAttribute("GoodsGroup")));
                data.AddRange(BitConverter.GetBytes(Seconds(TradeDate(e))));
            }
            return Frame(13, data.ToArray());
        }

        /// <summary>
        /// 'u': exchange, goods type, then Open1..3 and Close1..3 as "HHmm", NUL when empty.
        /// </summary>
        private Datagram OpenClose(XmlDataRow row)
        {
            string exchange = Get(row, "ExchangeId"), group = Get(row, "GoodsGroupId");
            XmlElement entry = Entry(exchange, group);
            if (entry == null)
            {
                return null;
            }
            byte[] data = new byte[27];
            data[0] = (byte)'u';
            data[1] = ToByte(exchange);
            data[2] = ToByte(group);
            string[] names = { "Open1", "Open2", "Open3", "Close1", "Close2", "Close3" };
            for (int i = 0; i < names.Length; i++)
            {
                byte[] text = Encoding.ASCII.GetBytes(entry.GetAttribute(names[i]));
                Array.Copy(text, 0, data, 3 + 4 * i, Math.Min(4, text.Length));
            }
            return Frame(6, data);
        }

        /// <summary>
        /// Multi-line history: '|' display mode ('t' record), 'w' tick by tick, 'a' price totals, else chart rows.
        /// </summary>
        private Datagram MultiLine(XmlDataRow row)
        {
            string type = Get(row, "Type");
            if (type.Length == 0)
            {
                return null;
            }
            if (type[0] == '|')
            {
                return DisplayMode(row);
            }
            string exchange = Get(row, "ExchangeId"), code = Get(row, "GoodsCode");
            List<Tick> ticks = Ticks(exchange, code, ParseTime(Get(row, "StartTime"), false), ParseTime(Get(row, "EndTime"), true), GetInt(row, "DataLen"));
            IEnumerable<XmlDataRow> rows;
            if (type[0] == 'w')
            {
                rows = ticks.Select(t => Row("Time", TimeText(t), "Price", t["LastPrice"], "Lot", Lot(t["LastLot"])));
            }
            else if (type[0] == 'a')
            {
                rows = ticks.GroupBy(t => t["LastPrice"]).OrderBy(g => g.Key)
                    .Select(g => Row("Price", g.Key, "Lot", Lot(g.Sum(t => t["LastLot"]))));
            }
            else
            {
                rows = ticks.Select(t => Row("Time", TimeText(t), "LastPrice", t["LastPrice"], "LastLot", Lot(t["LastLot"]), "TotalLot", Lot(t["TotalLot"])));
            }
            return Frame(8, type[0], Set(Row("ExchangeId", exchange, "GoodsCode", code), Table("History", rows)));
        }

        /// <summary>
        /// 't': 10 header bytes, then exchange, goods type, a zero byte, int32 trade date, 4 zero bytes,
        /// six int32 second counts (NightBegin, NightEnd, DayBegin, DayEnd, DayStart, NightStart), 4 zero bytes.
        /// </summary>
        private Datagram DisplayMode(XmlDataRow row)
        {
            string exchange = Get(row, "ExchangeId"), group = Get(row, "GoodsGroupId");
            XmlElement entry = Entry(exchange, group);
            if (entry == null)
            {
                return null;
            }
            DateTime start = ParseTime(Get(row, "StartTime"), false);
            DateTime day = start > DateTime.MinValue ? start.Date : TradeDate(entry);
            byte[] data = new byte[49];
            data[0] = (byte)'t';
            data[10] = ToByte(exchange);
            data[11] = ToByte(group);
            BitConverter.GetBytes(Seconds(day)).CopyTo(data, 13);
            string[] names = { "NightBegin", "NightEnd", "DayBegin", "DayEnd", "DayStart", "NightStart" };
            for (int i = 0; i < names.Length; i++)
            {
                string hhmm = entry.GetAttribute(names[i]);
                int value = hhmm.Length == 4 ? Seconds(day.AddHours(ToInt(hhmm.Substring(0, 2))).AddMinutes(ToInt(hhmm.Substring(2, 2)))) : 0;
                BitConverter.GetBytes(value).CopyTo(data, 21 + 4 * i);
            }
            return Frame(8, data);
        }

        /// <summary>
        /// Condition-vigilance extended info: High, Low and the lots traded of each goods' ticks in range.
        /// </summary>
        private Datagram Extended(XmlDataTable rows)
        {
            List<XmlDataRow> result = new List<XmlDataRow>();
            foreach (XmlDataRow row in rows)
            {
                string exchange = Get(row, "ExchangeId"), code = Get(row, "GoodsCode");
                List<Tick> ticks = Ticks(exchange, code, ParseTime(Get(row, "StartTime"), false), ParseTime(Get(row, "EndTime"), true), 0);
                if (ticks.Count > 0)
                {
                    result.Add(Row("ExchangeId", exchange, "GoodsCode", code, "High", ticks.Max(t => t["LastPrice"]),
                        "Low", ticks.Min(t => t["LastPrice"]), "TotalLot", Lot(ticks.Sum(t => t["LastLot"]))));
                }
            }
            return Frame(9, TypeOf(rows, 'x'), Set(new XmlDataRow(), Table("Extend", result)));
        }

        /// <summary>
        /// Tick request: the latest tick of each goods asked.
        /// </summary>
        private Datagram LatestTicks(XmlDataTable rows)
        {
            IEnumerable<XmlDataRow> result = rows.Select(r => Latest(Get(r, "ExchangeId"), Get(r, "GoodsCode"))).Where(t => t != null).Select(TickRow);
            return Frame(7, TypeOf(rows, 'q'), Set(new XmlDataRow(), Table("Tick", result)));
        }

        /// <summary>
        /// Sort request: the exchange's goods (of the group, or the goods code, when given) by last price, highest first.
        /// </summary>
        private Datagram Sorted(int tag2, XmlDataRow row)
        {
            string exchange = Get(row, "ExchangeId"), group = Get(row, "GoodsGroupId"), code = Get(row, "GoodsCode");
            IEnumerable<XmlDataRow> result = Elements(m_goods, "Item")
                .Where(g => g.GetAttribute("Exchange") == exchange && (group.Length == 0 || group == "0" || g.GetAttribute("Sort") == group)
                    && (code.Length == 0 || code == "0" || g.GetAttribute("SecCode") == code))
                .Select(g => new { Code = g.GetAttribute("SecCode"), Tick = Latest(exchange, g.GetAttribute("SecCode")) })
                .OrderByDescending(g => g.Tick == null ? 0m : g.Tick["LastPrice"])
                .Select(g => Row("ExchangeId", exchange, "GoodsCode", g.Code, "LastPrice", g.Tick == null ? 0m : g.Tick["LastPrice"],
                    "TotalLot", Lot(g.Tick == null ? 0m : g.Tick["TotalLot"])));
            string type = Get(row, "Type");
            return Frame(tag2, type.Length > 0 ? type[0] : 's', Set(Row("ExchangeId", exchange), Table("Sort", result)));
        }

        /// <summary>
        /// Subscribe: remember the goods, and push each one's ticks at once in time order.
        /// </summary>
        private IEnumerable<Datagram> Subscribe(Connection c, XmlDataTable rows)
        {
            List<Datagram> pushes = new List<Datagram>();
            foreach (XmlDataRow row in rows)
            {
                string exchange = Get(row, "ExchangeId"), code = Get(row, "GoodsCode");
                c.Subscribed.Add(exchange + " " + code);
                List<Tick> ticks = Ticks(exchange, code, DateTime.MinValue, DateTime.MaxValue, 0);
                if (ticks.Count > 0)
                {
                    pushes.Add(Frame(12, Set(new XmlDataRow(), Table("Tick", ticks.Select(TickRow)))));
                }
            }
            return pushes;
        }

        /// <summary>
        /// A pushed tick: ExchangeCode, GoodsCode, AtTime, then its QuoteTikPart fields as text.
        /// </summary>
        private static XmlDataRow TickRow(Tick tick)
        {
            XmlDataRow row = Row("ExchangeCode", ToInt(tick.Exchange), "GoodsCode", tick.Code, "AtTime", TimeText(tick));
            foreach (KeyValuePair<string, string> part in tick.Parts.Where(p => Enum.IsDefined(typeof(QuoteTikPart), p.Key)))
            {
                row.Add(F(part.Key, part.Value));
            }
            return row;
        }

        private static string TimeText(Tick tick)
        {
            return tick.Time.ToString("yyyy-MM-dd HH:mm:ss", Inv);
        }

        private static char TypeOf(XmlDataTable rows, char empty)
        {
            string type = rows.Count > 0 ? Get(rows[0], "Type") : string.Empty;
            return type.Length > 0 ? type[0] : empty;
        }

        private static byte ToByte(string text)
        {
            return (byte)ToInt(text);
        }
    }
}
