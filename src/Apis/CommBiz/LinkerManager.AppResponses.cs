/*
 * Handles replies from the application server connection. AppLinkers_Response records the link as
 * connected and then routes each reply by its function code to a parser. Most parsers turn the
 * datagram into XML text and then into an XmlDataSet, and some go on to a DataSet. They build a
 * result (a notice list, warrant data, a DataTable or an XmlDocument) and raise the shared static
 * Response event with ServerType.App and the original function code. The info-mine and
 * rights-adjustment parsers instead push each row into QuoteChartManager and refresh the chart
 * once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using Zalrilia.Messages;

using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.Communication;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.CommBiz
{
    public static partial class LinkerManager
    {
        /// <summary>
        /// Entry point for every application-server reply. It refreshes the link status and returns
        /// early when nothing subscribes to Response. That early return also skips the
        /// chart-feeding parsers, even though those never raise Response. Any exception thrown by a
        /// parser is written to the file log and not rethrown, so one bad reply cannot stop later
        /// replies from being handled.
        /// </summary>
        public static void AppLinkers_Response(object sender, Communication.ResponseEventArgs e)
        {
            try
            {
                // The status is updated before the Response null check, so the endpoint address
                // and port are recorded even when the reply itself is dropped.
                LinkerManager.SetLinkerStatus(LinkerManager.AppLink.Netlinker.Id, "应用服务", LinkerManager.AppLink.Netlinker.ConnectedEndPoint.Address.ToString(), "" + LinkerManager.AppLink.Netlinker.ConnectedEndPoint.Port, true);
                // Several parsers below call Response without their own null check, so they rely
                // on this guard.
                if (Response == null)
                    return;
                switch ((AppFunction)e.FunctionCode)
                {
                    // 应用登录
                    case AppFunction.LogOn:
                        // A LogOn reply is handled as a repeat when NetLinker.ApplicotionLogOn is
                        // already set, and as a first log-on otherwise.
                        if (NetLinker.ApplicotionLogOn)
                            LinkerManager.ResponseRepeat(e);
                        else LinkerManager.ResponseLogOn(e);
                        break;
                    // 修改密码
                    case AppFunction.ModifyPassword:
                        LinkerManager.ResponseMoifyPassword(e);
                        break;
                    // 行情频道
                    case AppFunction.MarketCatagory:
                    case AppFunction.MarketDetail:
                    case AppFunction.DefaultExponent:
                    case AppFunction.GoodsGroupInfo:
                    case AppFunction.EconomyIndex:
                    case AppFunction.HotPointPlate:
                    case AppFunction.GoodsList:
                    case AppFunction.HKStockFinanceList:
                    case AppFunction.DomesticStockFinanceList:
                    case AppFunction.HKWarrantList:
                    case AppFunction.DomesticWarrantList:
                    case AppFunction.AHGoods:
                    case AppFunction.OfficialSectorList:
                    case AppFunction.ABGoods:
                    case AppFunction.ExchangeList:
                    case AppFunction.RmbRate:
                    case AppFunction.SectorList:
                    case AppFunction.BrokerList:
                    case AppFunction.QuoteHeadDetail:
                    case AppFunction.QuoteHead:
                    case AppFunction.ExponentList:
                    case AppFunction.ExchangeChange:
                        // All of these codes go through the same caching handler.
                        LinkerManager.ResponseCache(e);
                        break;
                    case AppFunction.InformationMine:
                    case AppFunction.InformationMineSimply:
                        LinkerManager.ResponseMine(e);
                        break;
                    case AppFunction.InformationMineReright:
                        LinkerManager.ResponseMineReright(e);
                        break;
                    case AppFunction.RollingNews:
                        LinkerManager.ResponseRollingNews(e);
                        break;
                    case AppFunction.NewsList:
                    case AppFunction.CompanyNews:
                    case AppFunction.FinanceNews:
                        LinkerManager.ResponseNews(e);
                        break;

                    case AppFunction.NoticePublishRequest:
                        ResponseNoticeData(e);
                        break;
                    //财经指标
                    case AppFunction.FactorList:
                        ResponseCache(e);
                        break;
                    case AppFunction.FactorContent:
                        ResponseFactorContent(e);
                        break;
                    case AppFunction.FactorOption:
                        ResponseFactorOption(e);
                        break;
                    //行情相关扩展数据
                    case AppFunction.DataExtractorList:
                        ResponseCache(e);
                        break;
                    case AppFunction.ReqDataDistllContent:
                        ResponseDistllContent(e);
                        break;
                    case AppFunction.AdditionalQuoteData:
                        ResponseAdditionalQuoteData(e);
                        break;
                    case AppFunction.WarrantData:
                        ResponseWarrantData(e);
                        break;
                    // These two codes are deliberately grouped with default, so their replies are
                    // read and then ignored.
                    case AppFunction.LastFinancialIndicatorsData:
                    case AppFunction.FinanceList:
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged here rather than rethrown.
                AddinConsole.FileLog.Write(ex);
            }
        }

        /// <summary>
        /// Builds a list of Data.Notice objects from the first table of the reply and raises one
        /// Response event carrying the whole list. A reply with no table or no rows raises nothing.
        /// </summary>
        private static void ResponseNoticeData(Communication.ResponseEventArgs e)
        {
            string sXmlContent  = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xset     = MessageDataResolver.ToXmlDataSet(sXmlContent);
            DataSet ds          = XmlDataSet.ToDataSet(xset);
            // The checks run in this order so that each later index is only touched once the
            // earlier one is known to exist.
            if ((ds == null) || (ds.Tables.Count < 1) || null == ds.Tables[0] || ds.Tables[0].Rows.Count < 1)
                return;
            int count                   = ds.Tables[0].Rows.Count;
            List<Data.Notice> listNotice = new List<Data.Notice>();
            Data.Notice notice = null;
            for (int row = 0; row < count; row++)
            {
                DataRow drNotice    = ds.Tables[0].Rows[row];
                notice              = new Data.Notice();
                notice.ID           = drNotice["id"].ToString();
                notice.Title        = drNotice["NoticeTitle"].ToString();
                notice.Content      = drNotice["NoticeContent"].ToString();
                // Both dates go through the shared DateTimeHelper so the server's date format is
                // read the same way as elsewhere in the client.
                notice.PublisherDate = CommonControl.DateTimeHelper.Parse(drNotice["PublisherDate"]);
                notice.MDate = CommonControl.DateTimeHelper.Parse(drNotice["mdate"]);

                // A notice is dropped when its title or content is empty or its PublisherDate is
                // DateTime.MinValue. If every row is dropped, the event still fires with an empty
                // list.
                if (string.IsNullOrEmpty(notice.Title) || string.IsNullOrEmpty(notice.Content) ||
                    notice.PublisherDate == DateTime.MinValue)
                    continue;

                listNotice.Add(notice);
            }
            // This handler checks Response again itself, unlike some of the other parsers.
            if (Response != null)
                Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, listNotice));
        }

        /// <summary>
        /// Unlike the notice parser, this raises a separate Response event for each row, each
        /// carrying one WarrantResponseData keyed by Exchange and WrtCode.
        /// </summary>
        private static void ResponseWarrantData(Communication.ResponseEventArgs e)
        {
            string xmlContent   = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet     = MessageDataResolver.ToXmlDataSet(xmlContent);
            DataSet ds          = XmlDataSet.ToDataSet(xSet);
            if (ds == null || ds.Tables.Count < 1 || null == ds.Tables[0] || ds.Tables[0].Rows.Count < 1)
                return;

            string Exchange = "";
            string Code = "";

            int count = ds.Tables[0].Rows.Count;
            for (int row = 0; row < count; row++)
            {
                DataRow dr                      = ds.Tables[0].Rows[row];
                Exchange                        = dr["Exchange"].ToString();
                Code                            = dr["WrtCode"].ToString();

                WarrantResponseData warrantData = new WarrantResponseData(Exchange, Code);
                // mlValue is reused for every numeric field. decimal.TryParse writes 0 to it on
                // failure, so no value carries over from one field to the next.
                decimal mlValue                 = 0;

                if (dr["ImplVlt"] != null)
                {
                    // Any text that does not parse becomes 0; for example "0.35" gives 0.35 and
                    // "N/A" gives 0.
                    if (!decimal.TryParse(dr["ImplVlt"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.ImpliedVolatility = mlValue;
                }

                if (dr["EntRatio"] != null)
                {
                    if (!decimal.TryParse(dr["EntRatio"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.EntitlementRatio= mlValue;
                }

                if (dr["Strike"] != null)
                {
                    if (!decimal.TryParse(dr["Strike"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.ExercisePrice   = mlValue;
                }

                if (dr["MktTot"] != null)
                {
                    if (!decimal.TryParse(dr["MktTot"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.OutRate         = mlValue;
                }

                if (dr["Tot"] != null)
                {
                    if (!decimal.TryParse(dr["Tot"].ToString(), out mlValue))
                        mlValue                 = 0;
                    // The explicit decimal-to-long cast truncates toward zero, so 1234.9 becomes
                    // 1234. A value outside the long range throws OverflowException, which the
                    // dispatcher's catch logs.
                    warrantData.TotalQuantity   = (long)mlValue;
                }

                if (dr["CallPrice"] != null)
                {
                    if (!decimal.TryParse(dr["CallPrice"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.CallPrice       = mlValue;
                }

                if (dr["mktno"] != null)
                {
                    if (!decimal.TryParse(dr["mktno"].ToString(), out mlValue))
                        mlValue                 = 0;
                    // The int casts here and below also truncate, and they throw OverflowException
                    // for values beyond the int range.
                    warrantData.OutstandingQuantity = (int)mlValue;
                }

                if (dr["btno"] != null)
                {
                    if (!decimal.TryParse(dr["btno"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.OutBidVolume    = (int)mlValue;
                }

                if (dr["btavg"] != null)
                {
                    if (!decimal.TryParse(dr["btavg"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.OutBidAverage   = mlValue;
                }

                if (dr["sdno"] != null)
                {
                    if (!decimal.TryParse(dr["sdno"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.OutAskVolume    = (int)mlValue;
                }

                if (dr["sdavg"] != null)
                {
                    if (!decimal.TryParse(dr["sdavg"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.OutAskAverage   = mlValue;
                }

                if (dr["lasttdate"] != null)
                {
                    DateTime dt                 = DateTime.MinValue;
                    // An unreadable last trade date is stored as DateTime.MinValue.
                    if (!CommonControl.DateTimeHelper.TryParse(dr["lasttdate"], out dt))
                        dt                      = DateTime.MinValue;
                    warrantData.LastTradeDate   = dt;
                }

                if (dr["days"] != null)
                {
                    if (!decimal.TryParse(dr["days"].ToString(), out mlValue))
                        mlValue                 = 0;
                    warrantData.MaturityDays    = (int)mlValue;
                }

                // The event is raised inside the loop, so subscribers receive warrants one at a
                // time in row order.
                if (Response != null)
                    Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, warrantData));
            }
        }

        /// <summary>
        /// Reads the 52-week high and low, TraVolMin and market value for a single security from
        /// the first row of the first table. The security's exchange and code come from the set's
        /// Primary fields.
        /// </summary>
        private static void ResponseAdditionalQuoteData(Communication.ResponseEventArgs e)
        {
            string sXmlContent              = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet                 = MessageDataResolver.ToXmlDataSet(sXmlContent);
            if (xSet == null)
                return;

            // A missing Exchange or StockCode key leaves an empty string instead of failing.
            string Exchange = xSet.Primary.Contains("Exchange") ? xSet.Primary["Exchange"].Value.ToString() : "";
            string Code     = xSet.Primary.Contains("StockCode") ? xSet.Primary["StockCode"].Value.ToString() : "";

            ExtendInfoResponseData infoData = new ExtendInfoResponseData(Exchange, Code);

            // No event is raised when the set has no tables, even though infoData has already been
            // created.
            if (xSet.Count > 0)
            {
                // Only the first row of the first table is read, and any later rows are ignored.
                XmlDataRow rowData          = xSet[0][0];
                decimal mlRecords           = 0;

                // A field that is absent leaves the property at whatever ExtendInfoResponseData
                // set in its constructor, while a field that is present but not numeric sets it to
                // 0.
                if (rowData.Contains("High52"))
                {
                    if (!decimal.TryParse(rowData["High52"].Value.ToString(), out mlRecords))
                        mlRecords           = 0;
                    infoData.YearHigh       = mlRecords;
                }

                if (rowData.Contains("Low52"))
                {
                    if (!decimal.TryParse(rowData["Low52"].Value.ToString(), out mlRecords))
                        mlRecords           = 0;
                    infoData.YearLow        = mlRecords;
                }

                if (rowData.Contains("TraVolMin"))
                {
                    if (!decimal.TryParse(rowData["TraVolMin"].Value.ToString(), out mlRecords))
                        mlRecords           = 0;
                    infoData.AvpmPer5Day    = mlRecords;
                }

                if (rowData.Contains("MktVal"))
                {
                    if (!decimal.TryParse(rowData["MktVal"].Value.ToString(), out mlRecords))
                        mlRecords           = 0;
                    infoData.MarketValue    = mlRecords;
                }

                if (Response != null)
                    Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, infoData));
            }
        }

        /// <summary>
        /// Flattens a factor-content reply into one DataTable. The first row is a header, and each
        /// following row is a (table number, stock code, value, date) entry. Any parsing exception
        /// is logged together with the raw XML, and then no event is raised.
        /// </summary>
        private static void ResponseFactorContent(Communication.ResponseEventArgs e)
        {
            string sXmlContent  = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet     = MessageDataResolver.ToXmlDataSet(sXmlContent);
            try
            {
                if (xSet == null || xSet.Count <= 0)
                    return;
                // RsCount sets how many tables are read. If it is larger than the number of tables
                // in xSet, the indexing below throws and the catch logs the reply.
                int rsCount         = int.Parse(xSet.Primary["RsCount"].Value.ToString());
                string allCount     = xSet.Primary["AllCount"].Value.ToString();
                string Exchange     = xSet.Primary["Exchange"].Value.ToString();

                DataTable contentList                   = new DataTable("ContentList");
                contentList.Columns.AddRange(new DataColumn[] 
                    {
                        new DataColumn("ID"),
                        new DataColumn("StockCode"),
                        new DataColumn("Value"),
                        new DataColumn("Date")
                    });
                // The header row reuses the data columns: ID holds AllCount, StockCode holds
                // Exchange and Value is empty. Only three values are given, so Date is left null.
                contentList.Rows.Add(new Object[]{ allCount, Exchange, "" });
                for (int ldt = 0; ldt < rsCount; ldt++)
                {
                    // In each table, row 0 carries only the Date shared by that table, and the
                    // data rows start at index 1.
                    XmlDataTable tDataTable = xSet[ldt];
                    string Date = tDataTable[0]["Date"].Value.ToString();
                    // ID is the 1-based table number. For example, with RsCount = 2, where table 0
                    // has three rows and table 1 has two, you get the header, then two rows with
                    // ID "1", then one row with ID "2".
                    string ID   = (ldt + 1).ToString();
                    for (int rowIndex = 1; rowIndex < tDataTable.Count; rowIndex++)
                    {
                        string StockCode    = tDataTable[rowIndex]["StockCode"].Value.ToString();
                        string Data         = tDataTable[rowIndex]["Value"].Value.ToString();
                        contentList.Rows.Add(new Object[] { ID, StockCode, Data, Date });
                    }
                }
                Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, contentList));
            }
            catch (System.Exception ex)
            {
                AddinConsole.FileLog.Write("指标内容回应解析出错:" + sXmlContent);
            }
        }

        /// <summary>
        /// Turns the first table of a factor-option reply into an XmlDocument. Its shape is a
        /// configuration element holding Translation, with one Row element per record and one Code
        /// element per field.
        /// </summary>
        private static void ResponseFactorOption(Communication.ResponseEventArgs e)
        {
            string sXmlContent  = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet     = MessageDataResolver.ToXmlDataSet(sXmlContent);
            try
            {
                if (xSet == null || xSet.Count <= 0)
                    return;
                System.Xml.XmlDocument xmlDoc   = new System.Xml.XmlDocument();
                System.Xml.XmlNode node         = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmlDoc.AppendChild(node);
                System.Xml.XmlNode root         = xmlDoc.CreateElement("configuration");
                xmlDoc.AppendChild(root);
                System.Xml.XmlNode translation  = xmlDoc.CreateElement("Translation");
                root.AppendChild(translation);
                // Row IDs start at 1 and follow the order of the server rows.
                int id                          = 1;
                
                foreach (XmlDataRow row in xSet[0])
                {
                    System.Xml.XmlNode rowNode      = xmlDoc.CreateElement("Row");
                    translation.AppendChild(rowNode);
                    System.Xml.XmlAttribute idAttr  = xmlDoc.CreateAttribute("ID");
                    idAttr.Value                    = (id++).ToString();
                    rowNode.Attributes.Append(idAttr);

                    foreach (XmlFieldValue fieldValue in row)
                    {
                        System.Xml.XmlNode codeNode     = xmlDoc.CreateElement("Code");
                        // Each Code element's text is the field key, a space, and the field value
                        // after it has passed through GetUnicodeString.
                        codeNode.InnerText = fieldValue.Key + " " + GetUnicodeString(fieldValue.Value.ToString());
                        rowNode.AppendChild(codeNode);
                    }
                }
                Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, xmlDoc));
            }
            catch (System.Exception ex)
            {
                AddinConsole.FileLog.Write("指标列表解析出错:" + sXmlContent);
            }
        }

        /// <summary>
        /// Encodes the text to code page 936 bytes, converts those bytes to UTF-16 and decodes them
        /// again. Characters that code page 936 can represent come back unchanged, and any others
        /// are replaced according to that encoding's fallback.
        /// </summary>
        private static String GetUnicodeString(String strGB2312)
        {
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding(936); //cp936
            System.Text.Encoding unicode = System.Text.Encoding.GetEncoding("Unicode");

            Byte[] inBytes = gb2312.GetBytes(strGB2312);
            // Encoding.Convert maps the 936 bytes to UTF-16 bytes, which the next line decodes
            // back into a string.
            Byte[] outBytes = System.Text.Encoding.Convert(gb2312, unicode, inBytes);

            return System.Text.Encoding.Unicode.GetString(outBytes);
        }

        /// <summary>
        /// Collects (PID, StockCode, Value) rows from the first table into a DataTable keyed on the
        /// PID and StockCode pair, then raises it through Response.
        /// </summary>
        private static void ResponseDistllContent(Communication.ResponseEventArgs e)
        {
            string sXmlContent          = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet             = MessageDataResolver.ToXmlDataSet(sXmlContent);
            if (xSet == null)
                return;

            DataTable infoDataTable     = new DataTable("ContentList");
            infoDataTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("PID"),
                        new DataColumn("StockCode"),
                        new DataColumn("Value")
                    });
            // The composite key is what lets Rows.Find below detect a repeated pair.
            infoDataTable.PrimaryKey    = new DataColumn[]{ infoDataTable.Columns["PID"], 
                                                            infoDataTable.Columns["StockCode"] };

            string PID                  = "";
            string StockCode            = "";
            string Value                = "";
            // This check comes after the table is built, but an empty set still returns without
            // raising an event.
            if (xSet.Count <= 0)
                return;
            foreach (XmlDataRow dr in xSet[0])
            {
                // Rows missing any of the three fields are skipped silently.
                if (!dr.Contains("PID") || !dr.Contains("StockCode") || !dr.Contains("Value"))
                    continue;
                PID                     = dr["PID"].Value.ToString();
                StockCode               = dr["StockCode"].Value.ToString();
                Value                   = dr["Value"].Value.ToString();
                DataRow findRow         = infoDataTable.Rows.Find(new object[] { PID, StockCode });
                // When a pair repeats, the first value wins. For example, rows (1, A, 5) and then
                // (1, A, 7) leave only (1, A, 5) in the table.
                if (findRow == null)
                    infoDataTable.Rows.Add(new Object[] { PID, StockCode, Value });
            }
            Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, infoDataTable));
        }

        /// <summary>
        /// Feeds rights-adjustment records for one security into QuoteChartManager and refreshes
        /// the chart once after all rows are added. It does not raise Response.
        /// </summary>
        private static void ResponseMineReright(Communication.ResponseEventArgs e)
        {
            string sXmlContent              = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet                 = MessageDataResolver.ToXmlDataSet(sXmlContent);
            if (xSet == null)
                return;
            // The security must be named by both Exchange and SecCode in the Primary fields, and
            // both must be non-empty. Otherwise the raw XML is logged and nothing is added.
            if (!xSet.Primary.Contains("Exchange") || !xSet.Primary.Contains("SecCode"))
            {
                AddinConsole.FileLog.Write("复权数据解析出错:" + sXmlContent);
                return;
            }
            string Exchange                 = xSet.Primary["Exchange"].Value.ToString();
            string StockCode                = xSet.Primary["SecCode"].Value.ToString();
            if (string.IsNullOrEmpty(Exchange) || string.IsNullOrEmpty(StockCode))
            {
                AddinConsole.FileLog.Write("复权数据解析出错(交易所或分类代码为空)：" + sXmlContent);
                return;
            }
            if (xSet.Count <= 0)
                return;
            
            // These variables are shared by every row. double.TryParse writes 0 on failure, so a
            // numeric field that cannot be read becomes 0 rather than keeping the previous row's
            // value.
            string Date                     = "";
            double BonusPShare              = 0;
            double AllotPShare              = 0;
            double SubdiPShare              = 0;
            double ConsoPShare              = 0;
            double CashPShare1              = 0;
            double ScashPShare1             = 0;
            double AllotPrice               = 0;
            double TrunPShare               = 0;
            DateTime dt                     = new DateTime();
            foreach (XmlDataRow row in xSet[0])
            {
                // A failure in one row is logged and skips only that row. The remaining rows are
                // still added.
                try
                {
                    CommonControl.DateTimeHelper.TryParse(row["InfoDate"].Value, out dt);
                    // The date is passed on as fixed-width yyyyMMddHHmmss text, for example
                    // 20200115000000.
                    Date                    = dt.ToString("yyyyMMddHHmmss");

                    double.TryParse(row["BonusPShare"].Value.ToString(), out BonusPShare);
                    double.TryParse(row["AllotPShare"].Value.ToString(), out AllotPShare);
                    double.TryParse(row["SubdiPShare"].Value.ToString(), out SubdiPShare);
                    double.TryParse(row["ConsoPShare"].Value.ToString(), out ConsoPShare);
                    double.TryParse(row["CashPShare1"].Value.ToString(), out CashPShare1);
                    double.TryParse(row["ScashPShare1"].Value.ToString(), out ScashPShare1);
                    double.TryParse(row["AllotPrice"].Value.ToString(), out AllotPrice);
                    double.TryParse(row["TrunPShare"].Value.ToString(), out TrunPShare);

                    CommonControl.Quote.QuoteChartManager.AddFQInfo(Date, BonusPShare, AllotPShare, SubdiPShare, ConsoPShare,
                        CashPShare1, ScashPShare1, AllotPrice, TrunPShare, Exchange, StockCode);
                }
                catch
                {
                    AddinConsole.FileLog.Write("复权数据解析有错漏！");
                }
            }
            // The refresh runs once after the loop, even when every row failed.
            CommonControl.Quote.QuoteChartManager.ChartRefresh();
        }
        /// <summary>
        /// Feeds info-mine entries for one security into QuoteChartManager and then refreshes the
        /// chart. It applies the same Exchange and SecCode checks as the rights-adjustment parser.
        /// </summary>
        private static void ResponseMine(Communication.ResponseEventArgs e)
        {
            string sXmlContent                      = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet = MessageDataResolver.ToXmlDataSet(sXmlContent);

            if (!xSet.Primary.Contains("Exchange") || !xSet.Primary.Contains("SecCode"))
            {
                AddinConsole.FileLog.Write("解析信息地雷出错:" + sXmlContent);
                return;
            }

            string Exchange                         = xSet.Primary["Exchange"].Value.ToString();
            string StockCode                        = xSet.Primary["SecCode"].Value.ToString();
            if (string.IsNullOrEmpty(Exchange) || string.IsNullOrEmpty(StockCode))
            {
                AddinConsole.FileLog.Write("解析信息地雷出错，交易所或分类代码为空:" + sXmlContent);
                return;
            }
            if (xSet.Count <= 0)
                return;
            
            string id                               = "";
            string edittit                          = "";
            int type                                = 0;
            string date                             = "";

            // Rows are walked from last to first, so AddMineInfo receives them in the reverse of
            // the server's order.
            for (int i = xSet[0].Count - 1; i >= 0; i--)
            {
                try
                {
                    XmlDataRow row                  = xSet[0][i];
                    id                              = row["id"].Value.ToString();
                    edittit                         = row["edittit"].Value.ToString();
                    // A type that does not parse becomes 0.
                    int.TryParse(row["type"].Value.ToString(), out type);
                    // declaredate is formatted as yyyyMMddHHmmss. If it cannot be parsed and an
                    // exception is thrown, the catch below logs the whole reply and moves on to
                    // the next row.
                    date                            = CommonControl.DateTimeHelper.Parse(row["declaredate"].Value).ToString("yyyyMMddHHmmss");
                    CommonControl.Quote.QuoteChartManager.AddMineInfo(Exchange, StockCode, id, edittit, type, date);
                }
                catch
                {
                    AddinConsole.FileLog.Write("解析信息地雷有错漏:" + sXmlContent);
                    continue;
                }
            }

            // As with the rights-adjustment data, the chart is redrawn once after all entries have
            // been added.
            CommonControl.Quote.QuoteChartManager.ChartRefresh();
        }
        /// <summary>
        /// Hands the parsed set to UnpackRollingNews and raises Response only when that returns a
        /// result, so a null result produces no event.
        /// </summary>
        private static void ResponseRollingNews(Communication.ResponseEventArgs e)
        {
            string sXmlContent                      = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet xSet                         = MessageDataResolver.ToXmlDataSet(sXmlContent);

            if (xSet == null)
                return;

            NewsResponseData newsData               = UnpackRollingNews(xSet);
            if (newsData != null)
                LinkerManager.Response(null, new ResponseEventArgs(ServerType.App, e.FunctionCode, newsData));
        }
    }
}
