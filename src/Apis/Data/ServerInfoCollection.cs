/*
 * A list of ServerInfo entries that also carries one proxy setting, where a null Proxy means
 * connecting directly.
 */
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 应用服务器列表
    /// </summary>
    public class ServerInfoCollection : Collection<ServerInfo>
    {
        private ProxyServerInfo m_proxy;

        /// <summary>
        /// 连接使用的代理，null 为不用代理
        /// </summary>
        public ProxyServerInfo Proxy
        {
            get { return m_proxy; }
            set { m_proxy = value; }
        }
    }
}
