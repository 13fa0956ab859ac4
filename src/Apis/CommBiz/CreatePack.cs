/*
 * Defines the ordered field list for each request kind. For a given PackType, CreateRequestPack
 * returns a new dictionary that maps field name to FieldValueType, and ConverPack pairs it with
 * values by position. Any PackType outside the listed cases gets an empty dictionary, which
 * BuildRow turns into an empty row. The twelve general layouts start with an Int FuncCode; the
 * five history quote layouts have no FuncCode.
 */
using System.Collections.Generic;
using Zalrilia.Messages;

namespace Zalrilia.Apis.CommBiz
{
    public static class CreatePack
    {
        public static Dictionary<string, FieldValueType> CreateRequestPack(PackType type)
        {
            // A fresh dictionary is made on every call, so a caller may change the returned layout
            // without affecting later calls.
            Dictionary<string, FieldValueType> packtype = new Dictionary<string, FieldValueType>();
            switch (type)
            {
                case PackType.RequestLoginItems:
                    packtype.Clear();
                    // Login values in order: function code, user id, password, version, remote IP
                    // and remote port, all strings after the code.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    packtype.Add("UID", FieldValueType.String);
                    packtype.Add("PWD", FieldValueType.String);
                    packtype.Add("Version", FieldValueType.String);
                    packtype.Add("RemoteIp", FieldValueType.String);
                    packtype.Add("RemotePort", FieldValueType.String);
                    break;

                case PackType.RequestModifyPassword:
                    packtype.Clear();
                    // Function code, user id, old password, new password.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    packtype.Add("UID", FieldValueType.String);
                    packtype.Add("OLDPWD", FieldValueType.String);
                    packtype.Add("NEWPWD", FieldValueType.String);
                    break;

                case PackType.RequestNews:
                    packtype.Clear();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // Exchange and SecCode are strings; DataLen and Sort are Int.
                    packtype.Add("Exchange", FieldValueType.String);
                    packtype.Add("SecCode", FieldValueType.String);
                    packtype.Add("DataLen", FieldValueType.Int);
                    packtype.Add("Sort", FieldValueType.Int);
                    break;

                case PackType.RequestNewsByRolling:
                    packtype.Clear();
                    // Rolling news layout: ModCode, MDate and Mark are strings, and DataLen is
                    // Int.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    packtype.Add("ModCode", FieldValueType.String);
                    packtype.Add("MDate", FieldValueType.String);
                    packtype.Add("DataLen", FieldValueType.Int);
                    packtype.Add("Mark", FieldValueType.String);
                    break;

                case PackType.RequestOnlyFunCode:
                    packtype.Clear();
                    // Only the function code, for requests that need no other parameters.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    break;

                case PackType.RequestXXDL:
                    packtype.Clear();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // The same Exchange, SecCode and Sort fields as RequestNews, with string Start
                    // and End in place of DataLen.
                    packtype.Add("Exchange", FieldValueType.String);
                    packtype.Add("SecCode", FieldValueType.String);
                    packtype.Add("Start", FieldValueType.String);
                    packtype.Add("End", FieldValueType.String);
                    packtype.Add("Sort", FieldValueType.Int);
                    break;

                case PackType.RequestHisQuoteTick:
                    packtype.Clear();
                    // Matches the three values of ReqHisQuoteTikToRow. ExchangeId is a String
                    // here, while the other history quote layouts type it as Short.
                    packtype.Add("ExchangeId", FieldValueType.String);
                    packtype.Add("GoodsCode", FieldValueType.String);
                    packtype.Add("Type", FieldValueType.Short);
                    break;
                case PackType.RequestHisQuoteSortGoodsGroupMultiCol:
                    packtype.Clear();
                    // The RequestHisQuoteSortGoodsGroup layout extended with Column4 through
                    // Column10: thirteen fields that match the thirteen values of
                    // ReqHisQuoteSortGroupToRowMultiCol.
                    packtype.Add("ExchangeId", FieldValueType.Short);
                    packtype.Add("GoodsGroupId", FieldValueType.Short);
                    packtype.Add("Type", FieldValueType.Short);
                    packtype.Add("Column1", FieldValueType.Int);
                    packtype.Add("Column2", FieldValueType.Int);
                    packtype.Add("Column3", FieldValueType.Int);
                    packtype.Add("Column4", FieldValueType.Int);
                    packtype.Add("Column5", FieldValueType.Int);
                    packtype.Add("Column6", FieldValueType.Int);
                    packtype.Add("Column7", FieldValueType.Int);
                    packtype.Add("Column8", FieldValueType.Int);
                    packtype.Add("Column9", FieldValueType.Int);
                    packtype.Add("Column10", FieldValueType.Int);
                    break;
                case PackType.RequestHisQuoteSortGoodsGroup:
                    packtype.Clear();
                    // In ConverPack, GoodsGroupId receives ReqHisQuoteSort.Sort and Type receives
                    // SortType.
                    packtype.Add("ExchangeId", FieldValueType.Short);
                    packtype.Add("GoodsGroupId", FieldValueType.Short);
                    packtype.Add("Type", FieldValueType.Short);
                    packtype.Add("Column1", FieldValueType.Int);
                    packtype.Add("Column2", FieldValueType.Int);
                    packtype.Add("Column3", FieldValueType.Int);
                    break;
                case PackType.RequestHisQuoteSortGoodsCode:
                    packtype.Clear();
                    // The same as the goods group layout, except that a String GoodsCode replaces
                    // the Short GoodsGroupId.
                    packtype.Add("ExchangeId", FieldValueType.Short);
                    packtype.Add("GoodsCode", FieldValueType.String);
                    packtype.Add("Type", FieldValueType.Short);
                    packtype.Add("Column1", FieldValueType.Int);
                    packtype.Add("Column2", FieldValueType.Int);
                    packtype.Add("Column3", FieldValueType.Int);
                    break;
                case PackType.RequestHisQuoteMultiLine:
                    packtype.Clear();
                    // Six fields that match ReqHisQuoteMultiLineToRow; DataLen, StartTime and
                    // EndTime are Int although the request object holds them as strings.
                    packtype.Add("ExchangeId", FieldValueType.Short);
                    packtype.Add("GoodsCode", FieldValueType.String);
                    packtype.Add("Type", FieldValueType.Short);
                    packtype.Add("DataLen", FieldValueType.Int);
                    packtype.Add("StartTime", FieldValueType.Int);
                    packtype.Add("EndTime", FieldValueType.Int);
                    break;
                case PackType.RequestFinanceData:
                    packtype.Clear();
                    // Two string date fields, MDATE and MDATE1, after the function code.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    packtype.Add("MDATE", FieldValueType.String);
                    packtype.Add("MDATE1", FieldValueType.String);
                    break;
                case PackType.RequestEconomyIndex:
                    packtype.Clear();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // LastTime is sent as a string.
                    packtype.Add("LastTime", FieldValueType.String);
                    break;
                case PackType.RequestCacheData:
                    packtype.Clear();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // A single string MDATE after the function code.
                    packtype.Add("MDATE", FieldValueType.String);
                    break;
                case PackType.RequestByExchangeWrtCodes:
                    packtype.Clear();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // Function code, exchange and a string of WrtCodes.
                    packtype.Add("Exchange", FieldValueType.String);
                    packtype.Add("WrtCodes", FieldValueType.String);
                    break;
                case PackType.RequestByExchangeSecCode:
                    packtype.Clear();
                    packtype = new Dictionary<string,FieldValueType>();
                    packtype.Add("FuncCode", FieldValueType.Int);
                    // Function code, then string Exchange and SecCode.
                    packtype.Add("Exchange", FieldValueType.String);
                    packtype.Add("SecCode", FieldValueType.String);
                    break;
                case PackType.RequestNotice:
                    packtype.Clear();
                    packtype = new Dictionary<string,FieldValueType>();
                    // MDATE is typed Long here, unlike the String MDATE of RequestFinanceData and
                    // RequestCacheData.
                    packtype.Add("FuncCode", FieldValueType.Int);
                    packtype.Add("GroupCode", FieldValueType.String);
                    packtype.Add("MDATE", FieldValueType.Long);
                    break;
            }

            return packtype;
        }
    }
}
