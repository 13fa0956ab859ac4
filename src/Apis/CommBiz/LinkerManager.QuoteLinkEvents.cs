/*
 * Handles the events raised by the quote network linkers inside the static LinkerManager.
 * Connection-state messages update the displayed server status. A reconnect sends a follow-up
 * request and may clear the chart cache. A qualifying disconnect flags the linker for re-creation
 * and asks once for the server list to be reset. Timed-out servers are tracked in the
 * OutTimeQuoteLinker dictionary, keyed by server type and guarded by a lock on itself. Quote ticks
 * are converted field by field into a TikQuote and passed on through the TikQuote event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalrilia.Diagnostics;
using Zalrilia.Quote;
using Zalrilia.Quote.Messages;
using Zalrilia.Messages;
using System.Windows.Forms;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 编码创建管理员,收发数据处理
    /// </summary>
    public static partial class LinkerManager
    {
        /// <summary>
        /// 处理连接返回
        /// </summary>
        private static void netLinkers_NetMaintainMsg(object sender, NetEventsEventArgs e)
        {
            // The whole handler is wrapped so that an exception from any step is logged here and
            // does not escape to the linker that raised the event.
            try
            {
                // Events without ServerInfo, or from a ProtectAlphaServer, skip the state handling
                // but still reach RaiseNetEvent below.
                if (e.ServerInfo != null && e.ServerInfo.ServerType != ServerType.ProtectAlphaServer)
                {
                    // Only Enabled and Disabled are acted on; any other code passes through the
                    // switch with no effect.
                    ClientNetState code = (ClientNetState)e.Code;
                    switch (code)
                    {
                        case ClientNetState.Enabled:
                            // The status is recorded before the Id check, so even a linker with Id
                            // 0 is shown as connected.
                            SetLinkerStatus((int)e.ServerInfo.ServerType, "行情服务",
                                e.ServerInfo.Address, e.ServerInfo.Port.ToString(), true);
                            NetLinker enabledLinker = sender as NetLinker;
                            // When the sender is not a NetLinker or its Id is 0, this break leaves
                            // the switch. The request, the cache clearing and the removal from the
                            // timeout list are then all skipped.
                            if (enabledLinker == null || enabledLinker.Id == 0)
                                break;
                            //发送请求 外盘汇率
                            XmlDataTable xmlDataTable
                                = new XmlDataTable(Guid.NewGuid().ToString());
                            // A new table named with a fresh GUID is built for each connection, so
                            // every reconnect sends its own request.
                            enabledLinker.RequestQuoteData(4, xmlDataTable);
                            if (LinkerManager.GetMainGoodsHandle != null)
                            {
                                QuoteGoods mainGoods = LinkerManager.GetMainGoodsHandle();
                                // The cache is cleared only when this linker is the server for the
                                // main goods: GetServerIndex of the goods' exchange code and sort
                                // must equal the linker Id.
                                if (mainGoods != null && enabledLinker.Id
                                    == LinkerManager.GetServerIndex(
                                    mainGoods.ExchangeCode, mainGoods.Sort.ToString()))
                                {
                                    // The Id is cast to ServerType, and only the four QuoteServer
                                    // values clear the chart cache; any other Id leaves it alone.
                                    switch ((ServerType)enabledLinker.Id)
                                    {
                                        case ServerType.QuoteServer1:
                                        case ServerType.QuoteServer2:
                                        case ServerType.QuoteServer3:
                                        case ServerType.QuoteServer4:
                                            QuoteChartManager.ChartClearCache();
                                            break;
                                    }
                                }
                            }
                            // Only the linker whose Id is 999 requests exchange dates on connect.
                            if (enabledLinker.Id == 999)
                                LinkerManager.RequestExchangeDate(e.ServerInfo.ServerType);
                            // A successful connect removes the server type from the timeout list,
                            // undoing the entry an earlier Disabled event may have added.
                            RemoveOutimeQuoteLinke((int)e.ServerInfo.ServerType);
                            break;
                        case ClientNetState.Disabled:
                            NetLinker lostLinker = sender as NetLinker;
                            // The re-create path needs all of these: a NetLinker sender with a
                            // non-zero Id, TakeLinkCount greater than MaxLinkCount, and an AppLink
                            // that exists and is enabled. Otherwise only the status is updated.
                            if (lostLinker != null && lostLinker.Id != 0 && lostLinker.MaxLinkCount < lostLinker.TakeLinkCount && LinkerManager.AppLink != null && LinkerManager.AppLink.IsEnabled())
                            {
                                lostLinker.IsNeedReCreate = true;
                                // The QuoteLinker entry in netlinkerList found by the same Id is
                                // flagged too, so both objects agree that a re-create is needed.
                                QuoteLinker quoteLinker = LinkerManager.netlinkerList[lostLinker.Id];
                                quoteLinker.IsNeedReCreate = true;
                                // The entry is keyed by the QuoteLinker's ServerType and stores
                                // the address that was lost.
                                LinkerManager.AddOutimeQuoteLinke((int)quoteLinker.ServerType,
                                    e.ServerInfo.Address);
                                // This runs on every qualifying disconnect, but
                                // NotifySendConnection does its work only once while
                                // IsReSendedLogin stays true.
                                NotifySendConnection();
                            }
                            LinkerManager.SetLinkerStatus((int)e.ServerInfo.ServerType,
                                "行情服务", e.ServerInfo.Address, e.ServerInfo.Port.ToString(),
                                false);
                            break;
                    }
                }
                // Every event that gets this far is forwarded, including ignored server types. An
                // exception in an earlier step skips the forwarding.
                LinkerManager.RaiseNetEvent(e);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the handler returns normally.
                AddinConsole.FileLog.Write(ex);
            }
        }

        //加入超时连接
        private static void AddOutimeQuoteLinke(int type, string address)
        {
            // Locking on the dictionary itself is shared with RemoveOutimeQuoteLinke, so events
            // from different linkers cannot change it at the same time.
            lock (OutTimeQuoteLinker)
            {
                // This is add-or-replace: a second timeout for the same type keeps only the latest
                // address.
                if (OutTimeQuoteLinker.ContainsKey(type))
                {
                    OutTimeQuoteLinker[type] = address;
                }
                else
                {
                    OutTimeQuoteLinker.Add(type, address);
                }
            }
        }

        //删除已连接服务器从超时列表中
        private static void RemoveOutimeQuoteLinke(int type)
        {
            lock (OutTimeQuoteLinker)
            {
                // Removing a type that is not in the list does nothing.
                if (OutTimeQuoteLinker.ContainsKey(type))
                {
                    OutTimeQuoteLinker.Remove(type);
                }
            }
        }

        /// <summary>
        /// 通讯中断处理
        /// </summary>
        private static void NotifySendConnection()
        {
            // Once the flag is set, later disconnections return here without resetting the server
            // list again until the flag is cleared.
            if (LinkerManager.IsReSendedLogin)
            {
                return;
            }
            // The flag is set before the reset call, so another disconnect that arrives during the
            // reset returns at the guard.
            LinkerManager.IsReSendedLogin = true;
            Collection<ServerInfo> serverList = ApplicationParamater.ServerList;
            LinkerManager.ReSetAppLinkerServerlist(serverList);
        }
        /// <summary>
        /// 处理行情返回
        /// </summary>
        private static void netLinkers_QuoteMsg(object sender, QuoteTickEventArgs e)
        {
            // No conversion happens unless something is subscribed to TikQuote.
            if (TikQuote != null)
            {
                ResponseTikQuoteEventArgs response = new ResponseTikQuoteEventArgs(ComboTikQuote(e.Quote));
                // A tick whose result has no object or no usable time is dropped without raising
                // the event.
                if (response.TikQuote == null)
                {
                    return;
                }
                if (response.TikQuote.Time == DateTime.MinValue)
                {
                    return;
                }
                // The event is raised with a null sender, not the linker.
                TikQuote(null, response);

            }
        }

        private static TikQuote ComboTikQuote(QuoteTik quote)
        {
            // Spaces are stripped from the goods code, so "CL 01" becomes "CL01" in the Goods key.
            string exchangeCode = quote.ExchangeCode.ToString();
            string goodsCode = quote.GoodsCode.Replace(" ", "");
            Goods goods = new Goods(exchangeCode, goodsCode);
            TikQuote tikQuote = new TikQuote(goods);
            tikQuote.Time = quote.AtTime;
            if (tikQuote.Time == DateTime.MinValue) //数据行情时间为0(由NMS发的行情)
            {
                tikQuote.Time = ApplicationParamater.ServerTimeNow;//这里取一个时间 否则不显示行情
            }
            // LocalTime is always the server time at conversion, whatever AtTime held.
            tikQuote.LocalTime = ApplicationParamater.ServerTimeNow;
            // Each helper copies one field only when it is present, non-empty and not "N/A".
            // Missing depth levels therefore leave no entry rather than a zero.
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.BuyPrice5, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.BuyPrice4, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.BuyPrice3, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.BuyPrice2, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.BuyPrice1, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyLot5, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyLot4, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyLot3, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyLot2, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyLot1, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.SellPrice1, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.SellPrice2, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.SellPrice3, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.SellPrice4, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.SellPrice5, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellLot1, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellLot2, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellLot3, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellLot4, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellLot5, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.LastPrice, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.LastLot, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.HighPrice, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.LowPrice, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.OpenPrice, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.ClosePrice, quote.Fields);
            // TotalLot and DeliveryDays go through the long parser, while lots and IsStopTrade use
            // int.
            AddQuoteTikToDataLongType(tikQuote, QuoteTikPart.TotalLot, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.TotalValue, quote.Fields);
            // These four fields are copied as their raw strings without parsing; an empty string
            // is skipped.
            if (quote.Fields.ContainsKey(QuoteTikPart.ClosePanKou) && !string.IsNullOrEmpty(quote.Fields[QuoteTikPart.ClosePanKou].ToString()))
                tikQuote.Add(QuoteTikPart.ClosePanKou, quote.Fields[QuoteTikPart.ClosePanKou].ToString());
            if (quote.Fields.ContainsKey(QuoteTikPart.PreQuotation) && !string.IsNullOrEmpty(quote.Fields[QuoteTikPart.PreQuotation].ToString()))
                tikQuote.Add(QuoteTikPart.PreQuotation, quote.Fields[QuoteTikPart.PreQuotation].ToString());
            if (quote.Fields.ContainsKey(QuoteTikPart.ChangeSymbo) && !string.IsNullOrEmpty(quote.Fields[QuoteTikPart.ChangeSymbo].ToString()))
                tikQuote.Add(QuoteTikPart.ChangeSymbo, quote.Fields[QuoteTikPart.ChangeSymbo].ToString());
            if (quote.Fields.ContainsKey(QuoteTikPart.QuotationBigSmall) && !string.IsNullOrEmpty(quote.Fields[QuoteTikPart.QuotationBigSmall].ToString()))
                tikQuote.Add(QuoteTikPart.QuotationBigSmall, quote.Fields[QuoteTikPart.QuotationBigSmall].ToString());
            AddQuoteTikToDataLongType(tikQuote, QuoteTikPart.DeliveryDays, quote.Fields);
            AddQuoteTikToDataDecType(tikQuote, QuoteTikPart.HighestLimitValue, quote.Fields);
            AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.IsStopTrade, quote.Fields);
            // The BuyMyLot and SellMyLot depth fields are copied only for goods whose exchange
            // code is "81".
            if (goods.ExchangeCode == "81")
            {
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyMyLot1, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyMyLot2, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyMyLot3, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyMyLot4, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.BuyMyLot5, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellMyLot1, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellMyLot2, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellMyLot3, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellMyLot4, quote.Fields);
                AddQuoteTikToDataIntType(tikQuote, QuoteTikPart.SellMyLot5, quote.Fields);
            }
            return tikQuote;
        }

        /// <summary>
        /// 整形和Long类型的数据增加到行情类中
        /// </summary>
        /// <param name="tik">行情类</param>
        /// <param name="part">推送映射xml节点项</param>
        /// <param name="fields">推送协议</param>
        private static void AddQuoteTikToDataLongType(TikQuote tik, QuoteTikPart part, Dictionary<QuoteTikPart, object> fields)
        {
            // When the key is missing, the tick is left unchanged.
            if (!fields.ContainsKey(part))
                return;

            //和数据库字段对应
            if (!string.IsNullOrEmpty(fields[part].ToString()) && fields[part].ToString() != "N/A")
            {
                long value = 0;
                // A failed parse leaves value at 0, and 0 is still added. For example, "abc" or a
                // number beyond the long range is stored as 0.
                long.TryParse(fields[part].ToString(), out value);
                tik.Add(part, value);
            }
        }
        /// <summary>
        /// 整形数据增加到行情类中
        /// </summary>
        /// <param name="tik">行情类</param>
        /// <param name="part">推送映射xml节点项</param>
        /// <param name="fields">推送协议</param>
        private static void AddQuoteTikToDataIntType(TikQuote tik, QuoteTikPart part, Dictionary<QuoteTikPart, object> fields)
        {
            if (!fields.ContainsKey(part))
                return;

            //和数据库字段对应
            if (!string.IsNullOrEmpty(fields[part].ToString()) && fields[part].ToString() != "N/A")
            {
                int value = 0;
                // The same rule holds for int: "12.5" or "3000000000" fails to parse and is stored
                // as 0.
                int.TryParse(fields[part].ToString(), out value);
                tik.Add(part, value);
            }
        }

        /// <summary>
        /// 浮点类型的数据增加到行情类中
        /// </summary>
        /// <param name="tik">行情类</param>
        /// <param name="part">推送映射xml节点项</param>
        /// <param name="fields">推送协议</param>
        private static void AddQuoteTikToDataDecType(TikQuote tik, QuoteTikPart part, Dictionary<QuoteTikPart, object> fields)
        {
            if (!fields.ContainsKey(part))
                return;

            //和数据库字段对应
            if (!string.IsNullOrEmpty(fields[part].ToString()) && fields[part].ToString() != "N/A")
            {
                decimal value = 0;
                // decimal.TryParse uses the current culture's number format. A string that does
                // not parse, such as "abc", is stored as 0.
                decimal.TryParse(fields[part].ToString(), out value);
                tik.Add(part, value);
            }
        }

    }
}
