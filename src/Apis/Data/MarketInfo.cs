/*
 * Two settable switches for a market: whether it is enabled and whether its open and close times
 * are requested. Both are false on a new instance.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 市场设置
    /// </summary>
    public class MarketInfo
    {
        private bool m_rootEnabled;
        private bool m_openCloseTimeRequestEnable;

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool RootEnabled
        {
            get { return m_rootEnabled; }
            set { m_rootEnabled = value; }
        }

        /// <summary>
        /// 是否请求开收盘时间
        /// </summary>
        public bool OpenCloseTimeRequestEnable
        {
            get { return m_openCloseTimeRequestEnable; }
            set { m_openCloseTimeRequestEnable = value; }
        }
    }
}
