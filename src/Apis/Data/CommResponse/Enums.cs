namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 登录结果（服务器回应的 RetCode）
    /// </summary>
    public enum LogOnState
    {
        ConnectError = 0,
        Success = 1,
        /// <summary>同 Success</summary>
        Succeed = 1,
        VersionNotAllowed = 2
    }

    /// <summary>
    /// 行情历史请求类型（值为类型字符）
    /// </summary>
    public enum QuoteHistoryRequestType
    {
        /// <summary>交易日</summary>
        b = 'b',
        /// <summary>开收盘</summary>
        u = 'u',
        /// <summary>显示模式</summary>
        t = 't',
        /// <summary>逐笔成交</summary>
        SendDetailTrans = 'w',
        /// <summary>分价成交</summary>
        SendPriceTotalVol = 'a',
        /// <summary>即时行情订阅</summary>
        CODE_QUOTETIK = 'q'
    }
}
