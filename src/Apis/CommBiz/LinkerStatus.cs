/*
 * Describes one server address: a name, an IP and a port kept as strings, plus an enabled flag.
 * All four are set by the constructor and stay writable. Nothing is parsed or validated, so a port
 * such as "8080" stays text.
 */
using System;
using Zalrilia.Apis.Communication;
using Zalrilia.Communication;
using Zalrilia.Messages;
using Zalrilia.Apis.Data;
namespace Zalrilia.Apis.CommBiz
{
    #region 地址状态枚举
    /// <summary>
    /// 当前IP地址
    /// </summary>
    public class LinkerStatus
    {
        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        private string m_ip;
        public string Ip
        {
            get
            {
                return m_ip;
            }
            set
            {
                m_ip = value;
            }
        }
        private string m_port;
        public string Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }
        private Boolean m_IsEnabled = false;
        public Boolean IsEnabled
        {
            get
            {
                return m_IsEnabled;
            }
            set
            {
                m_IsEnabled = value;
            }
        }
        /// <summary>
        /// The enabled flag passed here replaces the false default of m_IsEnabled.
        /// </summary>
        public LinkerStatus(string name,string ip,string port,Boolean IsEnabled)
        {
            m_name = name;
            m_ip = ip;
            m_port = port;
            m_IsEnabled = IsEnabled;
        }
    }
    #endregion
}
