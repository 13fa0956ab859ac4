/*
 * Tag2 codes 6 through 13; NetLinker routes 12 to tick events and the other codes to
 * HistoryQuoteReceive.
 */
namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 行情服务请求功能号
    /// </summary>
    public enum ReqHisQuote : short
    {
        ReqHisOpenClose = 6,
        ReqHisQuoteTik,
        ReqHisQuoteMultiLine,
        RequestConditionVigilanceExtendInfom,
        ReqHisQuoteSort,
        ReqHisQuoteSortMultiCol,
        ReqHisQuoteNotify,
        ReqQuoteExchangeDate
    }
}
