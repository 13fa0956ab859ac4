/*
 * Handles quote-link responses and builds outgoing quote requests for the static LinkerManager.
 * When an AdditionalGoods response arrives, the handler waits until both the QuoteMenu and
 * NominalQuote tables are cached. It merges each accepted goods row into both tables, then
 * refreshes the default quote list, reloads user plates and requests open/close times. The request
 * methods pack fields into XmlDataRow or XmlDataTable payloads. They send them through AppLink or
 * through the QuoteLinker entries of netlinkerList, which are keyed by server index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.CommonControl.Quote;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Users;
using Zalrilia.Diagnostics;
using Zalrilia.Messages;
using CommResponse = Zalrilia.Apis.Data.CommResponse;

namespace Zalrilia.Apis.CommBiz
{
    public static partial class LinkerManager
	{
		/// <summary>
		/// Decodes the datagram and returns silently if it does not parse into an XmlDataSet. Only
		/// the AdditionalGoods function code is acted on; any other code falls through with no
		/// effect.
		/// </summary>
		private static void QuoteLink_Response(object sender, Communication.ResponseEventArgs e)
		{
			try
			{
				string datagram = MessageDataResolver.FromDatagram(e.Datagram);
				XmlDataSet xmlDataSet = MessageDataResolver.ToXmlDataSet(datagram);
				if (xmlDataSet == null)
				{
					return;
				}
				DataTable quoteMenu = null;
				DataTable nominalQuote = null;
				if ((AppFunction)e.FunctionCode == AppFunction.AdditionalGoods)
				{
					// Set before the wait and before any row check, so the flag is true even when
					// the response carries no goods.
					QuoteLinker.NominalQuoteIsReturn = true;
					// Polls every 500 ms on the calling thread; the loop ends only once both cache
					// keys exist.
					while (!Caches.MemoryData.ContainsKey(MemoryCacheType.QuoteMenu) || !Caches.MemoryData.ContainsKey(MemoryCacheType.NominalQuote))
					{
						Thread.Sleep(500);
					}
					if (xmlDataSet.Count > 0)
					{
						quoteMenu = Caches.MemoryData[MemoryCacheType.QuoteMenu];
						nominalQuote = Caches.MemoryData[MemoryCacheType.NominalQuote];
						// Menu edits happen under a lock on the quoteMenu table itself;
						// NominalQuote row lookup uses KeysWizard.SyncObj instead.
						lock (quoteMenu)
						{
							DataRow[] nominalRows = quoteMenu.Select("Exchange='" + QuoteCategoryManager.NominalExchangeCode + "'");
							// Only the first response does this, because it sets HasNominal. It
							// clears the nominal exchange's existing menu rows and raises
							// DelCacheGoodsByExchange only if rows were actually removed. Later
							// responses merge into the rows already there.
							if (nominalRows != null && !QuoteCategoryManager.HasNominal)
							{
								QuoteCategoryManager.HasNominal = true;
								foreach (DataRow row in nominalRows)
								{
									quoteMenu.Rows.Remove(row);
								}
								if (DelCacheGoodsByExchange != null && nominalRows.Length > 0)
								{
									DelCacheGoodsByExchange(QuoteCategoryManager.NominalExchangeCode, null);
								}
							}
							// Reused for each goods row to find an embedded NUL in SecCode.
							int pos = 0;
							{
								foreach (XmlDataRow goodsRow in xmlDataSet[0])
								{
									string secCode = string.Empty;
									// The same rule is used for every field below: a value counts
									// only if the column exists, is non-empty and is not "N/A";
									// otherwise the local stays empty or the cached column keeps
									// its old value.
									if (goodsRow.Contains("SecCode") && !string.IsNullOrEmpty(goodsRow["SecCode"].Value.ToString()) && goodsRow["SecCode"].Value.ToString() != "N/A")
									{
										secCode = goodsRow["SecCode"].Value.ToString();
										// Truncates at the first NUL: "A1\0\0" gives pos 2 and so
										// "A1". A NUL at index 0 gives pos 0 and leaves the string
										// untouched.
										pos = secCode.IndexOf('\0', 0);
										if (pos > 0)
										{
											secCode = secCode.Substring(0, pos);
										}
									}
									string exchange = string.Empty;
									if (goodsRow.Contains("Exchange") && !string.IsNullOrEmpty(goodsRow["Exchange"].Value.ToString()) && goodsRow["Exchange"].Value.ToString() != "N/A")
									{
										exchange = goodsRow["Exchange"].Value.ToString();
									}
									// An empty TradeGoodsString accepts everything. Otherwise
									// commas are wrapped around both sides so that only a whole
									// token matches. For example, with "X_A1,X_B2" the string
									// ",X_A1,X_B2," contains ",X_B2," but not ",X_B,".
									if (string.IsNullOrEmpty(ApplicationParamater.TradeGoodsString) || ("," + ApplicationParamater.TradeGoodsString + ",").Contains("," + exchange + "_" + secCode + ","))
									{
										// Rows that pass the filter but belong to another exchange
										// are logged and skipped.
										if (exchange != QuoteCategoryManager.NominalExchangeCode)
										{
											AddinConsole.FileLog.Write(exchange + " " + secCode + "  已过滤，它不属于交易所:" + QuoteCategoryManager.NominalExchangeCode);
											continue;
										}
										// Find with two key values needs quoteMenu's primary key
										// to be (Exchange, SecCode) in that order;
										// DataRowCollection.Find throws if the table has no
										// primary key.
										DataRow menuRow = quoteMenu.Rows.Find(new object[2] { exchange, secCode });
										if (menuRow == null)
										{
											menuRow = quoteMenu.NewRow();
											menuRow["Exchange"] = exchange;
											menuRow["SecCode"] = secCode;
											quoteMenu.Rows.Add(menuRow);
										}
										if (goodsRow.Contains("SName") && !string.IsNullOrEmpty(goodsRow["SName"].Value.ToString()) && goodsRow["SName"].Value.ToString() != "N/A")
										{
											menuRow["Name"] = goodsRow["SName"].Value.ToString();
										}
										string sort = "0";
										// Exchange "250" always gets Sort 23 and ignores any
										// incoming Sort. Other exchanges overwrite Sort only when
										// one is supplied.
										if (exchange == "250")
										{
											menuRow["Sort"] = 23;
										}
										else if (goodsRow.Contains("Sort") && !string.IsNullOrEmpty(goodsRow["Sort"].Value.ToString()) && goodsRow["Sort"].Value.ToString() != "N/A")
										{
											menuRow["Sort"] = goodsRow["Sort"].Value.ToString();
										}
										// Read back from the row, so an existing row keeps its
										// earlier Sort; a new row with no Sort yields ""
										// (DBNull.ToString()), which blocks the request at the end
										// of the loop.
										sort = menuRow["Sort"].ToString();
										string hqExchange = string.Empty;
										string hqCode = string.Empty;
										// HqExchange and HqCode are stored as SectorCode and
										// RelateCode and kept locally; both must be present for
										// the per-goods open/close request below.
										if (goodsRow.Contains("HqExchange") && !string.IsNullOrEmpty(goodsRow["HqExchange"].Value.ToString()) && goodsRow["HqExchange"].Value.ToString() != "N/A")
										{
											hqExchange = goodsRow["HqExchange"].Value.ToString();
											menuRow["SectorCode"] = hqExchange;
										}
										if (goodsRow.Contains("HqCode") && !string.IsNullOrEmpty(goodsRow["HqCode"].Value.ToString()) && goodsRow["HqCode"].Value.ToString() != "N/A")
										{
											hqCode = goodsRow["HqCode"].Value.ToString();
											menuRow["RelateCode"] = hqCode;
										}
										if (goodsRow.Contains("IsValid") && !string.IsNullOrEmpty(goodsRow["IsValid"].Value.ToString()) && goodsRow["IsValid"].Value.ToString() != "N/A")
										{
											// IsValid "0" deletes the menu row and skips the
											// nominal-quote update and the open/close request. A
											// row added in this same pass is dropped at once, and
											// an existing row is removed by AcceptChanges later.
											if (goodsRow["IsValid"].Value.ToString().Equals("0"))
											{
												menuRow.Delete();
												continue;
											}
											menuRow["IsValid"] = goodsRow["IsValid"].Value.ToString();
										}
										else
										{
											// A missing IsValid counts as valid.
											menuRow["IsValid"] = "1";
										}
										if (goodsRow.Contains("DPlace") && !string.IsNullOrEmpty(goodsRow["DPlace"].Value.ToString()) && goodsRow["DPlace"].Value.ToString() != "N/A")
										{
											menuRow["DecimalPlace"] = goodsRow["DPlace"].Value.ToString();
										}
										if (goodsRow.Contains("MarketCode") && !string.IsNullOrEmpty(goodsRow["MarketCode"].Value.ToString()) && goodsRow["MarketCode"].Value.ToString() != "N/A")
										{
											menuRow["MarketCode"] = goodsRow["MarketCode"].Value.ToString();
										}
										if (goodsRow.Contains("MinQPrice") && !string.IsNullOrEmpty(goodsRow["MinQPrice"].Value.ToString()) && goodsRow["MinQPrice"].Value.ToString() != "N/A")
										{
											menuRow["MiniFluct"] = goodsRow["MinQPrice"].Value.ToString();
										}
										DataRow nominalRow = null;
										// Only the find-or-add runs under this lock; the field
										// writes after it are covered only by the quoteMenu lock.
										lock (KeysWizard.SyncObj)
										{
											DataRow[] quoteRows = nominalQuote.Select("Value='" + exchange + "' And Value2='" + secCode + "'");
											if (quoteRows.Length > 0)
											{
												nominalRow = quoteRows[0];
											}
											else
											{
												nominalRow = nominalQuote.NewRow();
												nominalQuote.Rows.Add(nominalRow);
											}
										}
										nominalRow["Value"] = exchange;
										nominalRow["Value2"] = secCode;
										// Copies from the merged menu row rather than goodsRow, so
										// values kept from earlier responses also reach the
										// nominal entry.
										nominalRow["ChooseCode"] = menuRow["MarketCode"];
										nominalRow["Name"] = menuRow["Name"];
										nominalRow["Remark"] = QuoteCategoryManager.NominalExchangeAbbr;
										nominalRow["Type"] = 1;
										// Spell is derived from Name through GetPinYinFromChsWord;
										// a row with no Name gets the conversion of an empty
										// string.
										nominalRow["Spell"] = ConvertHelper.GetPinYinFromChsWord(menuRow["Name"].ToString());
										AddinConsole.FileLog.Write("接收到第三方行情商品信息:" + QuoteCategoryManager.NominalExchangeAbbr + " " + exchange + " " + sort + " " + secCode);
										if (!string.IsNullOrEmpty(hqExchange) && !string.IsNullOrEmpty(hqCode) && !string.IsNullOrEmpty(sort))
										{
											RequestOpenClose(hqExchange, hqCode, sort);
										}
									}
								}
							}
						}
						// Commits the adds, edits and deletions made above to both tables. This
						// runs after the quoteMenu lock has been released.
						quoteMenu.AcceptChanges();
						nominalQuote.AcceptChanges();
					}
					else
					{
						// An empty first table only logs the raw datagram; the UI refresh and
						// open/close requests below still run.
						AddinConsole.FileLog.Write("未能接收到第三路行情商品,原包为:" + Environment.NewLine + datagram);
					}
					// The nominal tab is built when it is the configured default list. Otherwise
					// the default list is built only if a default is set and at least one group
					// page exists.
					if (ApplicationOptions.Default.QuoteList.DefaultQuoteList != null && ApplicationOptions.Default.QuoteList.DefaultQuoteList.Equals(QuoteCategoryManager.NominalExchangeAbbr))
					{
						CategoryMenuManager.InitNominalTab();
					}
					else if (ApplicationOptions.Default.QuoteList.DefaultQuoteList != null && GroupConfigManager.PageList != null && GroupConfigManager.PageList.Count > 0)
					{
						CategoryMenuManager.InitDefaultQuoteList();
					}
					UserManager.LoadUserCustomPlate(UserManager.UserConfigDirectory);
					// With no MarketInfo, every linker is asked for open/close times. Otherwise
					// they are asked only when both RootEnabled and OpenCloseTimeRequestEnable are
					// set. RequestExchangeDate and RequestExchangeDateAndOpenClose apply the same
					// rule.
					if (ApplicationParamater.MarketInfo == null)
					{
						foreach (KeyValuePair<int, QuoteLinker> netlinker in netlinkerList)
						{
							AddinConsole.FileLog.Write("请求开收盘时间:链路:" + netlinker.Key);
							RequestOpenClose(netlinker.Value);
						}
					}
					else if (ApplicationParamater.MarketInfo.RootEnabled && ApplicationParamater.MarketInfo.OpenCloseTimeRequestEnable)
					{
						foreach (KeyValuePair<int, QuoteLinker> netlinker in netlinkerList)
						{
							AddinConsole.FileLog.Write("请求开收盘时间:链路:" + netlinker.Key);
							RequestOpenClose(netlinker.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception in the handler, including ones from UI setup, is logged with its
				// stack trace and swallowed.
				AddinConsole.FileLog.Write("第三方行情还回发生异常:" + ex.Message + "  stack:" + ex.StackTrace);
			}
		}

		public static void Login(string userName, string password, string version)
		{
			AppLink.Login(userName, password, version);
		}

		/// <summary>
		/// Does nothing when TempAppLink is null.
		/// </summary>
		public static void LoginTempApplink(string userName, string password, string version)
		{
			if (TempAppLink != null)
			{
				TempAppLink.Login(userName, password, version);
			}
		}

		/// <summary>
		/// MDATE and MDateLimits are always sent, as empty strings when absent, while MDateLimits1
		/// is sent only when non-empty. Codes 52, 53 and 54 go out as QUERY and all other codes as
		/// SUBSCRIBE.
		/// </summary>
		public static void RequestCache(int funCode, string mdate, string mdatelimits, string mdatelimitsSec)
		{
			XmlDataRow xmlDataRow = new XmlDataRow();
			xmlDataRow.Add(new XmlFieldValue("FuncCode", FieldValueType.Int32, funCode.ToString()));
			if (string.IsNullOrEmpty(mdate))
			{
				mdate = string.Empty;
			}
			xmlDataRow.Add(new XmlFieldValue("MDATE", FieldValueType.String, mdate));
			if (string.IsNullOrEmpty(mdatelimits))
			{
				mdatelimits = string.Empty;
			}
			xmlDataRow.Add(new XmlFieldValue("MDateLimits", FieldValueType.String, mdatelimits));
			if (!string.IsNullOrEmpty(mdatelimitsSec))
			{
				xmlDataRow.Add(new XmlFieldValue("MDateLimits1", FieldValueType.String, mdatelimitsSec));
			}
			XmlDataSet requestInfo = new XmlDataSet(xmlDataRow);
			switch (funCode)
			{
				case 52:
				case 53:
				case 54:
					AppLink.RequestData(funCode, requestInfo, PrimaryFunction.QUERY);
					break;
				default:
					AppLink.RequestData(funCode, requestInfo, PrimaryFunction.SUBSCRIBE);
					break;
			}
		}

		/// <summary>
		/// An empty collection sends nothing. Otherwise every linker gets a table up front, so each
		/// linker receives a notify request even if none of the goods map to it.
		/// </summary>
		public static void RequestNotifyQuote(ICollection<QuoteGoods> reqQuotes)
		{
			if (reqQuotes.Count == 0)
			{
				return;
			}
			try
			{
				Dictionary<int, XmlDataTable> connector = new Dictionary<int, XmlDataTable>();
				foreach (KeyValuePair<int, QuoteLinker> netlinker in netlinkerList)
				{
					connector.Add(netlinker.Key, new XmlDataTable(Guid.NewGuid().ToString()));
				}
				string typeName = EnumTypeToString.GetStringQuoteHistoryRequestType(CommResponse.QuoteHistoryRequestType.CODE_QUOTETIK);
				ConverPack pack = new ConverPack();
				foreach (QuoteGoods reqQuote in reqQuotes)
				{
					ReqHisQuoteTik req = new ReqHisQuoteTik
					{
						ExchangeId = reqQuote.ExchangeCode,
						GoodsCode = reqQuote.GoodsCode,
						Sort = string.Empty + reqQuote.Sort,
						Type = typeName
					};
					// Goods are grouped by the server index derived from exchange and Sort.
					// AddSendQuest drops any row whose index is 0.
					int serverIndex = GetServerIndex(req.ExchangeId, req.Sort);
					AddSendQuest(serverIndex, pack.ReqHisQuoteTikToRow(req), connector);
				}
				{
					foreach (KeyValuePair<int, XmlDataTable> pair in connector)
					{
						RequestHisQuote(ReqHisQuote.ReqHisQuoteNotify, pair.Value, pair.Key);
					}
					// Sends one ReqHisQuoteNotify per table, keyed by server index. Errors are
					// logged rather than thrown.
					return;
				}
			}
			catch (Exception ex)
			{
				AddinConsole.FileLog.Write(ex);
			}
		}

		/// <summary>
		/// Ignores index 0 and null rows, and creates the table for an index on first use.
		/// </summary>
		private static void AddSendQuest(int index, XmlDataRow row, Dictionary<int, XmlDataTable> RequestIndexPari)
		{
			if (index == 0 || row == null)
			{
				return;
			}
			XmlDataTable xmlDataTable = null;
			if (RequestIndexPari.ContainsKey(index))
			{
				xmlDataTable = RequestIndexPari[index];
			}
			else
			{
				xmlDataTable = new XmlDataTable(Guid.NewGuid().ToString());
				RequestIndexPari.Add(index, xmlDataTable);
			}
			if (xmlDataTable != null)
			{
				xmlDataTable.Add(row);
			}
		}

		/// <summary>
		/// Does nothing if the server type is not in netlinkerList. Unlike the loop version below,
		/// it never requests historical open/close times.
		/// </summary>
		private static void RequestExchangeDate(ServerType sertype)
		{
			if (netlinkerList.ContainsKey((int)sertype))
			{
				netlinkerList[(int)sertype].RequestQuoteData(ReqHisQuote.ReqQuoteExchangeDate, new XmlDataRow());
				if ((int)sertype == 999 && QuoteCategoryManager.HasNominalQuote)
				{
					if (ApplicationParamater.MarketInfo == null)
					{
						AddinConsole.FileLog.Write("请求开收盘时间:链路:" + (int)sertype);
						RequestOpenClose(netlinkerList[(int)sertype]);
					}
					else if (ApplicationParamater.MarketInfo.RootEnabled && ApplicationParamater.MarketInfo.OpenCloseTimeRequestEnable)
					{
						AddinConsole.FileLog.Write("请求开收盘时间:链路:" + (int)sertype);
						RequestOpenClose(netlinkerList[(int)sertype]);
					}
				}
			}
		}

		public static void RequestExchangeDate()
		{
			RequestExchangeDateAndOpenClose();
		}

		/// <summary>
		/// Every linker is asked for the exchange date. Only a linker of ServerType 999, and only
		/// while nominal quotes exist, also gets open/close requests, subject to the MarketInfo
		/// rule. Such a linker always gets the historical open/close request.
		/// </summary>
		private static void RequestExchangeDateAndOpenClose()
		{
			foreach (KeyValuePair<int, QuoteLinker> netlinker in netlinkerList)
			{
				AddinConsole.FileLog.Write("请求交易日:链路:" + netlinker.Key);
				netlinker.Value.RequestQuoteData(ReqHisQuote.ReqQuoteExchangeDate, new XmlDataRow());
				if ((int)netlinker.Value.ServerType != 999 || !QuoteCategoryManager.HasNominalQuote)
				{
					continue;
				}
				if (ApplicationParamater.MarketInfo == null)
				{
					AddinConsole.FileLog.Write("请求开收盘时间:链路:" + netlinker.Key);
					RequestOpenClose(netlinker.Value);
				}
				else if (ApplicationParamater.MarketInfo.RootEnabled && ApplicationParamater.MarketInfo.OpenCloseTimeRequestEnable)
				{
					AddinConsole.FileLog.Write("请求开收盘时间:链路:" + netlinker.Key);
					RequestOpenClose(netlinker.Value);
				}
				AddinConsole.FileLog.Write("请求历史开收盘时间:链路:" + netlinker.Key);
				RequestHisOpenClose(netlinker.Value);
			}
		}

		/// <summary>
		/// StartTime and EndTime are both the date of dt in "yyyy-MM-dd" format, so the request
		/// covers a single day. If the goods' server index has no linker, nothing is sent.
		/// </summary>
		public static void RequestHisOpenClose(QuoteGoods good, DateTime dt)
		{
			XmlDataRow xmlDataRow = new XmlDataRow();
			xmlDataRow.Add(new XmlFieldValue("ExchangeId", FieldValueType.Byte, good.ExchangeCode));
			xmlDataRow.Add(new XmlFieldValue("GoodsGroupId", FieldValueType.Byte, good.Sort.ToString()));
			xmlDataRow.Add(new XmlFieldValue("GoodsCode", FieldValueType.String, "0"));
			xmlDataRow.Add(new XmlFieldValue("Type", FieldValueType.Byte, string.Empty + '|'));
			xmlDataRow.Add(new XmlFieldValue("DataLen", FieldValueType.Int32, QuoteCategoryManager.NominalExchangeCode));
			xmlDataRow.Add(new XmlFieldValue("StartTime", FieldValueType.String, dt.ToString("yyyy-MM-dd")));
			xmlDataRow.Add(new XmlFieldValue("EndTime", FieldValueType.String, dt.ToString("yyyy-MM-dd")));
			int serverIndex = GetServerIndex(good.ExchangeCode, good.Sort.ToString());
			if (netlinkerList.ContainsKey(serverIndex))
			{
				netlinkerList[serverIndex].RequestQuoteData(ReqHisQuote.ReqHisQuoteMultiLine, xmlDataRow);
			}
		}

		/// <summary>
		/// Same fields as the per-goods overload, but fixed to the nominal exchange with group "0"
		/// and empty start and end times. It is sent straight to the given linker.
		/// </summary>
		internal static void RequestHisOpenClose(QuoteLinker linker)
		{
			XmlDataRow xmlDataRow = new XmlDataRow();
			xmlDataRow.Add(new XmlFieldValue("ExchangeId", FieldValueType.Byte, QuoteCategoryManager.NominalExchangeCode));
			xmlDataRow.Add(new XmlFieldValue("GoodsGroupId", FieldValueType.Byte, "0"));
			xmlDataRow.Add(new XmlFieldValue("GoodsCode", FieldValueType.String, "0"));
			xmlDataRow.Add(new XmlFieldValue("Type", FieldValueType.Byte, string.Empty + '|'));
			xmlDataRow.Add(new XmlFieldValue("DataLen", FieldValueType.Int32, QuoteCategoryManager.NominalExchangeCode));
			xmlDataRow.Add(new XmlFieldValue("StartTime", FieldValueType.Int32, string.Empty));
			xmlDataRow.Add(new XmlFieldValue("EndTime", FieldValueType.Int32, string.Empty));
			linker.RequestQuoteData(ReqHisQuote.ReqHisQuoteMultiLine, xmlDataRow);
		}

		internal static void RequestOpenClose(QuoteLinker linker)
		{
			XmlDataTable xmlDataTable = new XmlDataTable(Guid.NewGuid().ToString());
			// Sends nothing unless the linker is ServerType 999, nominal quotes exist and the
			// nominal exchange code is "250".
			if ((int)linker.ServerType != 999 || !QuoteCategoryManager.HasNominalQuote || QuoteCategoryManager.NominalExchangeCode != "250")
			{
				return;
			}
			DataRow[] goodsRows = QuoteCategoryManager.GetGoodsByQuery(QuoteCategoryManager.NominalExchangeCode);
			int sort = 0;
			foreach (DataRow dataRow in goodsRows)
			{
				XmlDataRow xmlDataRow = new XmlDataRow();
				// A Sort that fails to parse leaves sort at 0 (TryParse sets it on failure). For
				// example, "abc" becomes GoodsGroupId "0".
				int.TryParse(dataRow["Sort"].ToString(), out sort);
				string marketCode = dataRow["MarketCode"].ToString();
				xmlDataRow.Add(new XmlFieldValue("ExchangeId", FieldValueType.Byte, QuoteCategoryManager.NominalExchangeCode));
				xmlDataRow.Add(new XmlFieldValue("GoodsGroupId", FieldValueType.Byte, sort.ToString()));
				xmlDataRow.Add(new XmlFieldValue("GoodsCode", FieldValueType.String, marketCode));
				xmlDataRow.Add(new XmlFieldValue("Type", FieldValueType.Byte, string.Empty + 'u'));
				xmlDataRow.Add(new XmlFieldValue("DataLen", FieldValueType.Int32, QuoteCategoryManager.NominalExchangeCode));
				xmlDataRow.Add(new XmlFieldValue("StartTime", FieldValueType.Int32, string.Empty));
				xmlDataRow.Add(new XmlFieldValue("EndTime", FieldValueType.Int32, string.Empty));
				xmlDataTable.Add(xmlDataRow);
			}
			// One row is built per goods of the nominal exchange, and the request is sent only if
			// at least one row was built.
			if (xmlDataTable.Count > 0)
			{
				linker.RequestQuoteData(ReqHisQuote.ReqHisOpenClose, xmlDataTable);
			}
		}
	}
}
