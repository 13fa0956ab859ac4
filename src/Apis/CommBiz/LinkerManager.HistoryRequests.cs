/*
 * Builds historical and supplementary quote requests and sends them to quote servers.
 * GetServerIndex maps an exchange code and sort to a server index by searching the permission
 * string, and that index selects a QuoteLinker in netlinkerList. Single-goods methods send a
 * one-row table through RequestHisQuote. Batch methods group rows into one table per server index
 * and send each table at the end. A goods item on the nominal exchange that maps to index 999 and
 * has sector and relevance codes gets its ExchangeId replaced by its SectorCode before the request
 * is built, but the server index still comes from the original code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Communication;
using Zalrilia.Diagnostics;
using Zalrilia.Messages;
using Zalrilia.Quote.Messages;

namespace Zalrilia.Apis.CommBiz
{
    public static partial class LinkerManager
    {
        /// <summary>
        /// 请求开收市行情
        /// </summary>
        /// <param name="exchangeref"></param>
        /// <param name="goodscoderef"></param>
        /// <param name="goodsgroup"></param>
        private static void RequestOpenClose(string exchangeref, string goodscoderef, string goodsgroup)
        {
            // The server index is fixed at 999 here. If netlinkerList has no entry for 999, or
            // that entry is null, the method does nothing.
            int index = 999;
            if (netlinkerList != null && netlinkerList.ContainsKey(index))
            {
                QuoteLinker linker = netlinkerList[index];
                if (linker != null)
                {
                    // Each request table gets a new GUID as its name, so no two calls ever share a
                    // table name.
                    XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
                    XmlDataRow row = new XmlDataRow
                    {
                        new XmlFieldValue("ExchangeId", exchangeref, FieldValueType.String),
                        new XmlFieldValue("GoodsGroupId", goodsgroup, FieldValueType.String),
                        new XmlFieldValue("GoodsCode", goodscoderef, FieldValueType.Int),
                        new XmlFieldValue("Type", string.Empty + 'u', FieldValueType.String),//可为空。u开收市行情，w逐笔成交，a分价成交,k分价分钟, x小时分时历史
                        new XmlFieldValue("DataLen", exchangeref, FieldValueType.MoneyCount),//可为空。1	返回最新开收市行情，3 返回历史5天的开收市行情
                        new XmlFieldValue("StartTime", string.Empty, FieldValueType.MoneyCount),//开始时间      2011-04-11 16:53.01.368 最新时可为空
                        new XmlFieldValue("EndTime", string.Empty, FieldValueType.MoneyCount)//结束时间    2011-04-12 16:53.01.368	最新时可为空
                    };

                    rows.Add(row);
                    // The table holds exactly one row and is sent with the open-close history
                    // code.
                    linker.RequestQuoteData(ReqHisQuote.ReqHisOpenClose, rows);
                }
            }
        }

        /// <summary>
        /// 请求开收市行情
        /// </summary>
        /// <param name="linker"></param>
        internal static void RequestOpenClose(NetLinker linker)
        {
            // This overload uses the connection the caller passes in. Exchange, group and goods
            // code are fixed to the nominal exchange code, "0" and "0", so the request does not
            // depend on any particular goods item.
            XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
            XmlDataRow row = new XmlDataRow
                {
                    new XmlFieldValue("ExchangeId", FieldValueType.String, QuoteCategoryManager.NominalExchangeCode),
                    new XmlFieldValue("GoodsGroupId", FieldValueType.String, "0"),
                    new XmlFieldValue("GoodsCode", FieldValueType.Int, "0"),
                    new XmlFieldValue("Type", FieldValueType.String, string.Empty + 'u'),//可为空。u开收市行情，w逐笔成交，a分价成交,k分价分钟, x小时分时历史
                    new XmlFieldValue("DataLen", FieldValueType.MoneyCount, QuoteCategoryManager.NominalExchangeCode), //可为空。1	返回最新开收市行情，3 返回历史5天的开收市行情
                    new XmlFieldValue("StartTime", FieldValueType.MoneyCount, string.Empty),//开始时间      2011-04-11 16:53.01.368 最新时可为空
                    new XmlFieldValue("EndTime", FieldValueType.MoneyCount, string.Empty)//结束时间    2011-04-12 16:53.01.368	最新时可为空
                };

            rows.Add(row);
            // This overload passes the request code as a short, unlike the private overload above,
            // which passes the enum value.
            linker.RequestQuoteData((short)ReqHisQuote.ReqHisOpenClose, rows);
        }

        /// <summary>
        /// 添加请求并发送请求
        /// </summary>
        /// <param name="index"></param>
        /// <param name="row"></param>
        /// <param name="reqCode"></param>
        /// <param name="RequestIndexPari"></param>
        private static void AddAndSendRequest(int index, XmlDataRow row, ReqHisQuote reqCode, Dictionary<int, XmlDataTable> RequestIndexPari)
        {
            // GetServerIndex returns 0 when the permission string has no entry for the exchange.
            // Such rows are dropped here and never queued.
            if (index == 0)
                return;
            if (row == null)
                return;
            XmlDataTable table = null;

            //如果集合中指定项存在数据，且达到60条就发送请求
            if (RequestIndexPari.ContainsKey(index))
            {
                table = RequestIndexPari[index];
                // Tables are capped at 60 rows. A full table is flushed only when the next row
                // arrives. Example: 125 rows for one index flush 60 rows on the 61st add and 60
                // more on the 121st, leaving 5 rows for the caller to send.
                if (table.Count == 60)
                {
                    RequestHisQuote(reqCode, table, index);
                    RequestIndexPari.Remove(index);
                }
            }

            // After a flush the key has been removed, so the else branch below starts a fresh
            // table for this row.
            table = null;
            //如果键存在，就直接添加行
            if (RequestIndexPari.ContainsKey(index))
            {
                table = RequestIndexPari[index];
            }
            else
            {
                //如果键不存在，就先把键添加进来
                table = new XmlDataTable(Guid.NewGuid().ToString());
                RequestIndexPari.Add(index, table);
            }
            if (table != null)
                table.Add(row);
        }

        public static void RequestTikQuote(ICollection<QuoteGoods> reqQuotes, QuoteHistoryRequestType requestType)
        {
            // An empty collection returns before anything is sent or logged. A null collection
            // throws at Count.
            if (reqQuotes.Count == 0) return;

            // Maps each server index to the table of rows still waiting to go to that server.
            // AddAndSendRequest flushes a table once it is full, and the loop after the build loop
            // sends whatever is left.
            Dictionary<int, XmlDataTable> RequestIndexPari = new Dictionary<int, XmlDataTable>();
            string typeName = EnumTypeToString.GetStringQuoteHistoryRequestType(requestType);

            //组建交易所索引请求包
            for (int i = 0; i < reqQuotes.Count(); i++)
            {
                ReqHisQuoteTik req = new ReqHisQuoteTik();
                req.ExchangeId = reqQuotes.ElementAt(i).ExchangeCode;
                req.GoodsCode = reqQuotes.ElementAt(i).GoodsCode;
                req.Sort = string.Empty + reqQuotes.ElementAt(i).Sort;
                req.Type = typeName; //u开收市行情，w逐笔成交，a分价成交(成交汇总)
                //a.服务器索引
                int index = GetServerIndex(req.ExchangeId, req.Sort);
                ConverPack pack = new ConverPack();

                //b.如果往主中心所
                if (reqQuotes.ElementAt(i).ExchangeCode == QuoteCategoryManager.NominalExchangeCode && index == 999 &&
                    reqQuotes.ElementAt(i).ExchangeCode != "250" &&
                    !string.IsNullOrEmpty(reqQuotes.ElementAt(i).SectorCode) &&
                    !string.IsNullOrEmpty(reqQuotes.ElementAt(i).RelevanceCode))
                {
                    // Rerouting applies only when every condition holds: the nominal exchange,
                    // index 999, an exchange code other than "250", and non-empty sector and
                    // relevance codes.
                    req.ExchangeId = reqQuotes.ElementAt(i).SectorCode;
                }
                AddAndSendRequest(index, pack.ReqHisQuoteTikToRow(req), ReqHisQuote.ReqHisQuoteTik, RequestIndexPari);
            }

            foreach (var RequestIndexPar in RequestIndexPari)
            {
                // Sends each remaining table, holding 1 to 60 rows, to its server. RequestHisQuote
                // silently drops a table whose index has no linker.
                RequestHisQuote(ReqHisQuote.ReqHisQuoteTik, RequestIndexPar.Value, RequestIndexPar.Key);
            }
            // The log records the requested goods count, not the number of rows actually queued,
            // because rows with index 0 were dropped.
            AddinConsole.FileLog.Write(string.Format("请求商品个数为[{0}]个的数据:{1}", reqQuotes.Count, requestType));
        }

        public static void RequestGoodsChange(QuoteGoods goods, int length)
        {
            if (goods == null)
                throw new ArgumentNullException("goods");
            // Goods without a Config are skipped silently here. The history and price-volume
            // methods throw ArgumentException in the same case.
            if (goods.Config == null)
                return;
            // A length of 0 is allowed; only negative lengths throw.
            if (length < 0)
                throw new ArgumentException("length");
            AddinConsole.FileLog.Write(string.Format("请求分笔:{0}笔 Goods:{1}", length, goods));
            ReqHisQuoteMultiLine req = new ReqHisQuoteMultiLine();
            req.DataLen = length.ToString();
            req.ExchangeId = goods.ExchangeCode;
            req.GoodsCode = goods.GoodsCode;
            req.Sort = string.Empty + goods.Sort;
            req.Type = string.Empty + 'w';
            // Only StartTime is set, as the full date and time of the goods' clear time. EndTime
            // is left unset, which asks for tick trades from the clear time onward.
            req.StartTime = GroupConfigManager.GetClearTime(goods).ToString("yyyy-MM-dd HH:mm:ss");
            //a.服务器索引
            int index = GetServerIndex(req.ExchangeId, req.Sort);

            //b.如果往主中心所
            if (goods.ExchangeCode == QuoteCategoryManager.NominalExchangeCode && index == 999 &&
                goods.ExchangeCode != "250" && !string.IsNullOrEmpty(goods.SectorCode) && !string.IsNullOrEmpty(goods.RelevanceCode))
            {
                req.ExchangeId = goods.SectorCode;
            }
            // A single-row table goes straight to RequestHisQuote with no batching. If the index
            // has no linker, the request is dropped without notice.
            XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
            ConverPack pack = new ConverPack();
            rows.Add(pack.ReqHisQuoteMultiLineToRow(req));

            //发送请求
            RequestHisQuote(ReqHisQuote.ReqHisQuoteMultiLine, rows, index);
        }

        public static void RequestGoodsChangeHistory(QuoteGoods goods, int length, DateTime exchangtime)
        {
            if (goods == null)
                throw new ArgumentNullException("goods");
            if (goods.Config == null)
                throw new ArgumentException("goods");
            if (length < 0)
                throw new ArgumentException("length");
            AddinConsole.FileLog.Write(string.Format("请求历史{0}分笔:{1}笔 Goods:{2}", exchangtime, length, goods));
            ReqHisQuoteMultiLine req = new ReqHisQuoteMultiLine();
            req.DataLen = length.ToString();
            req.ExchangeId = goods.ExchangeCode;
            req.GoodsCode = goods.GoodsCode;
            req.Sort = string.Empty + goods.Sort;
            req.Type = string.Empty + 'w';
            // The window runs from the given day at the clear time to the next day at the clear
            // time. Example: a clear time of 16:00:00 on day D gives a start of D 16:00:00 and an
            // end of D+1 16:00:00. The time of day in exchangtime is ignored.
            req.StartTime = (exchangtime.ToString("yyyy-MM-dd") + " " + GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss"));
            req.EndTime = (exchangtime.AddDays(1).ToString("yyyy-MM-dd") + " " + GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss"));
            //a.服务器索引
            int index = GetServerIndex(req.ExchangeId, req.Sort);

            //b.如果往主中心所
            if (goods.ExchangeCode == QuoteCategoryManager.NominalExchangeCode && index == 999 &&
                goods.ExchangeCode != "250" && !string.IsNullOrEmpty(goods.SectorCode) && !string.IsNullOrEmpty(goods.RelevanceCode))
            {
                req.ExchangeId = goods.SectorCode;
            }
            XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
            ConverPack pack = new ConverPack();
            rows.Add(pack.ReqHisQuoteMultiLineToRow(req));

            //发送请求
            RequestHisQuote(ReqHisQuote.ReqHisQuoteMultiLine, rows, index);
        }

        /// <summary>
        /// Same flow as RequestGoodsChange, but it asks for type 'a' instead of 'w', and it throws
        /// rather than returning when Config is null.
        /// </summary>
        public static void RequestPriceVolume(QuoteGoods goods, int length)
        {
            if (goods == null)
                throw new ArgumentNullException("goods");
            if (goods.Config == null)
                throw new ArgumentException("goods");
            if (length < 0)
                throw new ArgumentException("length");
            AddinConsole.FileLog.Write(string.Format("请求分价{0}笔 Goods:{1}", length, goods));
            ReqHisQuoteMultiLine req = new ReqHisQuoteMultiLine();
            req.DataLen = length.ToString();
            req.ExchangeId = goods.ExchangeCode;
            req.GoodsCode = goods.GoodsCode;
            req.Sort = string.Empty + goods.Sort;
            req.Type = string.Empty + 'a';
            req.StartTime = GroupConfigManager.GetClearTime(goods).ToString("yyyy-MM-dd HH:mm:ss");
            //a.服务器索引
            int index = GetServerIndex(req.ExchangeId, req.Sort);

            //b.如果往主中心所
            if (goods.ExchangeCode == QuoteCategoryManager.NominalExchangeCode && index == 999 &&
                goods.ExchangeCode != "250" && !string.IsNullOrEmpty(goods.SectorCode) && !string.IsNullOrEmpty(goods.RelevanceCode))
            {
                req.ExchangeId = goods.SectorCode;
            }
            XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
            ConverPack pack = new ConverPack();
            rows.Add(pack.ReqHisQuoteMultiLineToRow(req));

            //发送请求
            RequestHisQuote(ReqHisQuote.ReqHisQuoteMultiLine, rows, index);
        }

        /// <summary>
        /// Builds one type 'x' request per goods item and groups the rows by server index. Unlike
        /// RequestTikQuote, there is no 60-row cap and no rerouting to the sector code.
        /// </summary>
        public static void RequestConditionVigilanceExtendInfom(Collection<QuoteGoods> goodslist)
        {
            if (goodslist == null)
                throw new ArgumentNullException("goodslist");
            if (goodslist.Count == 0)
                return;
            Dictionary<int, XmlDataTable> connector = new Dictionary<int, XmlDataTable>();
            ReqHisQuoteMultiLine req = null;
            XmlDataTable table = null;
            ConverPack pack = new ConverPack();
            foreach (QuoteGoods goods in goodslist)
            {
                // Items without a Config are skipped because the request window is built from
                // Config.TradeDate.
                if (goods.Config == null)
                    continue;
                req = new ReqHisQuoteMultiLine();
                // A DataLen of "0" is sent, so the amount is limited only by the time window.
                req.DataLen = "0";
                req.ExchangeId = goods.ExchangeCode;
                req.GoodsCode = goods.GoodsCode;
                req.Sort = string.Empty + goods.Sort;
                req.Type = string.Empty + 'x';
                // In a .NET custom format the "/" is replaced by the current culture's date
                // separator. The text here can therefore differ from the hyphenated dates used
                // elsewhere in this file.
                req.StartTime = goods.Config.TradeDate.ToString("yyyy/MM/dd") + " " +
                                     GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss");
                req.EndTime = goods.Config.TradeDate.AddDays(1).ToString("yyyy/MM/dd") + " " +
                                     GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss");
                //a.服务器索引
                int index = GetServerIndex(req.ExchangeId, req.Sort);

                // Rows for the same server share one table, so each server gets a single request
                // however many goods map to it. Index 0 is grouped like any other index.
                if (connector.ContainsKey(index))
                {
                    connector[index].Add(pack.ReqHisQuoteMultiLineToRow(req));
                }
                else
                {
                    table = new XmlDataTable(Guid.NewGuid().ToString());
                    table.Add(pack.ReqHisQuoteMultiLineToRow(req));
                    connector.Add(index, table);
                }
            }

            {
                QuoteLinker linker = null;
                foreach (KeyValuePair<int, XmlDataTable> pair in connector)
                {
                    linker = netlinkerList[pair.Key];
                    if (linker != null)
                    {
                        // Each grouped table goes out through the linker's own vigilance request
                        // method, not through RequestQuoteData.
                        linker.RequestConditionVigilanceExtendInfom(ReqHisQuote.RequestConditionVigilanceExtendInfom, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same one-day window as RequestGoodsChangeHistory, but it asks for type 'a'. The dates
        /// use the culture-dependent "/" separator rather than hyphens.
        /// </summary>
        public static void RequestPriceVolumeHistory(QuoteGoods goods, int length, DateTime exchangtime)
        {
            if (goods == null)
                throw new ArgumentNullException("goods");
            if (goods.Config == null)
                throw new ArgumentException("goods");
            if (length < 0)
                throw new ArgumentException("length");
            AddinConsole.FileLog.Write(string.Format("请求历史{0}分价:{1}笔 Goods:{2}", exchangtime, length, goods));
            ReqHisQuoteMultiLine req = new ReqHisQuoteMultiLine();
            req.DataLen = length.ToString();
            req.ExchangeId = goods.ExchangeCode;
            req.GoodsCode = goods.GoodsCode;
            req.Sort = string.Empty + goods.Sort;
            req.Type = string.Empty + 'a';
            req.StartTime = (exchangtime.ToString("yyyy/MM/dd") + " " + GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss"));
            req.EndTime = (exchangtime.AddDays(1).ToString("yyyy/MM/dd") + " " + GroupConfigManager.GetClearTime(goods).ToString("HH:mm:ss"));
            //a.服务器索引
            int index = GetServerIndex(req.ExchangeId, req.Sort);

            //b.如果往主中心所
            if (goods.ExchangeCode == QuoteCategoryManager.NominalExchangeCode && index == 999 &&
                goods.ExchangeCode != "250" && !string.IsNullOrEmpty(goods.SectorCode) && !string.IsNullOrEmpty(goods.RelevanceCode))
            {
                req.ExchangeId = goods.SectorCode;
            }
            XmlDataTable rows = new XmlDataTable(Guid.NewGuid().ToString());
            ConverPack pack = new ConverPack();
            rows.Add(pack.ReqHisQuoteMultiLineToRow(req));

            //发送请求
            RequestHisQuote(ReqHisQuote.ReqHisQuoteMultiLine, rows, index);
        }

        /// <summary>
        /// 请求列表数据
        /// </summary>
        /// <param name="bCode"></param>
        /// <param name="data"></param>
        /// <param name="bIsMultiCol">是否多事件</param>
        public static void RequestHisQuoteSortCode(bool bCode, ICollection<ReqHisQuoteSort> data, bool bIsMultiCol)
        {
            // Maps each server index to a table of rows for that server. Every table is sent once,
            // after all rows have been added.
            Dictionary<int, XmlDataTable> connector = new Dictionary<int, XmlDataTable>();
            ConverPack pack = new ConverPack();
            if (bCode)
            {
                //请求商品列表
                foreach (ReqHisQuoteSort s in data)
                {
                    // The goods-list branch queues a row for every item. It does not check that
                    // netlinkerList holds the index, because RequestHisQuote does that check at
                    // send time.
                    int index = GetServerIndex(s.ExchangeId, s.Sort);
                    AddSendQuest(index, pack.ReqHisQuoteSortCodeToRow(s), connector);
                }
            }
            else
            {
                //请求订阅分类列表
                foreach (ReqHisQuoteSort s in data)
                {
                    int index = GetServerIndex(s.ExchangeId, s.Sort);

                    // The category branch queues rows only for server indexes that already have a
                    // connection entry.
                    if (netlinkerList.ContainsKey(index))
                    {
                        //多时间
                        if (bIsMultiCol)
                        {
                            // With bIsMultiCol set, each row is built with the multi-column group
                            // layout instead of the basic one.
                            AddSendQuest(index, pack.ReqHisQuoteSortGroupToRowMultiCol(s), connector);
                        }
                        //基本
                        else
                        {
                            AddSendQuest(index, pack.ReqHisQuoteSortGroupToRow(s), connector);
                        }
                    }
                }
            }
            //统一发送请求
            if (bIsMultiCol)
            {
                // The request code depends only on bIsMultiCol, including for rows built in the
                // goods-list branch.
                foreach (KeyValuePair<int, XmlDataTable> pair in connector)
                {
                    RequestHisQuote(ReqHisQuote.ReqHisQuoteSortMultiCol, pair.Value, pair.Key);
                }
            }
            else
            {
                foreach (KeyValuePair<int, XmlDataTable> pair in connector)
                {
                    RequestHisQuote(ReqHisQuote.ReqHisQuoteSort, pair.Value, pair.Key);
                }
            }

        }

        private static void RequestHisQuote(ReqHisQuote reqCode, XmlDataTable rows, int serverId)
        {
            // An unknown serverId, including 0, makes the request vanish with no error or log.
            if (netlinkerList.ContainsKey(serverId))
            {
                QuoteLinker linker = netlinkerList[serverId];
                linker.RequestQuoteData(reqCode, rows);
            }
        }

        /// <summary>
        /// 请求历史图表数据
        /// </summary>
        /// <param name="hisArgs"></param>
        public static void RequestHisQuoteChart(ReqViewHisArgs hisArgs)
        {
            int connectIndex = GetServerIndex(hisArgs.ExchangeCode, hisArgs.WareSort);

            // Index 0 means the permission string has no entry for this exchange.
            if (connectIndex == 0)
                return;
            if (!netlinkerList.ContainsKey(connectIndex))
                return;
            QuoteLinker linker = netlinkerList[connectIndex];
            // This method has only the arguments, so it looks the goods item up to read its sector
            // and relevance codes. The replacement is written back into hisArgs, so the caller's
            // object keeps the rerouted exchange code.
            if (hisArgs.ExchangeCode == QuoteCategoryManager.NominalExchangeCode && connectIndex == 999 && hisArgs.ExchangeCode != "250")
            {
                QuoteGoods commondity = QuoteCategoryManager.FindGoods(hisArgs.ExchangeCode, hisArgs.WareCode);
                if (commondity != null && !string.IsNullOrEmpty(commondity.SectorCode) && !string.IsNullOrEmpty(commondity.RelevanceCode))
                {
                    hisArgs.ExchangeCode = commondity.SectorCode;
                }
            }
            if (linker != null)
            {
                #region 逐笔
                // ReqType is compared with the lowercased type string using ordinal,
                // case-sensitive ==. A ReqType in any other case falls through to the chart
                // branch.
                if (hisArgs.ReqType == EnumTypeToString.GetStringQuoteHistoryRequestType(QuoteHistoryRequestType.SendDetailTrans).ToLower())
                {
                    // GetReqHisQuoteFB writes the type string without lowercasing it, so the type
                    // sent can differ in case from the ReqType that chose this branch.
                    linker.ReQuestMuHisQuote(GetReqHisQuoteFB(hisArgs));
                }
                #endregion

                #region 分价
                else if (hisArgs.ReqType == EnumTypeToString.GetStringQuoteHistoryRequestType(QuoteHistoryRequestType.SendPriceTotalVol).ToLower())
                {
                    linker.ReQuestMuHisQuote(GetReqHisQuoteFJ(hisArgs));
                }
                #endregion

                #region K线 以及分时
                else
                {
                    // Any other ReqType, such as K-line or intraday types, is sent with ReqType
                    // copied as is.
                    linker.ReQuestMuHisQuote(GetReqHisQuoteChart(hisArgs));
                }
                #endregion

            }
        }

        private static ReqHisQuoteMultiLine GetReqHisQuoteChart(ReqViewHisArgs args)
        {
            return GetReqHisQuoteMultiLine(args.ExchangeCode,
                          args.WareCode,
                          args.WareSort,
                          args.ReqType,
                          args.DataLen.ToString(),
                          args.StartTime,
                          args.EndTime);
        }

        private static ReqHisQuoteMultiLine GetReqHisQuoteFB(ReqViewHisArgs args)
        {
            return GetReqHisQuoteMultiLine(args.ExchangeCode,
                         args.WareCode,
                         args.WareSort,
                         EnumTypeToString.GetStringQuoteHistoryRequestType(QuoteHistoryRequestType.SendDetailTrans),
                         args.DataLen.ToString(),
                         args.StartTime,
                         args.EndTime);
        }

        private static ReqHisQuoteMultiLine GetReqHisQuoteFJ(ReqViewHisArgs args)
        {
            return GetReqHisQuoteMultiLine(args.ExchangeCode,
                          args.WareCode,
                          args.WareSort,
                          EnumTypeToString.GetStringQuoteHistoryRequestType(QuoteHistoryRequestType.SendPriceTotalVol),
                          args.DataLen.ToString(),
                          args.StartTime,
                          args.EndTime);
        }

        /// <summary>
        /// Copies the arguments into a new request object with no checks. Null or empty values pass
        /// through unchanged.
        /// </summary>
        private static ReqHisQuoteMultiLine GetReqHisQuoteMultiLine(string ExchangeId, string GoodsCode, string Sort, string Type, string DataLen, string StartTime, string EndTime)
        {
            return new ReqHisQuoteMultiLine
            {
                ExchangeId = ExchangeId,
                GoodsCode = GoodsCode,
                Sort = Sort,
                Type = Type,
                DataLen = DataLen,
                StartTime = StartTime,
                EndTime = EndTime
            };
        }

        /// <summary>
        /// Parses PremissionHelper.QuotePremission, which holds comma-separated entries of the form
        /// exchange_sort_index_. Example: with ",10_0_7_a,20_3_12_b", exchange "20" with sort "3"
        /// matches ",20_3_" and yields "12". Exchange "10" with no sort matches ",10_" and skips
        /// one field to yield "7". The method returns 0 when nothing matches or the text is not a
        /// number.
        /// </summary>
        private static int GetServerIndex(string exchange, string sort)
        {
            int index = 0;
            if (string.IsNullOrEmpty(sort))
                sort = "0";
            // The leading comma makes the first entry match like the others. Because each key also
            // starts with a comma, exchange "2" cannot match an entry for exchange "20".
            string section = "," + PremissionHelper.QuotePremission;
            string key = "";
            bool bSortnull = false;
            if (string.IsNullOrEmpty(sort) || sort == "0")
            {
                key = "," + exchange + "_";
                bSortnull = true;
            }
            else
                key = "," + exchange + "_" + sort + "_";

            int iS = section.IndexOf(key);
            // If the exact exchange-and-sort key is absent, the search falls back to the first
            // entry for that exchange regardless of its sort.
            if (iS < 0 && sort != "0")
            {
                key = "," + exchange + "_";
                bSortnull = true;
                iS = section.IndexOf(key);
            }
            //权限中没有该交易所
            if (iS < 0)
                return index;
            // This value is overwritten in both branches below, so only the branch-specific
            // positions count.
            int iE = section.IndexOf("_", iS + 1);
            if (bSortnull)
            {
                iS = section.IndexOf("_", iS + key.Length);
                iE = section.IndexOf("_", iS + 1);
            }
            else
            {
                iS = section.IndexOf(key);
                iE = section.IndexOf("_", iS + key.Length);
            }
            string indexText = null;
            if (bSortnull)
            {
                // In the exchange-only case, iS and iE are the underscores around the third field,
                // so the index is the text between them.
                indexText = section.Substring(iS + 1, iE - iS - 1);
            }
            else
            {
                // In the exchange-and-sort case, the index is the text from the end of the key up
                // to the next underscore.
                indexText = section.Substring(iS + key.Length, iE - iS - key.Length);
            }
            // A failed parse leaves index at 0, the same result as a missing permission, so
            // callers skip the request.
            int.TryParse(indexText, out index);

            return index;
        }

        public static void RequestMine(ReqViewHisArgs hisArgs)
        {
            // If the goods item is not found, the sort sent is "0".
            QuoteGoods commondity = QuoteCategoryManager.FindGoods(hisArgs.ExchangeCode, hisArgs.WareCode);
            int sort = 0;
            if (commondity != null)
                sort = commondity.Sort;
            ConverPack pack = new ConverPack();
            // The pack values are, in order: function code, exchange, ware code, start time, end
            // time and sort. The two extra requests below use the same order.
            AppLink.RequestData((int)AppFunction.InformationMine, pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestXXDL), new object[] { EnumTypeToString.GetStringAppFunctionCode(AppFunction.InformationMine), hisArgs.ExchangeCode, hisArgs.WareCode, hisArgs.StartTime, hisArgs.EndTime, sort.ToString() }), PrimaryFunction.ResData);
            // For exchanges "81", "17" and "18", two more requests are sent with the same
            // arguments, one with the simplified function code and one with the reright function
            // code.
            if (hisArgs.ExchangeCode == "81"
                || hisArgs.ExchangeCode == "17"
                || hisArgs.ExchangeCode == "18")
            {
                AppLink.RequestData((int)AppFunction.InformationMineSimply, pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestXXDL), new object[] { EnumTypeToString.GetStringAppFunctionCode(AppFunction.InformationMineSimply), hisArgs.ExchangeCode, hisArgs.WareCode, hisArgs.StartTime, hisArgs.EndTime, sort.ToString() }), PrimaryFunction.ResData);
                AppLink.RequestData((int)AppFunction.InformationMineReright, pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestXXDL), new object[] { EnumTypeToString.GetStringAppFunctionCode(AppFunction.InformationMineReright), hisArgs.ExchangeCode, hisArgs.WareCode, hisArgs.StartTime, hisArgs.EndTime, sort.ToString() }), PrimaryFunction.ResData);
            }
        }

        /// <summary>
        /// 获取因子索引表格
        /// </summary>
        /// <param name="time"></param>
        public static void RequestConditionIndex(string time)
        {
            ConverPack pack = new ConverPack();
            // The factor list request uses the cache-data pack and carries the given time. The
            // factor option request below uses the function-code-only pack and takes no time.
            AppLink.RequestData((int)AppFunction.FactorList, pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestCacheData), new object[] { EnumTypeToString.GetStringAppFunctionCode(AppFunction.FactorList), time }),
                PrimaryFunction.ResData);
            AppLink.RequestData((int)AppFunction.FactorOption, pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestOnlyFunCode), new object[] { EnumTypeToString.GetStringAppFunctionCode(AppFunction.FactorOption) }), PrimaryFunction.ResData);
        }
    }
}
