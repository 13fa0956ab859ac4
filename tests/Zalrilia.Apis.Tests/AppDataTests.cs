/*
 * Exercises application-server replies through StandInEnv. Each test logs on and sends requests,
 * either through LinkerManager helpers or the Request helper, then blocks on env.WaitForData for
 * the function code it expects and checks the decoded payload. The cases cover cached lists asked
 * for with and without a since-time, and news, notice, warrant and extended-quote replies. They
 * also cover chart history filled by RequestMine, replies whose request left the exchange or the
 * code empty, and the factor list, options, content and distil tables. Every test opens its own
 * StandInEnv in a using block, and chart tests first clear QuoteChartManager's static cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Xunit;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.Communication;

namespace Zalrilia.Apis.Tests
{
    /// <summary>
    /// Cached lists, news and extended data, chart information, financial factors.
    /// </summary>
    public class AppDataTests
    {
        /// <summary>
        /// ConverPack.BuildXmlDataSet builds the pack for the given layout and fills it in order
        /// from values, and the result is sent on LinkerManager.AppLink under the function code.
        /// Every caller logs on first, so AppLink is set by the time this runs.
        /// </summary>
        private static void Request(int code, PackType layout, params object[] values)
        {
            LinkerManager.AppLink.RequestData(code, new ConverPack().BuildXmlDataSet(CreatePack.CreateRequestPack(layout), values));
        }

        [Fact]
        public void CachedListKeepsFilledValuesUnderAnyCase()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOn();
                // A null since-time asks for the whole list. The second request passes a time
                // string, and the test expects two of the three rows back.
                LinkerManager.RequestCache(64, null, null, null);
                CacheResponseData all = env.WaitForData<CacheResponseData>(AppFunction.ExchangeList);
                LinkerManager.RequestCache(64, "20261201090000", null, null);
                // The count 2 waits for the second ExchangeList reply, because the first one is
                // already recorded.
                CacheResponseData newer = env.WaitForData<CacheResponseData>(AppFunction.ExchangeList, 2);

                Assert.Equal(new DateTime(2026, 12, 9, 17, 0, 0), all.MDate);
                Assert.Equal(3, all.DataCollection.Count);
                Assert.Equal("香港交易所", all.DataCollection[0]["NAME"]);
                // A row whose Remark is not filled is expected to carry no Remark key at all, not
                // an empty entry.
                Assert.False(all.DataCollection[0].ContainsKey("Remark"));
                Assert.False(all.DataCollection[1].ContainsKey("Remark"));
                Assert.Equal(2, newer.DataCollection.Count);
            }
        }

        [Fact]
        public void EachReplyKindReachesResponse()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOn();
                // All five requests go out before any wait. Each WaitForData below picks its own
                // reply by function code, so the order of arrival does not matter.
                Request(102, PackType.RequestNews, "102", "81", "00700", "2", "0");
                Request(101, PackType.RequestNewsByRolling, "101", "", "", "10", "m1");
                Request(105, PackType.RequestNotice, "105", "G01", "");
                Request(106, PackType.RequestByExchangeWrtCodes, "106", "81", "12345");
                Request(107, PackType.RequestByExchangeSecCode, "107", "81", "00700");

                QuoteNews news = env.WaitForData<QuoteNews>(AppFunction.NewsList);
                Assert.Equal(2, news.List.Count);
                Assert.Equal("腾讯控股股东大会通告", news.List[0].Title);

                NewsResponseData rolling = env.WaitForData<NewsResponseData>(AppFunction.RollingNews);
                Assert.Equal(3, rolling.List.Count);
                // The mark passed as the last request value is expected back on the rolling-news
                // reply.
                Assert.Equal("m1", rolling.Mark);

                List<Notice> notices = env.WaitForData<List<Notice>>(AppFunction.NoticePublishRequest);
                // The notice IDs are compared as an ordered array, so the reply must keep its row
                // order.
                Assert.Equal(new[] { "3001", "3002" }, notices.ConvertAll(n => n.ID).ToArray());

                WarrantResponseData warrant = env.WaitForData<WarrantResponseData>(AppFunction.WarrantData);
                Assert.Equal("12345", warrant.GoodsCode);
                Assert.True(warrant.ExercisePrice > 0);

                ExtendInfoResponseData extend = env.WaitForData<ExtendInfoResponseData>(AppFunction.AdditionalQuoteData);
                Assert.Equal("00700", extend.GoodsCode);
                Assert.True(extend.YearHigh >= extend.YearLow && extend.YearLow > 0);
            }
        }

        [Fact]
        public void RequestMineFillsTheChart()
        {
            using (StandInEnv env = new StandInEnv())
            {
                // Counts RefreshChart raises. One RequestMine is expected to raise it three times.
                int refreshed = 0;
                EventHandler count = (s, e) => refreshed++;
                // Clearing the static chart cache first lets the counts below see only this
                // request's rows.
                QuoteChartManager.ChartClearCache();
                QuoteChartManager.RefreshChart += count;
                // The handler is removed in finally, so a timed-out wait does not leave it
                // attached to the static event for later tests.
                try
                {
                    env.LogOn();
                    LinkerManager.RequestMine(new ReqViewHisArgs { ExchangeCode = "81", WareCode = "00700", StartTime = "20260101", EndTime = "20261231" });
                    StandInEnv.WaitUntil(() => refreshed == 3);
                }
                finally
                {
                    QuoteChartManager.RefreshChart -= count;
                }
                Assert.Equal(3, QuoteChartManager.GetMineInfo("81", "00700").Count);
                Assert.Equal(2, QuoteChartManager.GetFQInfo("81", "00700").Count);
            }
        }

        [Fact]
        public void RepliesWithoutGoodsOrRowsAreDropped()
        {
            using (StandInEnv env = new StandInEnv())
            {
                QuoteChartManager.ChartClearCache();
                env.LogOn();
                // Only the last of these four requests, 103, is expected to raise a QuoteNews. The
                // 3027 request leaves the exchange empty, and the 4041 request leaves the code
                // empty.
                Request(102, PackType.RequestNews, "102", "81", "99999", "0", "0");
                Request(3027, PackType.RequestXXDL, "3027", "", "00700", "", "", "0");
                Request(4041, PackType.RequestXXDL, "4041", "81", "", "", "", "0");
                Request(103, PackType.RequestNews, "103", "81", "00005", "0", "0");

                // replies come in order: once the last is handled, the others were dropped
                env.WaitForData<QuoteNews>(AppFunction.CompanyNews);
                // Exactly one QuoteNews response in the whole log shows the 102 reply was dropped
                // as well.
                Assert.Single(env.All<CommBiz.ResponseEventArgs>(e => e.Data is QuoteNews));
                // No chart rows may be stored under keys with a missing exchange or code.
                Assert.Empty(QuoteChartManager.GetMineInfo("", "00700"));
                Assert.Empty(QuoteChartManager.GetFQInfo("81", ""));
            }
        }

        [Fact]
        public void FactorListOptionsContentAndDistil()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOn();
                // An empty argument asks for the factor list. Requests 4025 and 4027 carry
                // comma-separated id lists for exchange 81.
                LinkerManager.RequestConditionIndex("");
                Request(4025, PackType.RequestByExchangeSecCode, "4025", "81", "101,102");
                Request(4027, PackType.RequestByExchangeSecCode, "4027", "81", "1,2");

                Assert.Equal(3, env.WaitForData<CacheResponseData>(AppFunction.FactorList).DataCollection.Count);
                XmlDocument options = env.WaitForData<XmlDocument>(AppFunction.FactorOption);
                Assert.Equal(3, options.SelectNodes("/configuration/Translation/Row").Count);

                DataTable content = env.WaitForData<DataTable>(AppFunction.FactorContent);
                Assert.Equal(5, content.Rows.Count);
                // Row order is checked as well as values: the first content row has ID "4" and the
                // fifth has ID "2".
                Assert.Equal("4", content.Rows[0]["ID"]);
                Assert.Equal("23.5", content.Rows[1]["Value"]);
                Assert.Equal("2", content.Rows[4]["ID"]);

                DataTable distil = env.WaitForData<DataTable>(AppFunction.ReqDataDistllContent);
                Assert.Equal(3, distil.Rows.Count);
                // Find works only on a primary key, so the distil table must be keyed on ID plus
                // code.
                Assert.NotNull(distil.Rows.Find(new object[] { "2", "00700" }));
            }
        }
    }
}
