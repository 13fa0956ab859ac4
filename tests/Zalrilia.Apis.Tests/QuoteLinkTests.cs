/*
 * Tests the quote side of LinkerManager: subscribed ticks, history requests routed to the quote
 * link that the user's rights name, the trading calendar held in GroupConfigManager, control
 * messages pushed to visible goods, and the goods list that replaces the cached quote menu. Each
 * test logs on through StandInEnv with quote links 1, 2 and 999, or some of them. It then sends
 * requests and waits for the matching event, and it starts server pushes with env.Server.Command.
 * Connect also waits until the configs for "81 0" and "82 5" are stored before a test goes on. One
 * calendar test serves a raw 't' frame from its own TcpListener to check how a record's bytes are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.CommBiz.DataModel;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Communication;
using Zalrilia.Messages;
using Zalrilia.Quote;
using CommBizResponse = Zalrilia.Apis.CommBiz.ResponseEventArgs;

namespace Zalrilia.Apis.Tests
{
    /// <summary>
    /// Ticks, history, trading calendar, control signals, the trade-quote goods list.
    /// </summary>
    public class QuoteLinkTests
    {
        /// <summary>
        /// Returns null instead of throwing while no config with that id exists yet, so WaitUntil
        /// can poll on it. The read is done under GroupConfigManager.SyncRoot.
        /// </summary>
        private static GoodsGroupConfig Config(string id)
        {
            lock (GroupConfigManager.SyncRoot)
            {
                return GroupConfigManager.Configs.Contains(id) ? GroupConfigManager.Configs[id] : null;
            }
        }

        private static QuoteGoods Goods(string exchange, string code, int sort)
        {
            QuoteGoods goods = new QuoteGoods(exchange, code);
            goods.Sort = sort;
            return goods;
        }

        /// <summary>
        /// Log-on, quote links 1, 2 and 999, and the trade dates of every link.
        /// </summary>
        private static void Connect(StandInEnv env)
        {
            env.LogOnWithQuotes(1, 2, 999);
            LinkerManager.RequestExchangeDate();
            // A config id joins exchange and sort with a space, as in "81 0" and "82 5".
            StandInEnv.WaitUntil(() => Config("81 0") != null && Config("82 5") != null);
        }

        [Fact]
        public void SubscribedTicksArriveParsed()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOnWithQuotes(1, 2, 999);
                LinkerManager.RequestNotifyQuote(new List<QuoteGoods> { Goods("81", "00700", 0) });
                // Three ticks arrive for the one subscription, and counts 1 to 3 take them in
                // order of arrival.
                TikQuote first = env.WaitFor<ResponseTikQuoteEventArgs>(e => true).TikQuote;
                TikQuote mine = env.WaitFor<ResponseTikQuoteEventArgs>(e => true, 2).TikQuote;
                TikQuote gaps = env.WaitFor<ResponseTikQuoteEventArgs>(e => true, 3).TikQuote;

                Assert.Equal("00700", first.Goods.GoodsCode);
                Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 5), first.Time);
                Assert.Equal(420.00m, first[QuoteTikPart.LastPrice]);
                Assert.Equal(500, first[QuoteTikPart.LastLot]);
                // TotalLot comes back as long while LastLot is an int, so the expected values
                // differ in type.
                Assert.Equal(500L, first[QuoteTikPart.TotalLot]);
                Assert.Equal(3, mine[QuoteTikPart.BuyMyLot1]);
                // Price and lot parts the reply leaves out read as null.
                Assert.Null(gaps[QuoteTikPart.SellPrice2]);
                Assert.Null(gaps[QuoteTikPart.BuyLot2]);

                env.Server.Command("tick 81 00700 LastPrice=421.00 LastLot=100");
                // The pushed tick is matched by its new LastPrice, which skips the ticks recorded
                // earlier.
                TikQuote pushed = env.WaitFor<ResponseTikQuoteEventArgs>(e => 421.00m.Equals(e.TikQuote[QuoteTikPart.LastPrice])).TikQuote;
                Assert.Equal(100, pushed[QuoteTikPart.LastLot]);
            }
        }

        [Fact]
        public void HistoryRequestsGoToTheLinkOfTheRights()
        {
            using (StandInEnv env = new StandInEnv())
            {
                Connect(env);
                QuoteGoods tencent = Goods("81", "00700", 0);
                QuoteGoods gold = Goods("82", "AUTD", 5);
                LinkerManager.RequestGoodsChange(tencent, 10);
                LinkerManager.RequestPriceVolume(gold, 10);
                LinkerManager.RequestTikQuote(new List<QuoteGoods> { tencent }, QuoteHistoryRequestType.CODE_QUOTETIK);
                LinkerManager.RequestHisQuoteSortCode(false, new List<ReqHisQuoteSort> { new ReqHisQuoteSort { ExchangeId = "82", Sort = "5", SortType = "s" } }, false);
                LinkerManager.RequestHisQuoteChart(new ReqViewHisArgs { ExchangeCode = "81", WareCode = "00700", WareSort = "0", ReqType = "k", DataLen = 10 });
                LinkerManager.RequestConditionVigilanceExtendInfom(new Collection<QuoteGoods> { tencent });

                // Waits for a raw byte[] response whose function code equals the given letter and
                // checks which quote link it came on. It then parses the UTF-8 XML after the first
                // byte, which holds that letter, as in the 't' frame built below.
                Func<char, ServerType, XmlDataSet> reply = (type, server) =>
                {
                    CommBizResponse e = env.WaitFor<CommBizResponse>(r => r.Data is byte[] && r.FunCode == type);
                    Assert.Equal(server, e.ServerType);
                    byte[] data = (byte[])e.Data;
                    return MessageDataResolver.ToXmlDataSet(Encoding.UTF8.GetString(data, 1, data.Length - 1));
                };
                // Exchange 81 requests are expected on QuoteServer1 and exchange 82 requests on
                // QuoteServer2.
                Assert.Equal(4, reply('w', ServerType.QuoteServer1)[0].Count);
                XmlDataSet prices = reply('a', ServerType.QuoteServer2);
                Assert.Equal(3, prices[0].Count);
                Assert.Equal("419.80", reply('q', ServerType.QuoteServer1)[0][0]["LastPrice"].Value);
                Assert.Equal(2, reply('s', ServerType.QuoteServer2)[0].Count);
                Assert.Equal(4, reply('k', ServerType.QuoteServer1)[0].Count);
                Assert.Equal(1, reply('x', ServerType.QuoteServer1)[0].Count);

                // guest's rights hold exchange 81 only: a chart of exchange 250 goes to no link
                LinkerManager.CloseAllLinker();
                NetLinker.ApplicotionLogOn = false;
                Assert.Equal(LogOnState.Success, env.LogOn("guest", "guest123").State);
                // The quote links are created again after the new log-on, and the wait takes link
                // 1's second Enabled.
                LinkerManager.CreateQuoteLinker();
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Enabled, 2);
                LinkerManager.RequestHisQuoteChart(new ReqViewHisArgs { ExchangeCode = "250", WareCode = "AU100", WareSort = "23", ReqType = "k", DataLen = 10 });
                LinkerManager.RequestHisQuoteChart(new ReqViewHisArgs { ExchangeCode = "81", WareCode = "00700", WareSort = "0", ReqType = "k", DataLen = 10 });
                // Only one 'k' reply follows, and it is for exchange 81, so the 250 request was
                // never sent.
                byte[] chart = (byte[])env.WaitFor<CommBizResponse>(r => r.Data is byte[] && r.FunCode == 'k', 2).Data;
                Assert.Equal("81", MessageDataResolver.ToXmlDataSet(Encoding.UTF8.GetString(chart, 1, chart.Length - 1)).Primary["ExchangeId"].Value);
            }
        }

        [Fact]
        public void TradingCalendarFillsDatesTimesAndHistory()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOnWithQuotes(1, 2, 999);
                // The test waits for the three nominal quote rows before asking for dates.
                StandInEnv.WaitUntil(() => Caches.MemoryData[MemoryCacheType.NominalQuote].Rows.Count == 3);
                LinkerManager.RequestExchangeDate();

                GoodsGroupConfigEventArgs date = env.WaitFor<GoodsGroupConfigEventArgs>(e => e.Config.Id == "81 0");
                Assert.Equal(new DateTime(2026, 12, 10), date.Config.TradeDate);
                StandInEnv.WaitUntil(() => Config("250 23") != null && Config("250 23").Mark != null);
                Assert.Equal("0900,1130,1330,1530,2000,2330", Config("250 23").Mark);
                // The expected clear time is one minute before the first time in Mark: 0900 gives
                // 0859.
                Assert.Equal(new DateTime(2026, 12, 10, 8, 59, 0), GroupConfigManager.GetClearTime(Goods("250", "AU100", 23)));

                GoodsGroupConfigEventArgs history = env.WaitFor<GoodsGroupConfigEventArgs>(e => e.Config.HistoryMark != null && e.Config.Id == "250 0");
                Assert.Equal("0000,0000,0900,1530,0855,", history.Config.HistoryMark);
                // Asks for the history marks of one goods on a given day. The reply lands in the
                // "82 5" config's HistoryMark.
                LinkerManager.RequestHisOpenClose(Goods("82", "AUTD", 5), new DateTime(2026, 12, 9));
                history = env.WaitFor<GoodsGroupConfigEventArgs>(e => e.Config.HistoryMark != null && e.Config.Id == "82 5");
                Assert.Equal("2000,2330,0900,1530,0855,1955", history.Config.HistoryMark);
                StandInEnv.WaitUntil(() => ExchangeManager.ChangeList.Count == 2);

                // a quote server's 't' reply with two records of 39 bytes: each is read from its own bytes
                byte[] data = new byte[10 + 2 * 39];
                data[0] = (byte)'t';
                DateTime day = new DateTime(2026, 12, 8);
                // Each record holds the exchange in its first byte (81, then 82). At +3 it holds
                // the day as seconds since BasicDateTime. From +11 it holds six four-byte times,
                // one per hour from 9, at +11, +15, and so on up to +31.
                for (int at = 10; at < data.Length; at += 39)
                {
                    data[at] = (byte)(at == 10 ? 81 : 82);
                    BitConverter.GetBytes((int)(day - ApplicationParamater.BasicDateTime).TotalSeconds).CopyTo(data, at + 3);
                    for (int k = 0; k < 6; k++)
                    {
                        BitConverter.GetBytes((int)(day.AddHours(9 + k) - ApplicationParamater.BasicDateTime).TotalSeconds).CopyTo(data, at + 11 + 4 * k);
                    }
                }
                TcpListener listener = null;
                // Tries ports upward from 23000 until a listener starts. A SocketException means
                // the port is taken, so the loop moves to the next one.
                for (int port = 23000; listener == null; port++)
                {
                    try
                    {
                        listener = new TcpListener(IPAddress.Loopback, port);
                        listener.Start();
                    }
                    catch (SocketException)
                    {
                        listener = null;
                    }
                }
                // Points a quote link at this listener, so the test itself accepts the connection
                // and writes the frame.
                LinkerManager.InitQuoteLinker(new Collection<ServerInfo> { new ServerInfo(ServerType.QuoteServer1, "127.0.0.1", (short)((IPEndPoint)listener.LocalEndpoint).Port, ServerLevel.MasterServer) });
                using (TcpClient server = listener.AcceptTcpClient())
                {
                    // The frame goes out with tag 1 and ReqHisQuoteMultiLine as its second tag.
                    byte[] frame = new Datagram(1, (ushort)ReqHisQuote.ReqHisQuoteMultiLine, data).ToBytes();
                    server.GetStream().Write(frame, 0, frame.Length);
                    history = env.WaitFor<GoodsGroupConfigEventArgs>(e => e.Config.HistoryMark != null && e.Config.Id == "82 0");
                    // The exchange-82 record's six hourly times are expected back in order as 0900
                    // through 1400.
                    Assert.Equal("0900,1000,1100,1200,1300,1400", history.Config.HistoryMark);
                }
                listener.Stop();
            }
        }

        [Fact]
        public void ControlSignalsReachTheGoodsOnScreen()
        {
            using (StandInEnv env = new StandInEnv())
            {
                Connect(env);
                QuoteGoods tencent = Goods("81", "00700", 0);
                QuoteGoods gold = Goods("82", "AUTD", 5);
                // Last and the cached changes entry are set so the test can see the close message
                // reset Last to zero and remove that entry.
                tencent.Last = 420m;
                QuoteCategoryManager.VisibleGoods = new List<QuoteGoods> { tencent, gold };
                GoodsChangeManager.Changes["81 00700"] = "cached changes";

                // The close command for exchange 81, sort 0 carries the next trade date, which is
                // expected to reach Config("81 0").
                env.Server.Command("close 81 0 - 20261211");
                QuoteControlMessageEventArgs closed = env.WaitFor<QuoteControlMessageEventArgs>(e => true);
                // Assert.Same requires the very goods object placed in VisibleGoods, not a copy.
                Assert.Same(tencent, closed.Goods);
                Assert.Equal(QuoteControlMessage.封市, closed.Message);
                Assert.Equal(0m, tencent.Last);
                Assert.Equal(new DateTime(2026, 12, 11), Config("81 0").TradeDate);
                Assert.False(GoodsChangeManager.Changes.ContainsKey("81 00700"));

                env.Server.Command("settle 82 AUTD 613.5");
                QuoteControlMessageEventArgs settled = env.WaitFor<QuoteControlMessageEventArgs>(e => e.Message == QuoteControlMessage.结算价);
                Assert.Same(gold, settled.Goods);
                Assert.Equal(613.5m, gold.Settle);
                // The settle price is expected on both Settle and Last.
                Assert.Equal(613.5m, gold.Last);
            }
        }

        [Fact]
        public void TradeQuoteGoodsReplaceTheCachedMenu()
        {
            using (StandInEnv env = new StandInEnv())
            {
                // A stale menu row is added before log-on. The goods list from link 999 is
                // expected to replace it.
                DataTable menu = Caches.MemoryData[MemoryCacheType.QuoteMenu];
                DataRow stale = menu.NewRow();
                stale["Exchange"] = "250";
                stale["SecCode"] = "OLD";
                menu.Rows.Add(stale);

                env.LogOnWithQuotes(999);
                DataTable nominal = Caches.MemoryData[MemoryCacheType.NominalQuote];
                StandInEnv.WaitUntil(() => nominal.Rows.Count == 3 && Config("82 23") != null);

                Assert.True(env.Seen("250"));
                lock (menu)
                {
                    // Lookups use the menu's (Exchange, SecCode) primary key. AU100 is expected
                    // under sort 23 and sector 82, and OLD is expected to be gone.
                    Assert.Null(menu.Rows.Find(new object[] { "250", "OLD" }));
                    Assert.Equal("23", menu.Rows.Find(new object[] { "250", "AU100" })["Sort"]);
                    Assert.Equal("82", menu.Rows.Find(new object[] { "250", "AU100" })["SectorCode"]);
                }
                // The nominal quote row for AU100 is expected to carry its spell and name columns.
                Assert.Equal("XHHJ", nominal.Select("Value2='AU100'")[0]["Spell"]);
                Assert.Equal("现货黄金", nominal.Select("Value2='AU100'")[0]["Name"]);
            }
        }
    }
}
