/*
 * Describes one server endpoint. The constructor fixes the type, address, port and level as
 * read-only values, while the display name and the speed-test text can be filled in later through
 * setters.
 */
namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 服务器地址信息
    /// </summary>
    public class ServerInfo
    {
        private ServerType m_serverType;
        private string m_address;
        private short m_port;
        private ServerLevel m_level;
        private string m_name;
        /// <summary>
        /// Speed holds the measurement as text rather than a number, so it is stored and returned
        /// without any numeric handling.
        /// </summary>
        private string m_speed;

        /// <summary>
        /// Stores the four values exactly as given; it does not check the address for null or the
        /// port for range.
        /// </summary>
        public ServerInfo(ServerType serverType, string address, short port, ServerLevel level)
        {
            m_serverType = serverType;
            m_address = address;
            m_port = port;
            m_level = level;
        }

        /// <summary>
        /// 服务器类型
        /// </summary>
        public ServerType ServerType
        {
            get { return m_serverType; }
        }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get { return m_address; }
        }

        /// <summary>
        /// 端口
        /// </summary>
        public short Port
        {
            get { return m_port; }
        }

        /// <summary>
        /// 级别
        /// </summary>
        public ServerLevel Level
        {
            get { return m_level; }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// 测速结果（文本）
        /// </summary>
        public string Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }
    }
}
