/*
 * Lists the field identifiers a pushed quote can carry; TikQuote uses them as the keys under which
 * it stores each value.
 */
namespace Zalrilia.Quote
{
    /// <summary>
    /// 推送行情的字段（XML 字段名即枚举名）
    /// </summary>
    public enum QuoteTikPart
    {
        /// <summary>
        /// Members take numbers in declaration order from 0, for example BuyPrice1 is 0 and
        /// SellPrice1 is 10, so inserting or reordering members changes any number stored for them.
        /// </summary>
        BuyPrice1,
        BuyPrice2,
        BuyPrice3,
        BuyPrice4,
        BuyPrice5,
        BuyLot1,
        BuyLot2,
        BuyLot3,
        BuyLot4,
        BuyLot5,
        SellPrice1,
        SellPrice2,
        SellPrice3,
        SellPrice4,
        SellPrice5,
        SellLot1,
        SellLot2,
        SellLot3,
        SellLot4,
        SellLot5,
        LastPrice,
        LastLot,
        HighPrice,
        LowPrice,
        OpenPrice,
        ClosePrice,
        TotalLot,
        TotalValue,
        ClosePanKou,
        PreQuotation,
        ChangeSymbo,
        QuotationBigSmall,
        DeliveryDays,
        HighestLimitValue,
        IsStopTrade,
        BuyMyLot1,
        BuyMyLot2,
        BuyMyLot3,
        BuyMyLot4,
        BuyMyLot5,
        SellMyLot1,
        SellMyLot2,
        SellMyLot3,
        SellMyLot4,
        SellMyLot5
    }
}
