/*
 * Defines the numeric codes matched against server data: server kinds, connection and password
 * states, update modes, quote control signals, trade time kinds, memory cache tables and
 * application function numbers. Where a value is explicit, changing it changes what is sent or
 * matched, so existing numbers must stay fixed. Several enums give two names the same value; those
 * names then compare equal, and ToString may return either one.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 服务器类型
    /// </summary>
    public enum ServerType
    {
        /// <summary>应用服务</summary>
        Application = 0,
        /// <summary>应用服务（同 Application）</summary>
        App = 0,
        QuoteServer1 = 1,
        QuoteServer2 = 2,
        QuoteServer3 = 3,
        QuoteServer4 = 4,
        LEVEL2Quote = 5,
        ProtectAlphaServer = 6,
        /// <summary>
        /// 8 has no name, so casting 8 to ServerType yields an unnamed value for which
        /// Enum.IsDefined returns false.
        /// </summary>
        Quote = 7,
        /// <summary>资讯服务</summary>
        BriefData = 9,
        /// <summary>升级服务</summary>
        UpdateLoader = 10,
        /// <summary>综合新闻服务</summary>
        NewsAddress = 11,
        /// <summary>密码修改服务</summary>
        ChangePassword = 12,
        NewsManage = 13,
        /// <summary>Bug报告服务</summary>
        BugReport = 14,
        /// <summary>我的资讯服务</summary>
        ZiXuanLoader = 19
    }

    /// <summary>
    /// 服务器级别
    /// </summary>
    public enum ServerLevel
    {
        /// <summary>
        /// Only value 1 is named; C# accepts a cast of any other int to ServerLevel, and the result
        /// matches no member.
        /// </summary>
        MasterServer = 1
    }

    /// <summary>
    /// 网络连接状态
    /// </summary>
    public enum ClientNetState
    {
        Attempt = 1,
        Enabled = 2,
        Disabled = 3,
        ReLoginSusscess = 4,
        /// <summary>用户已在别处登录</summary>
        UserLogOn = 5
    }

    /// <summary>
    /// 修改密码结果
    /// </summary>
    public enum ModifyPasswordState
    {
        Success = 1,
        NotAllowed = 2,
        Failure = 3
    }

    /// <summary>
    /// 升级方式
    /// </summary>
    public enum UpdateMode
    {
        /// <summary>
        /// None is 0, the default of an unassigned UpdateMode field, so a freshly created holder
        /// reads as no update.
        /// </summary>
        None = 0,
        Suggest = 1,
        Force = 2
    }

    /// <summary>
    /// 商品分类，其它值为商品组编号
    /// </summary>
    public enum GoodsType
    {
        /// <summary>整个交易所</summary>
        交易所 = 0
    }

    /// <summary>
    /// 行情控制信号
    /// </summary>
    public enum QuoteControlMessage
    {
        /// <summary>
        /// Values start at 1, so a GoodInfo.HqTradeStatus of 0, the struct default, matches no
        /// member.
        /// </summary>
        封市 = 1,
        休市 = 2,
        结算价 = 3
    }

    /// <summary>
    /// 交易时间类型
    /// </summary>
    public enum TradeTimeType
    {
        /// <summary>
        /// No explicit values, so these are 0, 1 and 2 in declaration order; inserting a member
        /// shifts every later value.
        /// </summary>
        准备收盘,
        开盘,
        收盘
    }

    /// <summary>
    /// 内存缓存表
    /// </summary>
    public enum MemoryCacheType
    {
        /// <summary>
        /// Implicit values 0 and 1; Caches uses ToString() of these names as its table names.
        /// </summary>
        QuoteMenu,
        NominalQuote
    }

    /// <summary>
    /// 应用服务功能号
    /// </summary>
    public enum AppFunction
    {
        /// <summary>
        /// Numbers fall in separate ranges (1–2, 50–71, 101–110, 3027–3028, 4024–4041) with gaps
        /// between; only the listed numbers have names.
        /// </summary>
        LogOn = 1,
        ModifyPassword = 2,
        MarketCatagory = 50,
        MarketDetail = 51,
        DefaultExponent = 52,
        GoodsGroupInfo = 53,
        EconomyIndex = 54,
        HotPointPlate = 55,
        GoodsList = 56,
        HKStockFinanceList = 57,
        DomesticStockFinanceList = 58,
        HKWarrantList = 59,
        DomesticWarrantList = 60,
        AHGoods = 61,
        OfficialSectorList = 62,
        ABGoods = 63,
        ExchangeList = 64,
        RmbRate = 65,
        SectorList = 66,
        BrokerList = 67,
        QuoteHeadDetail = 68,
        QuoteHead = 69,
        ExponentList = 70,
        ExchangeChange = 71,
        RollingNews = 101,
        NewsList = 102,
        CompanyNews = 103,
        FinanceNews = 104,
        NoticePublishRequest = 105,
        WarrantData = 106,
        AdditionalQuoteData = 107,
        LastFinancialIndicatorsData = 108,
        FinanceList = 109,
        AdditionalGoods = 110,
        InformationMine = 3027,
        InformationMineSimply = 3028,
        FactorList = 4024,
        FactorContent = 4025,
        DataExtractorList = 4026,
        ReqDataDistllContent = 4027,
        FactorOption = 4040,
        InformationMineReright = 4041
    }
}
