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
		private static void QuoteLink_Response(object sender, Communication.ResponseEventArgs e)
		{
			try
			{
				string datagram = MessageDataResolver.FromDatagram(e.Datagram);
				XmlDataSet xmlDataSet = MessageDataResolver.ToXmlDataSet(datagram);
				if ((object)xmlDataSet == null)
				{
					return;
				}
				DataTable item = null;
				DataTable item2 = null;
				if ((AppFunction)e.FunctionCode == AppFunction.AdditionalGoods)
				{
					QuoteLinker.NominalQuoteIsReturn = true;
					while (!Caches.MemoryData.ContainsKey(MemoryCacheType.QuoteMenu) || !Caches.MemoryData.ContainsKey(MemoryCacheType.NominalQuote))
					{
						Thread.Sleep(500);
					}
					if (xmlDataSet.Count > 0)
					{
						item = Caches.MemoryData[MemoryCacheType.QuoteMenu];
						item2 = Caches.MemoryData[MemoryCacheType.NominalQuote];
						lock (item)
						{
							DataRow[] array = item.Select("Exchange='" + QuoteCategoryManager.NominalExchangeCode + "'");
							if (array != null && !QuoteCategoryManager.HasNominal)
							{
								QuoteCategoryManager.HasNominal = true;
								DataRow[] array2 = array;
								foreach (DataRow item3 in array2)
								{
									item.Rows.Remove(item3);
								}
								if (DelCacheGoodsByExchange != null && array.Length > 0)
								{
									DelCacheGoodsByExchange(QuoteCategoryManager.NominalExchangeCode, null);
								}
							}
							int num = 0;
							{
								foreach (XmlDataRow item4 in xmlDataSet[0])
								{
									string text = string.Empty;
									if (item4.Contains("SecCode") && !string.IsNullOrEmpty(item4["SecCode"].Value.ToString()) && item4["SecCode"].Value.ToString() != "N/A")
									{
										text = item4["SecCode"].Value.ToString();
										num = text.IndexOf('\0', 0);
										if (num > 0)
										{
											text = text.Substring(0, num);
										}
									}
									string text2 = string.Empty;
									if (item4.Contains("Exchange") && !string.IsNullOrEmpty(item4["Exchange"].Value.ToString()) && item4["Exchange"].Value.ToString() != "N/A")
									{
										text2 = item4["Exchange"].Value.ToString();
									}
									if (string.IsNullOrEmpty(ApplicationParamater.TradeGoodsString) || ("," + ApplicationParamater.TradeGoodsString + ",").Contains("," + text2 + "_" + text + ","))
									{
										if (text2 != QuoteCategoryManager.NominalExchangeCode)
										{
											AddinConsole.FileLog.Write(text2 + " " + text + "  已过滤，它不属于交易所:" + QuoteCategoryManager.NominalExchangeCode);
											continue;
										}
										DataRow dataRow = item.Rows.Find(new object[2] { text2, text });
										if (dataRow == null)
										{
											dataRow = item.NewRow();
											dataRow["Exchange"] = text2;
											dataRow["SecCode"] = text;
											item.Rows.Add(dataRow);
										}
										if (item4.Contains("SName") && !string.IsNullOrEmpty(item4["SName"].Value.ToString()) && item4["SName"].Value.ToString() != "N/A")
										{
											dataRow["Name"] = item4["SName"].Value.ToString();
										}
										string text3 = "0";
										if (text2 == "250")
										{
											dataRow["Sort"] = 23;
										}
										else if (item4.Contains("Sort") && !string.IsNullOrEmpty(item4["Sort"].Value.ToString()) && item4["Sort"].Value.ToString() != "N/A")
										{
											dataRow["Sort"] = item4["Sort"].Value.ToString();
										}
										text3 = dataRow["Sort"].ToString();
										string text4 = string.Empty;
										string text5 = string.Empty;
										if (item4.Contains("HqExchange") && !string.IsNullOrEmpty(item4["HqExchange"].Value.ToString()) && item4["HqExchange"].Value.ToString() != "N/A")
										{
											text4 = item4["HqExchange"].Value.ToString();
											dataRow["SectorCode"] = text4;
										}
										if (item4.Contains("HqCode") && !string.IsNullOrEmpty(item4["HqCode"].Value.ToString()) && item4["HqCode"].Value.ToString() != "N/A")
										{
											text5 = item4["HqCode"].Value.ToString();
											dataRow["RelateCode"] = text5;
										}
										if (item4.Contains("IsValid") && !string.IsNullOrEmpty(item4["IsValid"].Value.ToString()) && item4["IsValid"].Value.ToString() != "N/A")
										{
											if (item4["IsValid"].Value.ToString().Equals("0"))
											{
												dataRow.Delete();
												continue;
											}
											dataRow["IsValid"] = item4["IsValid"].Value.ToString();
										}
										else
										{
											dataRow["IsValid"] = "1";
										}
										if (item4.Contains("DPlace") && !string.IsNullOrEmpty(item4["DPlace"].Value.ToString()) && item4["DPlace"].Value.ToString() != "N/A")
										{
											dataRow["DecimalPlace"] = item4["DPlace"].Value.ToString();
										}
										if (item4.Contains("MarketCode") && !string.IsNullOrEmpty(item4["MarketCode"].Value.ToString()) && item4["MarketCode"].Value.ToString() != "N/A")
										{
											dataRow["MarketCode"] = item4["MarketCode"].Value.ToString();
										}
										if (item4.Contains("MinQPrice") && !string.IsNullOrEmpty(item4["MinQPrice"].Value.ToString()) && item4["MinQPrice"].Value.ToString() != "N/A")
										{
											dataRow["MiniFluct"] = item4["MinQPrice"].Value.ToString();
										}
										DataRow dataRow2 = null;
										lock (KeysWizard.SyncObj)
										{
											DataRow[] array3 = item2.Select("Value='" + text2 + "' And Value2='" + text + "'");
											if (array3.Length > 0)
											{
												dataRow2 = array3[0];
											}
											else
											{
												dataRow2 = item2.NewRow();
												item2.Rows.Add(dataRow2);
											}
										}
										dataRow2["Value"] = text2;
										dataRow2["Value2"] = text;
										dataRow2["ChooseCode"] = dataRow["MarketCode"];
										dataRow2["Name"] = dataRow["Name"];
										dataRow2["Remark"] = QuoteCategoryManager.NominalExchangeAbbr;
										dataRow2["Type"] = 1;
										dataRow2["Spell"] = ConvertHelper.GetPinYinFromChsWord(dataRow["Name"].ToString());
										AddinConsole.FileLog.Write("接收到第三方行情商品信息:" + QuoteCategoryManager.NominalExchangeAbbr + " " + text2 + " " + text3 + " " + text);
										if (!string.IsNullOrEmpty(text4) && !string.IsNullOrEmpty(text5) && !string.IsNullOrEmpty(text3))
										{
											RequestOpenClose(text4, text5, text3);
										}
									}
								}
							}
						}
						item.AcceptChanges();
						item2.AcceptChanges();
					}
					else
					{
						AddinConsole.FileLog.Write("未能接收到第三路行情商品,原包为:" + Environment.NewLine + datagram);
					}
					if (ApplicationOptions.Default.QuoteList.DefaultQuoteList != null && ApplicationOptions.Default.QuoteList.DefaultQuoteList.Equals(QuoteCategoryManager.NominalExchangeAbbr))
					{
						CategoryMenuManager.InitNominalTab();
					}
					else if (ApplicationOptions.Default.QuoteList.DefaultQuoteList != null && GroupConfigManager.PageList != null && GroupConfigManager.PageList.Count > 0)
					{
						CategoryMenuManager.InitDefaultQuoteList();
					}
					UserManager.LoadUserCustomPlate(UserManager.UserConfigDirectory);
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
						foreach (KeyValuePair<int, QuoteLinker> netlinker2 in netlinkerList)
						{
							AddinConsole.FileLog.Write("请求开收盘时间:链路:" + netlinker2.Key);
							RequestOpenClose(netlinker2.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				AddinConsole.FileLog.Write("第三方行情还回发生异常:" + ex.Message + "  stack:" + ex.StackTrace);
			}
		}

		public static void Login(string userName, string password, string version)
		{
			AppLink.Login(userName, password, version);
		}

		public static void LoginTempApplink(string userName, string password, string version)
		{
			if (TempAppLink != null)
			{
				TempAppLink.Login(userName, password, version);
			}
		}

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

		public static void RequestNotifyQuote(ICollection<QuoteGoods> reqQuotes)
		{
			if (reqQuotes.Count == 0)
			{
				return;
			}
			try
			{
				Dictionary<int, XmlDataTable> dictionary = new Dictionary<int, XmlDataTable>();
				foreach (KeyValuePair<int, QuoteLinker> netlinker in netlinkerList)
				{
					dictionary.Add(netlinker.Key, new XmlDataTable(Guid.NewGuid().ToString()));
				}
				string stringQuoteHistoryRequestType = EnumTypeToString.GetStringQuoteHistoryRequestType(CommResponse.QuoteHistoryRequestType.CODE_QUOTETIK);
				ConverPack converPack = new ConverPack();
				foreach (QuoteGoods reqQuote in reqQuotes)
				{
					ReqHisQuoteTik obj = new ReqHisQuoteTik
					{
						ExchangeId = reqQuote.ExchangeCode,
						GoodsCode = reqQuote.GoodsCode,
						Sort = string.Empty + (int)reqQuote.Sort,
						Type = stringQuoteHistoryRequestType
					};
					int serverIndex = GetServerIndex(obj.ExchangeId, obj.Sort);
					AddSendQuest(serverIndex, converPack.ReqHisQuoteTikToRow(obj), dictionary);
				}
				{
					foreach (KeyValuePair<int, XmlDataTable> item in dictionary)
					{
						RequestHisQuote(ReqHisQuote.ReqHisQuoteNotify, item.Value, item.Key);
					}
					return;
				}
			}
			catch (Exception ex)
			{
				AddinConsole.FileLog.Write(ex);
			}
		}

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

		public static void RequestHisOpenClose(QuoteGoods good, DateTime dt)
		{
			XmlDataRow xmlDataRow = new XmlDataRow();
			xmlDataRow.Add(new XmlFieldValue("ExchangeId", FieldValueType.Byte, good.ExchangeCode));
			xmlDataRow.Add(new XmlFieldValue("GoodsGroupId", FieldValueType.Byte, ((int)good.Sort).ToString()));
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
			if ((int)linker.ServerType != 999 || !QuoteCategoryManager.HasNominalQuote || QuoteCategoryManager.NominalExchangeCode != "250")
			{
				return;
			}
			DataRow[] byQuery = QuoteCategoryManager.GetGoodsByQuery(QuoteCategoryManager.NominalExchangeCode);
			int result = 0;
			DataRow[] array = byQuery;
			foreach (DataRow dataRow in array)
			{
				XmlDataRow xmlDataRow = new XmlDataRow();
				int.TryParse(dataRow["Sort"].ToString(), out result);
				string text = dataRow["MarketCode"].ToString();
				xmlDataRow.Add(new XmlFieldValue("ExchangeId", FieldValueType.Byte, QuoteCategoryManager.NominalExchangeCode));
				xmlDataRow.Add(new XmlFieldValue("GoodsGroupId", FieldValueType.Byte, result.ToString()));
				xmlDataRow.Add(new XmlFieldValue("GoodsCode", FieldValueType.String, text));
				xmlDataRow.Add(new XmlFieldValue("Type", FieldValueType.Byte, string.Empty + 'u'));
				xmlDataRow.Add(new XmlFieldValue("DataLen", FieldValueType.Int32, QuoteCategoryManager.NominalExchangeCode));
				xmlDataRow.Add(new XmlFieldValue("StartTime", FieldValueType.Int32, string.Empty));
				xmlDataRow.Add(new XmlFieldValue("EndTime", FieldValueType.Int32, string.Empty));
				xmlDataTable.Add(xmlDataRow);
			}
			if (xmlDataTable.Count > 0)
			{
				linker.RequestQuoteData(ReqHisQuote.ReqHisOpenClose, xmlDataTable);
			}
		}
	}
}
