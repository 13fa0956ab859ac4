// Stand-in for the company's application and quote servers, which can't be had:
// the application port's replies, each computed from the request and the data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;
using Zalrilia.Messages;

namespace Zalrilia.StandIn
{
    public partial class StandInServer
    {
        private bool HandleApp(Connection c, Datagram d)
        {
            if (d.Tag2 == 20)
            {
                // statistics: unanswered, received, one byte, connection number, milliseconds open
                byte[] data = new byte[18];
                BitConverter.GetBytes(c.Unanswered).CopyTo(data, 0);
                BitConverter.GetBytes(c.Received).CopyTo(data, 4);
                BitConverter.GetBytes(c.Number).CopyTo(data, 9);
                BitConverter.GetBytes((int)c.Age.ElapsedMilliseconds).CopyTo(data, 13);
                Log(c, "statistics");
                return c.Send(Frame(20, data));
            }
            XmlDataSet request = MessageDataResolver.ToXmlDataSet(MessageDataResolver.FromDatagram(d));
            XmlDataRow q = request == null ? new XmlDataRow() : request.Primary;
            XmlDataSet reply;
            List<Connection> replaced = new List<Connection>();
            lock (m_sync)
            {
                reply = AppReply(c, d.Tag2, q);
                if (d.Tag2 == 1 && c.User != null)
                {
                    // the same user logged on elsewhere before: that connection is told
                    replaced = m_connections.Where(o => o != c && !o.IsQuote && o.User == c.User).ToList();
                    replaced.ForEach(o => o.User = null);
                }
            }
            Log(c, ((AppFunction)d.Tag2) + " (" + d.Tag2 + ")" + (reply == null ? " unanswered"
                : " -> " + (reply.Count > 0 ? reply[0].Count + " rows" : "no table")) + (d.Tag2 <= 2 ? " RetCode " + reply.Primary["RetCode"].Value : ""));
            foreach (Connection o in replaced)
            {
                o.Send(Frame(21, new byte[0]));
                Log(o, "told of a log-on elsewhere");
            }
            return reply != null && c.Send(Frame(d.Tag2, reply));
        }

        private XmlDataSet AppReply(Connection c, int code, XmlDataRow q)
        {
            switch (code)
            {
                case 1:
                    return LogOn(c, q);
                case 2:
                    return ModifyPassword(q);
                case 101:
                    return RollingNews(q);
                case 102:
                case 103:
                case 104:
                    return News(code, q);
                case 105:
                    return Notices(q);
                case 106:
                    return Warrants(q);
                case 107:
                    return AdditionalQuoteData(q);
                case 3027:
                case 3028:
                    return Mines(code, q);
                case 4041:
                    return Reright(q);
                case 4040:
                    return Set(new XmlDataRow(), Table("Option", Elements(m_factors, "Option").Select(e => RowOf(e))));
                case 4025:
                    return FactorContent(q);
                case 4027:
                    return DistilContent(q);
                default:
                    return CacheList(code, q);
            }
        }

