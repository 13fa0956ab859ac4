/*
 * PrimaryFunction fills the datagram Tag. ControlFunction codes are matched against the incoming
 * Tag2 in NetLinker.Dispatch: 20 is dropped, 21 raises UserLogOn, and 22 and 23 raise quote
 * control events.
 */
namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 一级功能号(报文Tag)
    /// </summary>
    public enum PrimaryFunction : byte
    {
        ResData = 1,
        RequestAppData = 2,
        RequestStatisticalCommunication = 3,
        QUERY = 4,
        SUBSCRIBE = 5
    }

    /// <summary>
    /// 控制功能号(报文Tag2)
    /// </summary>
    public enum ControlFunction : ushort
    {
        StatisticalCommunication = 20,
        UserLogOn = 21,
        QuoteControl = 22,
        QuoteControl2 = 23
    }

    /// <summary>
    /// 线路使用状况
    /// </summary>
    public enum LinkerUseStatus
    {
        Smooth,
        Slow,
        Bad
    }
}
