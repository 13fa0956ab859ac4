/*
 * Decodes messages from the quote back-end links and applies them to shared trading configuration.
 * Binary history replies carry trading-day records, six-slot open/close times and 39-byte
 * session-time records. These are written into the GoodsGroupConfig entries of
 * GroupConfigManager.Configs, and into ExchangeManager.ChangeList, under
 * GroupConfigManager.SyncRoot. Control signals for market close, market break and settlement price
 * act on QuoteCategoryManager.VisibleGoods. Every change is passed on through the
 * GoodsGroupConfigUp, GoodsGroupHistoryConfigAccept, HisResponse, QuoteControl and QuoteControl2
 * events, each raised with a null sender.
 */
using System;
using System.Collections.Generic;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.CommBiz.DataModel;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 行情后台连接器的管理类
    /// </summary>
    public static partial class LinkerManager
    {
        #region 分销行情后台消息

        /// <summary>
        /// Receives one history reply; the sender must be the NetLinker that received it, because
        /// its Id selects the exchange-code override and becomes the ServerType of the forwarded
        /// response.
        /// </summary>
        private static void netLinkers_HisQuoteMsg(object sender, HistoryQuoteEventArgs e)
        {
            NetLinker netLinker = (NetLinker)sender;

            // The first byte of the payload is the message type; it is widened to char and then
            // cast to QuoteHistoryRequestType for the switch.
            char cMsgType = '\0';

            // A payload of one byte or less returns here, so HisResponse is not raised for it
            // either.
            if (e.Data.Length > 1)
            {
                cMsgType = (char)e.Data[0];
            }
            else
            {
                return;
            }
            switch ((QuoteHistoryRequestType)cMsgType)
            {
                // Trading-day reply: a 10-byte header, then 6-byte records, each holding an
                // exchange byte, a goods-type byte and an Int32 count of seconds.
                case QuoteHistoryRequestType.b:

                    #region 交易日
                    // Shorter than the header means no records, and the method returns without
                    // raising HisResponse.
                    if (e.Data.Length < 10)
                        return;

                    // The whole scan runs under SyncRoot, because configs are looked up, created
                    // and updated in place and other handlers touch the same collection.
                    lock (GroupConfigManager.SyncRoot)
                    {
                        GroupConfigCollection configs = GroupConfigManager.Configs;
                        int iLen = e.Data.Length;
                        string QuoteExCode = string.Empty;
                        string strGoodsType = string.Empty;
                        DateTime tradeDate = DateTime.MinValue;
                        // The bound i + 6 <= iLen drops a trailing partial record; for example, a
                        // length of 22 reads records at 10 and 16 and then stops.
                        for (int i = 10; i + 6 <= iLen; i += 6)
                        {
                            // Byte.ToString gives the decimal digits, so an exchange byte 12 and a
                            // type byte 3 form the key "12 3".
                            QuoteExCode = e.Data[i].ToString();

                            // On link 999 the exchange byte is replaced by NominalExchangeCode
                            // unless that code is "250"; the same rule appears in the u and t
                            // cases.
                            if (netLinker.Id == 999 && QuoteCategoryManager.NominalExchangeCode != "250")
                            {
                                QuoteExCode = QuoteCategoryManager.NominalExchangeCode;
                            }

                            strGoodsType = e.Data[i + 1].ToString();
                            string key = QuoteExCode + " " + strGoodsType;

                            // The Int32 at offset i + 2 is read in machine byte order and counts
                            // seconds from ApplicationParamater.BasicDateTime.
                            int lDate = BitConverter.ToInt32(e.Data, i + 2);
                            tradeDate = DateTime.MinValue;
                            // Zero or negative seconds leave tradeDate at DateTime.MinValue, which
                            // still gets stored on the config below.
                            if (lDate > 0)
                            {
                                tradeDate = ApplicationParamater.BasicDateTime.AddSeconds(lDate);
                            }

                            // A goods type that is not numeric falls back to 0 before the cast to
                            // GoodsType.
                            int itype = 0;
                            if (!int.TryParse(strGoodsType, out itype))
                            {
                                itype = 0;
                            }

                            AddinConsole.FileLog.Write("接收来自" + netLinker.Id + "号行情服务的交易日数据:" + QuoteExCode + " " + strGoodsType + " Mark:" + tradeDate.ToShortDateString());

                            GoodsGroupConfig config = null;
                            GoodsType gType = (GoodsType)itype;
                            // An exchange-wide record updates the date on every config with this
                            // exchange code, whatever its goods type.
                            if (gType == GoodsType.交易所)
                            {
                                int cnt = UpdateGroupConfigByExchangeDate(QuoteExCode, tradeDate);
                                // A count of 0 means nothing matched, so a config is created and
                                // dated at the end of the loop; otherwise the matches are already
                                // dated and their events raised, so the loop goes on.
                                if (cnt == 0)
                                {
                                    config = new GoodsGroupConfig(QuoteExCode, gType);
                                    configs.Add(config);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // Other goods types are found by the "exchange type" key, and a
                                // new config is added when the key is absent.
                                if (configs.Contains(key))
                                {
                                    config = configs[key];
                                }
                                else
                                {
                                    config = new GoodsGroupConfig(QuoteExCode, gType);
                                    configs.Add(config);
                                }
                            }

                            // Sets the trade date and raises GoodsGroupConfigUp for the config
                            // that was found or created.
                            UpdateGroupConfigByExchangeDate(config, tradeDate);
                        }
                    }
                    #endregion

                    // Returning here means HisResponse is not raised for trading-day replies.
                    return;

                #region 开收盘信息
                // Open/close reply: exchange byte at 1, goods-type byte at 2, then six 4-byte
                // ASCII time fields at offsets 3, 7, 11, 15, 19 and 23.
                case QuoteHistoryRequestType.u:

                    // The last field ends at offset 26, so 27 bytes is the least needed for the
                    // fixed reads below.
                    if (e.Data.Length < 27)
                        return;

                    string ExcCode = e.Data[1].ToString();

                    if (netLinker.Id == 999 && QuoteCategoryManager.NominalExchangeCode != "250")
                    {
                        ExcCode = QuoteCategoryManager.NominalExchangeCode;
                    }

                    string goodsTypeCode = e.Data[2].ToString();

                    string goodsgroupKey = ExcCode + " " + goodsTypeCode;

                    string Open1 = string.Empty;
                    string Close1 = string.Empty;
                    string Open2 = string.Empty;
                    string Close2 = string.Empty;
                    string Open3 = string.Empty;
                    string Close3 = string.Empty;

                    int pos2 = 0;

                    // The fields arrive in the order Open1, Open2, Open3, Close1, Close2, Close3,
                    // which differs from the order of the parameters passed later.
                    int index = 3;
                    char h3 = (char)e.Data[index];
                    char h2 = (char)e.Data[index + 1];
                    char h1 = (char)e.Data[index + 2];
                    char h0 = (char)e.Data[index + 3];
                    Open1 = string.Empty + h3 + h2 + h1 + h0;
                    // Each field is cut at its first NUL byte; for example, '0','9',0,0 gives
                    // "09", and a NUL in the first byte gives "".
                    pos2 = Open1.IndexOf('\0', 0);
                    if (pos2 != -1) Open1 = pos2 > 0 ? Open1.Substring(0, pos2) : "";
                    pos2 = 0;


                    index = index + 4;
                    h3 = (char)e.Data[index];
                    h2 = (char)e.Data[index + 1];
                    h1 = (char)e.Data[index + 2];
                    h0 = (char)e.Data[index + 3];
                    Open2 = string.Empty + h3 + h2 + h1 + h0;
                    pos2 = Open2.IndexOf('\0', 0);
                    if (pos2 != -1) Open2 = pos2 > 0 ? Open2.Substring(0, pos2) : "";
                    pos2 = 0;

                    index = index + 4;
                    h3 = (char)e.Data[index];
                    h2 = (char)e.Data[index + 1];
                    h1 = (char)e.Data[index + 2];
                    h0 = (char)e.Data[index + 3];
                    Open3 = string.Empty + h3 + h2 + h1 + h0;
                    pos2 = Open3.IndexOf('\0', 0);
                    if (pos2 != -1) Open3 = pos2 > 0 ? Open3.Substring(0, pos2) : "";
                    pos2 = 0;

                    index = index + 4;
                    h3 = (char)e.Data[index];
                    h2 = (char)e.Data[index + 1];
                    h1 = (char)e.Data[index + 2];
                    h0 = (char)e.Data[index + 3];
                    Close1 = string.Empty + h3 + h2 + h1 + h0;
                    pos2 = Close1.IndexOf('\0', 0);
                    if (pos2 != -1) Close1 = pos2 > 0 ? Close1.Substring(0, pos2) : "";
                    pos2 = 0;


                    index = index + 4;
                    h3 = (char)e.Data[index];
                    h2 = (char)e.Data[index + 1];
                    h1 = (char)e.Data[index + 2];
                    h0 = (char)e.Data[index + 3];
                    Close2 = string.Empty + h3 + h2 + h1 + h0;
                    pos2 = Close2.IndexOf('\0', 0);
                    if (pos2 != -1) Close2 = pos2 > 0 ? Close2.Substring(0, pos2) : "";
                    pos2 = 0;

                    index = index + 4;
                    h3 = (char)e.Data[index];
                    h2 = (char)e.Data[index + 1];
                    h1 = (char)e.Data[index + 2];
                    h0 = (char)e.Data[index + 3];
                    Close3 = string.Empty + h3 + h2 + h1 + h0;
                    pos2 = Close3.IndexOf('\0', 0);
                    if (pos2 != -1) Close3 = pos2 > 0 ? Close3.Substring(0, pos2) : "";
                    pos2 = 0;

                    // Decoding happens outside the lock; only the config lookup and update are
                    // held under SyncRoot.
                    lock (GroupConfigManager.SyncRoot)
                    {
                        AddinConsole.FileLog.Write("接收来自" + netLinker.Id + "号行情服务的开收盘数据");
                        GroupConfigCollection configs = GroupConfigManager.Configs;

                        int itype = 0;
                        if (!int.TryParse(goodsTypeCode, out itype))
                        {
                            itype = 0;
                        }

                        GoodsType gType = (GoodsType)itype;

                        // An exchange-wide record rewrites the session times of every config with
                        // this exchange code; unlike the trading-day case, nothing is created when
                        // none match.
                        if (gType == GoodsType.交易所)
                        {
                            foreach (GoodsGroupConfig config in configs)
                            {
                                if (config.ExchangeCode == ExcCode)
                                {
                                    UpdateGoodsGroupConfigOpenClose(Open1, Close1, Open2, Close2, Open3, Close3, config);
                                }
                            }
                        }
                        else
                        {
                            // Other goods types use the "exchange type" key, adding a new config
                            // when the key is missing.
                            GoodsGroupConfig config = null;
                            if (configs.Contains(goodsgroupKey))
                            {
                                config = configs[goodsgroupKey];
                            }
                            else
                            {
                                config = new GoodsGroupConfig(ExcCode, gType);
                                configs.Add(config);
                            }

                            UpdateGoodsGroupConfigOpenClose(Open1, Close1, Open2, Close2, Open3, Close3, config);
                        }
                    }
                    // Like the trading-day case, this returns before HisResponse is raised.
                    return;
                #endregion

                #region 显示模式信息
                // Session-time reply: a 10-byte header, then 39-byte records holding an exchange
                // byte, a type byte, a trade date and six session times.
                case QuoteHistoryRequestType.t:

                    if (e.Data.Length < 10)
                        return;

                    // The loop's own i++ together with the manual advances inside moves i by
                    // exactly 39 per record.
                    for (int i = 10; i < e.Data.Length; i++)
                    {
                        // A tail shorter than one full record ends the scan.
                        if (e.Data.Length - i < 39)
                            break;

                        string QuoteExCode = e.Data[i].ToString();

                        if (netLinker.Id == 999 && QuoteCategoryManager.NominalExchangeCode != "250")
                        {
                            QuoteExCode = QuoteCategoryManager.NominalExchangeCode;
                        }

                        // The goods-type byte sits at record offset 1; the byte at offset 2 is
                        // skipped by the second increment.
                        i++;
                        int gType = e.Data[i];

                        i++;

                        i++;
                        DateTime tradeDate = DateTime.MinValue;
                        // The trade date is the Int32 at record offset 3, in seconds from
                        // BasicDateTime; zero or less leaves it at DateTime.MinValue.
                        int value = BitConverter.ToInt32(e.Data, i);
                        i += 4;
                        if (value > 0)
                        {
                            tradeDate = ApplicationParamater.BasicDateTime.AddSeconds(value);
                        }

                        string NightBegin = string.Empty;

                        // The extra advance skips record offsets 7 to 10, so NightBegin comes from
                        // offset 11 and the later fields from 15, 19, 23, 27 and 31.
                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        // Unlike the four fields below, NightBegin and NightEnd are formatted even
                        // when the value is 0, which yields the HHmm of BasicDateTime itself.
                        NightBegin = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");

                        string NightEnd = string.Empty;

                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        NightEnd = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");

                        string DayBegin = string.Empty;
                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        // A zero for DayBegin, DayEnd, DayStart or NightStart gives an empty slot,
                        // so Mark can hold adjacent commas.
                        if (value == 0)
                        {
                            DayBegin = string.Empty;
                        }
                        else
                        {
                            DayBegin = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");
                        }

                        string DayEnd = string.Empty;
                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        if (value == 0)
                        {
                            DayEnd = string.Empty;
                        }
                        else
                        {
                            DayEnd = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");
                        }

                        string DayStart = string.Empty;
                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        if (value == 0)
                        {
                            DayStart = string.Empty;
                        }
                        else
                        {
                            DayStart = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");
                        }

                        string NightStart = string.Empty;
                        i += 4;
                        value = BitConverter.ToInt32(e.Data, i);
                        if (value == 0)
                        {
                            NightStart = string.Empty;
                        }
                        else
                        {
                            NightStart = ApplicationParamater.BasicDateTime.AddSeconds(value).ToString("HHmm");
                        }
                        //每条记录39字节: 跳过本条余下的字节
                        i += 7;

                        // The change object is built for every record, but it is stored only when
                        // the trade date is valid.
                        ExchangeChange change = new ExchangeChange(QuoteExCode, gType, tradeDate);

                        // Six HHmm slots joined by commas in a fixed order; for example,
                        // "2100,0230,0900,1500,," when the last two are zero.
                        change.Mark = NightBegin + "," + NightEnd + "," + DayBegin + "," + DayEnd + "," + DayStart + "," + NightStart;
                        // Subscribers get a fresh config that is never added to Configs and
                        // carries only HistoryMark, sent once per record.
                        if (GoodsGroupHistoryConfigAccept != null)
                        {
                            GoodsGroupConfig config = new GoodsGroupConfig(QuoteExCode, (GoodsType)gType);
                            config.HistoryMark = change.Mark;
                            GoodsGroupHistoryConfigAccept(null, new GoodsGroupConfigEventArgs(config));
                        }

                        lock (GroupConfigManager.SyncRoot)
                        {
                            // Replacing the entry by change.Key keeps at most one entry per key in
                            // ChangeList, with the latest record winning.
                            if (tradeDate > DateTime.MinValue)
                            {
                                if (ExchangeManager.ChangeList.Contains(change.Key))
                                {
                                    ExchangeManager.ChangeList.Remove(ExchangeManager.ChangeList[change.Key]);
                                }
                                ExchangeManager.ChangeList.Add(change);
                            }
                        }
                    }
                    break;
                #endregion
                default:
                    break;
            }

            // Reached only for session-time replies and for unrecognised types, which are
            // forwarded raw with the link Id as ServerType.
            if (HisResponse != null)
            {
                HisResponse(null, new ResponseEventArgs((ServerType)netLinker.Id, (int)cMsgType, e.Data));
            }
        }

        /// <summary>
        /// Handles settlement-price control messages: each decoded entry can overwrite the settle
        /// and last price of the matching visible goods.
        /// </summary>
        private static void NetLinker_QuoteControl2(object sender, QuoteControlPriecEventArgs e)
        {
            // These locals live outside the loop, so an entry with a zero or empty field keeps the
            // value left by an earlier entry.
            string ExcCode = string.Empty;
            int Sort = 0;
            string TradeDate = string.Empty;
            decimal dValue = decimal.MinValue;
            DateTime dt = DateTime.MinValue;

            int count = e.GoodsInfoReckon.Count;
            for (int i = 0; i < count; i++)
            {
                GoodInfoReckon goodsInfo = new GoodInfoReckon();
                if (e.GoodsInfoReckon.GetGoodsInfo(i, ref goodsInfo))
                {
                    if (goodsInfo.ExchangeCode > 0)
                    {
                        ExcCode = goodsInfo.ExchangeCode.ToString();
                    }
                    if (goodsInfo.GoodsGroupCode > 0)
                    {
                        Sort = goodsInfo.GoodsGroupCode;
                    }
                    if (!string.IsNullOrEmpty(goodsInfo.HqCode))
                    {
                        TradeDate = goodsInfo.HqCode;
                    }
                    if (!string.IsNullOrEmpty(goodsInfo.TradeTime))
                    {
                        // A failed parse sets dt to DateTime.MinValue, while an empty TradeTime
                        // keeps the previous entry's time.
                        DateTime.TryParse(goodsInfo.TradeTime, out dt);
                    }
                    if (!string.IsNullOrEmpty(goodsInfo.ReckonData.ToString()))
                    {
                        // A failed parse leaves dValue at 0; before any parse it is
                        // decimal.MinValue.
                        decimal.TryParse(goodsInfo.ReckonData.ToString(), out dValue);
                    }
                    AddinConsole.FileLog.Write(ExcCode + " " + Sort + " " + TradeDate + "结算价信息:" + (QuoteControlMessage)goodsInfo.HqTradeStatus + " Time:" + goodsInfo.HqTradeDate);

                    QuoteControlMessage message = (QuoteControlMessage)goodsInfo.HqTradeStatus;

                    // Only the settlement-price status is acted on; other statuses are logged and
                    // then ignored.
                    if (message == QuoteControlMessage.结算价 && QuoteCategoryManager.VisibleGoods != null)
                    {
                        for (int j = 0; j < QuoteCategoryManager.VisibleGoods.Count; j++)
                        {
                            QuoteGoods goods = QuoteCategoryManager.VisibleGoods[j];

                            // Goods are matched by Id in the form "exchange goodsCode", using the
                            // possibly carried-over exchange code and this entry's GoodsCode.
                            if (goods.Id.Equals(ExcCode + " " + goodsInfo.GoodsCode))
                            {
                                goods.Settle = dValue;
                                goods.Last = dValue;
                                // The quote time is kept when no trade time was parsed.
                                if (!dt.Equals(DateTime.MinValue))
                                {
                                    goods.Time = dt;
                                }

                                if (QuoteControl2 != null)
                                {
                                    QuoteControl2(null, new QuoteControlMessageEventArgs(goods, (QuoteControlMessage)goodsInfo.HqTradeStatus));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles market control signals; only market close (封市) and market break (休市) change any
        /// state, and every entry is logged first.
        /// </summary>
        private static void netLinkers_QuoteCtrlMsg(object sender, QuoteControlEventArgs e)
        {
            // As in NetLinker_QuoteControl2, these carry over from earlier entries when an entry
            // leaves a field at zero or empty.
            string exCode = string.Empty;
            int sort = 0;
            string tradeDate = string.Empty;
            for (int i = 0; i < e.Content.Count; i++)
            {
                GoodInfo goodsInfo = new GoodInfo();
                if (e.Content.GetGoodsInfo(i, ref goodsInfo))
                {
                    if (goodsInfo.ExchangeCode > 0)
                    {
                        exCode = goodsInfo.ExchangeCode.ToString();
                    }
                    if (goodsInfo.GoodsGroupCode > 0)
                    {
                        sort = goodsInfo.GoodsGroupCode;
                    }
                    if (!string.IsNullOrEmpty(goodsInfo.HqCode))
                    {
                        tradeDate = goodsInfo.HqCode;
                    }
                    AddinConsole.FileLog.Write(exCode + " " + sort + " " + tradeDate + "收到控制信号:" + (QuoteControlMessage)goodsInfo.HqTradeStatus + " Time:" + goodsInfo.HqTradeDate);

                    QuoteControlMessage message = (QuoteControlMessage)goodsInfo.HqTradeStatus;
                    // Any status other than 封市 and 休市 skips the rest of the loop body.
                    switch (message)
                    {
                        case QuoteControlMessage.封市:
                        case QuoteControlMessage.休市:
                            break;
                        default:
                            continue;
                    }

                    DateTime dt = DateTime.MinValue;
                    // A trade date shorter than 8 characters is not parsed, so no config dates
                    // change.
                    if (goodsInfo.HqTradeDate != null && goodsInfo.HqTradeDate.Length >= 8)
                        dt = FormatHelper.DateTimeFromString(goodsInfo.HqTradeDate);
                    if (dt != DateTime.MinValue)
                    {
                        UpdateExchangeDate(exCode, sort, dt);
                    }
                    // A known goods code removes one entry from GoodsChangeManager; without one,
                    // everything for the exchange is removed.
                    if (!string.IsNullOrEmpty(exCode))
                    {
                        if (!string.IsNullOrEmpty(tradeDate))
                        {
                            GoodsChangeManager.RemoveGoods(new Goods(exCode, tradeDate));
                        }
                        else
                        {
                            GoodsChangeManager.RemoveGoodsByExchangeCode(exCode);
                        }
                    }


                    if (QuoteCategoryManager.VisibleGoods != null)
                    {
                        for (int j = 0; j < QuoteCategoryManager.VisibleGoods.Count; j++)
                        {
                            QuoteGoods goods = QuoteCategoryManager.VisibleGoods[j];

                            // Goods match when the exchange agrees and either the goods code
                            // matches, or the group sort matches, or the signal names neither,
                            // which covers the whole exchange.
                            if ((goods.ExchangeCode == exCode && goods.GoodsCode == tradeDate)
                                || (goods.ExchangeCode == exCode && goods.Sort == sort)
                                || (goods.ExchangeCode == exCode && string.IsNullOrEmpty(tradeDate) && sort == 0))//交易所休市
                            {
                                // Only a market close clears the quote; a break just forwards the
                                // signal through QuoteControl.
                                if (message == QuoteControlMessage.封市)
                                {
                                    goods.QuoteClear();
                                }

                                if (QuoteControl != null)
                                {
                                    QuoteControl(null, new QuoteControlMessageEventArgs(goods, message));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the trade date on configs without raising GoodsGroupConfigUp; a sort of 0 hits
        /// every config of the exchange, otherwise only the config whose Id is "exchange sort", for
        /// example "12 3".
        /// </summary>
        private static void UpdateExchangeDate(string exchange, int sort, DateTime tradeDate)
        {
            if (GroupConfigManager.Configs != null)
            {
                lock (GroupConfigManager.SyncRoot)
                {
                    for (int i = 0; i < GroupConfigManager.Configs.Count; i++)
                    {
                        GoodsGroupConfig config = GroupConfigManager.Configs[i];
                        // A config matching the exchange is dated through the first branch only
                        // when sort is 0; for any other sort the Id must match exactly.
                        if (sort == 0 && config.ExchangeCode == exchange)
                        {
                            config.TradeDate = tradeDate;
                        }
                        else if (config.Id == exchange + " " + sort)
                        {
                            config.TradeDate = tradeDate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dates every config whose ExchangeCode equals the given code and returns how many there
        /// were; it iterates Configs without locking, relying on the caller's SyncRoot lock.
        /// </summary>
        private static int UpdateGroupConfigByExchangeDate(string exchange, DateTime date)
        {
            int count = 0;
            foreach (GoodsGroupConfig config in GroupConfigManager.Configs)
            {
                if (config.ExchangeCode == exchange)
                {
                    UpdateGroupConfigByExchangeDate(config, date);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Writes the trade date first, so that GoodsGroupConfigUp handlers see the new value.
        /// </summary>
        private static void UpdateGroupConfigByExchangeDate(GoodsGroupConfig config, DateTime date)
        {
            config.TradeDate = date;
            if (GoodsGroupConfigUp != null)
            {
                GoodsGroupConfigUp(null, new GoodsGroupConfigEventArgs(config));
            }
        }

        /// <summary>
        /// Rebuilds the config's session timeline from six HHmm strings anchored on
        /// config.TradeDate, so a trading-day record must already have set that date for the times
        /// to fall on the right day.
        /// </summary>
        private static void UpdateGoodsGroupConfigOpenClose(string Open1, string Close1, string Open2, string Close2, string Open3, string Close3, GoodsGroupConfig config)
        {
            // The list is cleared before parsing, so a parse failure leaves a partial list and the
            // old Mark.
            config.Time.Clear();
            try
            {
                // The entry for the moment one minute before the first open is added first; for
                // example, "0900" gives "0859", and "0000" wraps to "2359".
                if (Open1.Length >= 4)
                {
                    string hour = Open1.Substring(0, 2);
                    string minute = Open1.Substring(2, 2);
                    DateTime dt = new DateTime(1970, 1, 1, int.Parse(hour), int.Parse(minute), 0);

                    if (dt <= DateTime.MinValue)
                        return;

                    // Non-digit text or an hour above 23 throws during parsing and ends in the
                    // catch below.
                    dt = dt.AddMinutes(-1);
                    string Preclose = dt.ToString("HHmm");
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Preclose, config.TradeDate), TradeTimeType.准备收盘));
                }
                // Entries go in as open, close, open, close, open, close, and empty slots are
                // skipped.
                if (!string.IsNullOrEmpty(Open1))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Open1, config.TradeDate), TradeTimeType.开盘));
                }

                if (!string.IsNullOrEmpty(Close1))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Close1, config.TradeDate), TradeTimeType.收盘));
                }

                if (!string.IsNullOrEmpty(Open2))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Open2, config.TradeDate), TradeTimeType.开盘));
                }

                if (!string.IsNullOrEmpty(Close2))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Close2, config.TradeDate), TradeTimeType.收盘));
                }

                if (!string.IsNullOrEmpty(Open3))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Open3, config.TradeDate), TradeTimeType.开盘));
                }

                if (!string.IsNullOrEmpty(Close3))
                {
                    config.Time.Add(new TradeTime(FormatHelper.DateTimeFromTimeString(Close3, config.TradeDate), TradeTimeType.收盘));
                }
                // Mark always holds all six slots, so empty ones leave adjacent commas, for
                // example "0900,1130,1330,1500,,".
                config.Mark = Open1 + "," + Close1 + "," + Open2 + "," + Close2 + "," +
                              Open3 + "," + Close3;
                AddinConsole.FileLog.Write("开收盘数据更新为:" + config.Id + " Mark:" + config.Mark);

            }
            catch (Exception ex)
            {
                // Errors are only logged; the method does not rethrow, so callers carry on with
                // the next config.
                AddinConsole.FileLog.Write("开收盘数据更新出错:" + ex.Message + "  \n" + ex.StackTrace);
            }
        }



        #endregion
    }
}
