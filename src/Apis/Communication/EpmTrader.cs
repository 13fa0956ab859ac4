/*
 * Belongs to one NetLinker and keeps its remembered logon datagram. NetLinker calls Connected
 * after each successful connect, which resends that datagram only while IsLoginValid is true and a
 * datagram is stored. ReConnect drops the current link, and the NetLinker's loss handling then
 * reconnects it.
 */
using Zalrilia.Communication;

namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 连接维护：断线后重连，并在每次(重)连上后重发记住的登录报文
    /// </summary>
    public class EpmTrader
    {
        private NetLinker m_netLinker;

        private bool m_isLoginValid;
        public bool IsLoginValid
        {
            get
            {
                return m_isLoginValid;
            }
            set
            {
                m_isLoginValid = value;
            }
        }

        private Datagram m_logOn;
        /// <summary>
        /// 记住的登录报文
        /// </summary>
        internal Datagram LogOn
        {
            get
            {
                return m_logOn;
            }
            set
            {
                m_logOn = value;
            }
        }

        internal EpmTrader(NetLinker netLinker)
        {
            m_netLinker = netLinker;
        }

        /// <summary>
        /// 断开当前连接并重新连接
        /// </summary>
        public void ReConnect()
        {
            // Disposing the link ends its reader thread. The loss report then raises Disabled and
            // starts a retry; with no link, the retry starts right away.
            m_netLinker.Drop();
        }

        /// <summary>
        /// 连上后重发登录
        /// </summary>
        internal void Connected(TcpLink link)
        {
            if (m_isLoginValid && m_logOn != null)
            {
                link.Send(m_logOn);
            }
        }
    }
}
