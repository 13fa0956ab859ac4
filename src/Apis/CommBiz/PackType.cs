/*
 * Field layouts given to CreatePack.CreateRequestPack. The shown code uses RequestLoginItems for
 * logon and RequestModifyPassword for password changes, then fills the fields in argument order
 * through ConverPack.BuildXmlDataSet.
 */
namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 请求包的字段布局
    /// </summary>
    public enum PackType
    {
        RequestLoginItems,
        RequestModifyPassword,
        RequestNews,
        RequestNewsByRolling,
        RequestOnlyFunCode,
        RequestXXDL,
        RequestHisQuoteTick,
        RequestHisQuoteSortGoodsGroupMultiCol,
        RequestHisQuoteSortGoodsGroup,
        RequestHisQuoteSortGoodsCode,
        RequestHisQuoteMultiLine,
        RequestFinanceData,
        RequestEconomyIndex,
        RequestCacheData,
        RequestByExchangeWrtCodes,
        RequestByExchangeSecCode,
        RequestNotice
    }
}
