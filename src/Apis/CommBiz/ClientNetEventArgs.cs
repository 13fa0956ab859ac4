/*
 * Event data pairing a ServerInfo with a ClientNetState. Both are given to the constructor and
 * both can be replaced through their setters; nothing is checked, so ServerInfo may be null.
 */
using System;
using Zalrilia.Apis.Data;
namespace Zalrilia.Apis.CommBiz
{
    public class ClientNetEventArgs : EventArgs
    {
        private ServerInfo m_serverInfo;
        public ServerInfo ServerInfo
        {
            get
            {
                return m_serverInfo;
            }
            set
            {
                m_serverInfo = value;
            }
        }

        private ClientNetState m_clientNetState;
        public ClientNetState ClientNetState
        {
            get
            {
                return m_clientNetState;
            }
            set
            {
                m_clientNetState = value;
            }
        }

        public ClientNetEventArgs(ServerInfo serverinfo, ClientNetState clientNetState)
        {
            m_serverInfo = serverinfo;
            m_clientNetState = clientNetState;
        }
    }
}
