/*
 * Holds a proxy address and port, both settable and stored as given; a new instance has a null
 * address and port 0.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 代理服务器
    /// </summary>
    public class ProxyServerInfo
    {
        private string m_address;
        private int m_port;

        /// <summary>
        /// 代理地址
        /// </summary>
        public string Address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        /// <summary>
        /// 代理端口
        /// </summary>
        public int Port
        {
            get { return m_port; }
            set { m_port = value; }
        }
    }
}
