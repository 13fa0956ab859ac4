/*
 * Two event argument types for server replies. ResponseEventArgs carries the server type, the
 * function code and the reply as an untyped object; only the constructor sets the server type,
 * while the code and data stay writable. ConnditionArgs carries an integer code with a raw byte
 * array.
 */
using System;
using Zalrilia.Apis.Data;
using static Zalrilia.Diagnostics.AddinConsole;
namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 线路请求状态
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        private ServerType m_ServerType;
        public ServerType ServerType
        {
            get
            {
                return m_ServerType;
            }
        }
        private Int32 m_FunCode;
        public Int32 FunCode
        {
            get
            {
                return m_FunCode;
            }
            set
            {
                m_FunCode = value;
            }
        }
        private Object m_Data;
        public Object Data
        {
            get
            {
                return m_Data;
            }
            set
            {
                m_Data = value;
            }
        }
        public ResponseEventArgs(ServerType serverType, int funcode, Object data)
        {
            m_ServerType = serverType;
            m_FunCode = funcode;
            m_Data = data;
        }
    }
    public class ConnditionArgs : EventArgs
    {
        private int m_Code;
        private byte[] m_byteData;
        public int Code
        {
            get
            {
                return m_Code;
            }
            set
            {
                m_Code = value;
            }
        }
        /// <summary>
        /// The setter and the constructor keep the caller's array reference, so later changes to
        /// that array show through ByteData.
        /// </summary>
        public byte[] ByteData
        {
            get
            {
                return m_byteData;
            }
            set
            {
                m_byteData = value;
            }
        }
        /// <summary>
        /// 股票二级市场和回购行情（普通，全推）下载通知(783)的参数
        /// </summary>
        /// <param name="code">macth 的值</param>
        /// <param name="bytes"></param>
        public ConnditionArgs(int code, byte[] bytes)
        {
            Code = code;
            ByteData = bytes;
        }
    }
}
