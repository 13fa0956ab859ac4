/*
 * Turns request objects into XmlDataRow values. Each ReqHisQuote converter fetches a field layout
 * from CreatePack and passes it to BuildRow together with the request's string properties in
 * order. BuildRow and BuildXmlDataSet both match layout entries to values by position, so the
 * value order must follow the order in which CreatePack added the fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zalrilia.Diagnostics;
using static Zalrilia.Diagnostics.AddinConsole;
using Zalrilia.Messages;

namespace Zalrilia.Apis.CommBiz
{
    public class ConverPack
    {
        /// <summary>
        /// Walks the layout in enumeration order and takes the next value for each field. It stops
        /// when the values run out, so layout fields past the last value are left out, and values
        /// beyond the layout are ignored. A null value is replaced by "" in the passed array
        /// itself. The single row is wrapped in a new XmlDataSet.
        /// </summary>
        public XmlDataSet BuildXmlDataSet(Dictionary<string, FieldValueType> packtype, params object[] values)
        {
            XmlDataRow row = new XmlDataRow();
            int i = 0;
            int length = values.Length;
            foreach (KeyValuePair<string, FieldValueType> pair in packtype)
            {
                if (i >= length)
                {
                    break;
                }

                if (values[i] == null)
                {
                    values[i] = "";
                }

                row.Add(new XmlFieldValue(pair.Key, pair.Value, values[i]));
                i++;
            }

            return new XmlDataSet(row);
        }
        /// <summary>
        /// 逐笔行情
        /// </summary>
        /// <param name="reqdata"></param>
        /// <returns></returns>
        public XmlDataRow ReqHisQuoteTikToRow(ReqHisQuoteTik reqdata)
        {
            // Three values for the three tick fields: ExchangeId, GoodsCode and Type.
            return this.BuildRow(CreatePack.CreateRequestPack(PackType.RequestHisQuoteTick),
                                reqdata.ExchangeId, reqdata.GoodsCode, reqdata.Type);
        }
        /// <summary>
        /// 多行情
        /// </summary>
        /// <param name="reqdata"></param>
        /// <returns></returns>
        public XmlDataRow ReqHisQuoteMultiLineToRow(ReqHisQuoteMultiLine reqdata)
        {
            return this.BuildRow(CreatePack.CreateRequestPack(PackType.RequestHisQuoteMultiLine),
                                reqdata.ExchangeId, reqdata.GoodsCode, reqdata.Type,
                                reqdata.DataLen, reqdata.StartTime, reqdata.EndTime);
        }

        /// <summary>
        /// 商品代码排序
        /// </summary>
        /// <param name="reqdata"></param>
        /// <returns></returns>
        public XmlDataRow ReqHisQuoteSortCodeToRow(ReqHisQuoteSort reqdata)
        {
            // SortType fills the layout's Type field.
            return this.BuildRow(CreatePack.CreateRequestPack(PackType.RequestHisQuoteSortGoodsCode),
                                reqdata.ExchangeId, reqdata.GoodsCode, reqdata.SortType,
                                reqdata.Column1, reqdata.Column2, reqdata.Column3);
        }
        /// <summary>
        /// 商品组代码排序
        /// </summary>
        /// <param name="reqdata"></param>
        /// <returns></returns>
        public XmlDataRow ReqHisQuoteSortGroupToRow(ReqHisQuoteSort reqdata)
        {
            // Sort, not GoodsCode, fills the GoodsGroupId field here.
            return this.BuildRow(CreatePack.CreateRequestPack(PackType.RequestHisQuoteSortGoodsGroup),
                                reqdata.ExchangeId, reqdata.Sort, reqdata.SortType,
                                reqdata.Column1, reqdata.Column2, reqdata.Column3);
        }

        /// <summary>
        /// 商品组代码排序
        /// </summary>
        /// <param name="reqdata"></param>
        /// <returns></returns>
        public XmlDataRow ReqHisQuoteSortGroupToRowMultiCol(ReqHisQuoteSort reqdata)
        {
            // Thirteen values for the thirteen multi-column fields; Sort again fills GoodsGroupId.
            return this.BuildRow(CreatePack.CreateRequestPack(PackType.RequestHisQuoteSortGoodsGroupMultiCol),
                                reqdata.ExchangeId, reqdata.Sort, reqdata.SortType,
                                reqdata.Column1, reqdata.Column2, reqdata.Column3,
                                 reqdata.Column4, reqdata.Column5, reqdata.Column6,
                                 reqdata.Column7, reqdata.Column8, reqdata.Column9,
                                 reqdata.Column10);
        } 
        /// <summary>
        /// Uses the same positional pairing as BuildXmlDataSet but returns the bare row; for
        /// example, four fields and two values give a two-field row. Any exception, COM or
        /// otherwise, is logged to FileLog and becomes a null return, so callers must handle null.
        /// </summary>
        public XmlDataRow BuildRow(Dictionary<string, FieldValueType> packtype, params string[] values)
        {
            try
            {
                XmlDataRow row = new XmlDataRow();
                int i = 0;
                int length = values.Length;
                foreach (KeyValuePair<string, FieldValueType> pair in packtype)
                {
                    if (i >= length)
                    {
                        break;
                    }

                    if (values[i] == null)
                    {
                        values[i] = "";
                    }
                    row.Add(new XmlFieldValue(pair.Key, pair.Value, values[i]));
                    i++;
                }

                return row;
            }
            catch (COMException comExp)
            {
                FileLog.Write(comExp);
                return null;
            }
            catch (Exception exp)
            {
                FileLog.Write(exp);
                return null;
            }
        }
    }
}