        private XmlDataSet LogOn(Connection c, XmlDataRow q)
        {
            XmlElement root = m_users.DocumentElement;
            XmlElement user = FindUser(Get(q, "UID"));
            Version version = ToVersion(Get(q, "Version"));
            int mode = version < ToVersion(root.GetAttribute("MinVersion")) ? 2 : version < ToVersion(root.GetAttribute("LatestVersion")) ? 1 : 0;
            // RetCode 1 success, 0 unknown user or wrong password, 2 (VersionNotAllowed) when the version must be updated
            int ret = user == null || user.GetAttribute("PWD") != Get(q, "PWD") ? 0 : mode == 2 ? 2 : 1;
            c.User = null;
            XmlDataRow p = Row("RetCode", ret);
            if (ret == 2)
            {
                p.Add(F("MaxVersion", root.GetAttribute("LatestVersion")));
                p.Add(F("Version", mode));
            }
            if (ret == 1)
            {
                string check = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                m_checkCodes[check] = user.GetAttribute("UID");
                c.User = user.GetAttribute("UID");
                string servers = string.Join(",", Elements(m_servers, "Server").Select(s => s.GetAttribute("Type") + "_127.0.0.1:"
                    + (s.GetAttribute("Port") == "quote" ? m_quotePort : m_appPort) + "_1_" + s.GetAttribute("Name")));
                p.Add(F("MaxVersion", root.GetAttribute("LatestVersion")));
                p.Add(F("Version", mode));
                foreach (string key in new[] { "UserType", "UserGroupCode", "Hq" })
                {
                    p.Add(F(key, user.GetAttribute(key)));
                }
                p.Add(F("HqCheck", check));
                p.Add(F("Server", servers));
                p.Add(F("IMenu", ToInt(user.GetAttribute("IMenu"))));
                p.Add(F("Mod", user.GetAttribute("Mod")));
                p.Add(F("NewsMod", user.GetAttribute("NewsMod")));
                p.Add(F("ExpireDate", ParseTime(user.GetAttribute("ExpireDate"), false).ToString("yyyy-MM-dd", Inv)));
                p.Add(F("ServerTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv)));
                foreach (string key in new[] { "TradeExchangeCode", "TradeHqName", "TradeGoods", "Position" })
                {
                    p.Add(F(key, user.GetAttribute(key)));
                }
            }
            return Set(p, Table("Result", new[] { Row("RetCode", ret) }));
        }

        private static Version ToVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : new Version(0, 0);
        }

        private XmlDataSet ModifyPassword(XmlDataRow q)
        {
            XmlElement user = FindUser(Get(q, "UID"));
            int ret;
            if (user == null || user.GetAttribute("PWD") != Get(q, "OLDPWD"))
            {
                ret = 3;
            }
            else if (user.GetAttribute("AllowModify") == "0")
            {
                ret = 2;
            }
            else
            {
                user.SetAttribute("PWD", Get(q, "NEWPWD"));
                m_users.Save(Path.Combine(m_folder, "users.xml"));
                ret = 1;
            }
            return Set(Row("RetCode", ret), Table("Result", new[] { Row("RetCode", ret) }));
        }

        /// <summary>
        /// A cached list: its MDATE, and the rows newer than the request's MDATE.
        /// </summary>
        private XmlDataSet CacheList(int code, XmlDataRow q)
        {
            XmlElement list = Elements(m_caches, "List").FirstOrDefault(l => l.GetAttribute("FuncCode") == code.ToString(Inv));
            if (list == null)
            {
                return null;
            }
            DateTime since = ParseTime(Get(q, "MDATE"), false);
            IEnumerable<XmlDataRow> rows = list.SelectNodes("Row").Cast<XmlElement>()
                .Where(r => ParseTime(r.HasAttribute("MDATE") ? r.GetAttribute("MDATE") : list.GetAttribute("MDATE"), false) > since)
                .Select(r => RowOf(r));
            return Set(Row("MDATE", list.GetAttribute("MDATE")), Table("List" + code, rows));
        }

        private XmlDataSet News(int code, XmlDataRow q)
        {
            string exchange = Get(q, "Exchange"), secCode = Get(q, "SecCode");
            XmlDataRow p = Row("Exchange", exchange, "SecCode", secCode);
            if (FindGoods(exchange, secCode) == null)
            {
                return Set(p);
            }
            IEnumerable<XmlElement> items = Elements(m_news, "Item")
                .Where(e => e.GetAttribute("Code") == code.ToString(Inv) && e.GetAttribute("Exchange") == exchange && e.GetAttribute("SecCode") == secCode)
                .OrderByDescending(e => ParseTime(e.GetAttribute("declaredate"), false));
            int dataLen = GetInt(q, "DataLen");
            if (dataLen > 0)
            {
                items = items.Take(dataLen);
            }
            return Set(p, Table("News", items.Select(e => RowOf(e, "id", "edittit", "type", "declaredate", "classcode", "classname"))));
        }

        private XmlDataSet RollingNews(XmlDataRow q)
        {
            DateTime since = ParseTime(Get(q, "MDate"), false);
            string mod = Get(q, "ModCode");
            List<XmlElement> all = Elements(m_news, "Rolling")
                .Where(e => mod.Length == 0 || !e.HasAttribute("ModCode") || e.GetAttribute("ModCode") == mod)
                .OrderByDescending(e => ParseTime(e.GetAttribute("declaredate"), false)).ToList();
            IEnumerable<XmlElement> items = all.Where(e => ParseTime(e.GetAttribute("declaredate"), false) > since);
            int dataLen = GetInt(q, "DataLen");
            if (dataLen > 0)
            {
                items = items.Take(dataLen);
            }
            string mdate = all.Count > 0 ? ParseTime(all[0].GetAttribute("declaredate"), false).ToString("yyyyMMddHHmmss", Inv) : Get(q, "MDate");
            return Set(Row("MDATE", mdate, "Mark", Get(q, "Mark")),
                Table("Rolling", items.Select(e => RowOf(e, "id", "edittit", "type", "declaredate", "classcode", "classname", "databasetype"))));
        }

        private XmlDataSet Notices(XmlDataRow q)
        {
            DateTime since = ParseTime(Get(q, "MDATE"), false);
            string group = Get(q, "GroupCode");
            IEnumerable<XmlDataRow> rows = Elements(m_news, "Notice")
                .Where(e => (group.Length == 0 || e.GetAttribute("GroupCode").Length == 0 || e.GetAttribute("GroupCode") == group)
                    && ParseTime(e.GetAttribute("mdate"), false) > since)
                .Select(e => RowOf(e, "id", "NoticeTitle", "NoticeContent", "PublisherDate", "mdate"));
            return Set(Row("GroupCode", group), Table("Notice", rows));
        }

        private XmlDataSet Warrants(XmlDataRow q)
        {
            string exchange = Get(q, "Exchange");
            string[] codes = Get(q, "WrtCodes").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            IEnumerable<XmlDataRow> rows = Elements(m_goods, "Warrant")
                .Where(e => e.GetAttribute("Exchange") == exchange && codes.Contains(e.GetAttribute("WrtCode")))
                .Select(e => RowOf(e, "Exchange", "WrtCode", "ImplVlt", "EntRatio", "Strike", "MktTot", "Tot", "CallPrice",
                    "mktno", "btno", "btavg", "sdno", "sdavg", "lasttdate", "days"));
            return Set(Row("Exchange", exchange), Table("Warrant", rows));
        }

        private XmlDataSet AdditionalQuoteData(XmlDataRow q)
        {
            string exchange = Get(q, "Exchange"), code = Get(q, "SecCode");
            XmlDataRow p = Row("Exchange", exchange, "StockCode", code);
            XmlElement goods = FindGoods(exchange, code);
            if (goods == null)
            {
                return Set(p);
            }
            List<decimal> prices = Ticks(exchange, code, DateTime.MinValue, DateTime.MaxValue, 0).Select(t => t["LastPrice"]).ToList();
            decimal high = goods.HasAttribute("High52") ? Number(goods.GetAttribute("High52")) : prices.DefaultIfEmpty(0m).Max();
            decimal low = goods.HasAttribute("Low52") ? Number(goods.GetAttribute("Low52")) : prices.DefaultIfEmpty(0m).Min();
            XmlDataRow row = Row("High52", high, "Low52", low, "TraVolMin", Number(goods.GetAttribute("TraVolMin")), "MktVal", Number(goods.GetAttribute("MktVal")));
            return Set(p, Table("Extend", new[] { row }));
        }

        private XmlDataSet Mines(int code, XmlDataRow q)
        {
            string exchange = Get(q, "Exchange"), secCode = Get(q, "SecCode");
            DateTime start = ParseTime(Get(q, "Start"), false), end = ParseTime(Get(q, "End"), true);
            IEnumerable<XmlDataRow> rows = Elements(m_mines, "Mine")
                .Where(e => e.GetAttribute("Code") == code.ToString(Inv) && e.GetAttribute("Exchange") == exchange && e.GetAttribute("SecCode") == secCode)
                .Where(e => InRange(e.GetAttribute("declaredate"), start, end))
                .OrderBy(e => ParseTime(e.GetAttribute("declaredate"), false))
                .Select(e => RowOf(e, "id", "edittit", "type", "declaredate"));
            return Set(Row("Exchange", exchange, "SecCode", secCode), Table("Mine", rows));
        }

        private XmlDataSet Reright(XmlDataRow q)
        {
            string exchange = Get(q, "Exchange"), secCode = Get(q, "SecCode");
            DateTime start = ParseTime(Get(q, "Start"), false), end = ParseTime(Get(q, "End"), true);
            IEnumerable<XmlDataRow> rows = Elements(m_mines, "Reright")
                .Where(e => e.GetAttribute("Exchange") == exchange && e.GetAttribute("SecCode") == secCode && InRange(e.GetAttribute("InfoDate"), start, end))
                .Select(e => RowOf(e, "InfoDate", "BonusPShare", "AllotPShare", "SubdiPShare", "ConsoPShare", "CashPShare1", "ScashPShare1", "AllotPrice", "TrunPShare"));
            return Set(Row("Exchange", exchange, "SecCode", secCode), Table("Reright", rows));
        }

        private static bool InRange(string date, DateTime start, DateTime end)
        {
            DateTime value = ParseTime(date, false);
            return value >= start && value <= end;
        }

        private XmlDataSet FactorContent(XmlDataRow q)
        {
            string exchange = Get(q, "Exchange");
            List<XmlDataTable> tables = new List<XmlDataTable>();
            foreach (string id in Get(q, "SecCode").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
            {
                XmlElement factor = Elements(m_factors, "Factor").FirstOrDefault(e => e.GetAttribute("Id") == id);
                if (factor != null)
                {
                    IEnumerable<XmlDataRow> values = factor.SelectNodes("Value").Cast<XmlElement>()
                        .Where(v => v.GetAttribute("Exchange") == exchange).Select(v => RowOf(v, "StockCode", "Value"));
                    tables.Add(Table("Factor" + id, new[] { Row("Date", factor.GetAttribute("Date")) }.Concat(values)));
                }
            }
            XmlDataRow p = Row("RsCount", tables.Count, "AllCount", tables.Sum(t => t.Count - 1), "Exchange", exchange);
            return Set(p, tables.ToArray());
        }

        private XmlDataSet DistilContent(XmlDataRow q)
        {
            string exchange = Get(q, "Exchange");
            string[] pids = Get(q, "SecCode").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            IEnumerable<XmlDataRow> rows = Elements(m_factors, "Distil")
                .Where(e => e.GetAttribute("Exchange") == exchange && pids.Contains(e.GetAttribute("PID")))
                .Select(e => RowOf(e, "PID", "StockCode", "Value"));
            return Set(Row("Exchange", exchange), Table("Distil", rows));
        }
    }
}
