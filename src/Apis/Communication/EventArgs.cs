/*
 * Defines the event-argument types the communication layer uses to pass network state changes,
 * server responses, pushed quotes, history data and market control signals to subscribers. Each
 * stores its constructor arguments in private fields and exposes them read-only, so the values
 * cannot be swapped after the event is raised. Referenced objects, such as the byte array, are
 * held as passed, not copied.
 */
using System;
using System.Collections.Generic;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;
using Zalrilia.Quote.Messages;

namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 网络状态事件参数，Code为ClientNetState
    /// </summary>
    public class NetEventsEventArgs : EventArgs
    {
        private ServerInfo m_serverInfo;
        public ServerInfo ServerInfo
        {
            get
            {
                return m_serverInfo;
            }
        }

        private int m_code;
        public int Code
        {
            get
            {
                return m_code;
            }
        }

        /// <summary>
        /// Pairs the server whose state changed with the state code; serverInfo is stored as given,
        /// null included.
        /// </summary>
        public NetEventsEventArgs(ServerInfo serverInfo, int code)
        {
            m_serverInfo = serverInfo;
            m_code = code;
        }
    }

    /// <summary>
    /// 服务器应答事件参数
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        private int m_functionCode;
        public int FunctionCode
        {
            get
            {
                return m_functionCode;
            }
        }

        private Datagram m_datagram;
        public Datagram Datagram
        {
            get
            {
                return m_datagram;
            }
        }

        /// <summary>
        /// Both values are stored as given; nothing checks that functionCode agrees with the
        /// datagram contents.
        /// </summary>
        public ResponseEventArgs(int functionCode, Datagram datagram)
        {
            m_functionCode = functionCode;
            m_datagram = datagram;
        }
    }

    /// <summary>
    /// 行情推送事件参数
    /// </summary>
    public class QuoteTickEventArgs : EventArgs
    {
        private QuoteTik m_quote;
        public QuoteTik Quote
        {
            get
            {
                return m_quote;
            }
        }

        public QuoteTickEventArgs(QuoteTik quote)
        {
            m_quote = quote;
        }
    }

    /// <summary>
    /// 历史行情应答事件参数
    /// </summary>
    public class HistoryQuoteEventArgs : EventArgs
    {
        /// <summary>
        /// The array is kept by reference, so a handler that changes it changes what every other
        /// handler sees.
        /// </summary>
        private byte[] m_data;
        public byte[] Data
        {
            get
            {
                return m_data;
            }
        }

        public HistoryQuoteEventArgs(byte[] data)
        {
            m_data = data;
        }
    }

    /// <summary>
    /// 控制信号中的商品信息
    /// </summary>
    public class GoodInfoList<T> : List<T>
    {
        /// <summary>
        /// Returns false and leaves info unchanged when index is out of range, e.g. index 3 on a
        /// list of three; because info is passed by ref, the caller's existing value survives in
        /// that case.
        /// </summary>
        public bool GetGoodsInfo(int index, ref T info)
        {
            if (index < 0 || index >= Count)
            {
                return false;
            }
            info = this[index];
            return true;
        }
    }

    /// <summary>
    /// 控制信号(封市、休市)事件参数
    /// </summary>
    public class QuoteControlEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the list passed in, so later changes to it by the sender are visible to handlers.
        /// </summary>
        private GoodInfoList<GoodInfo> m_content;
        public GoodInfoList<GoodInfo> Content
        {
            get
            {
                return m_content;
            }
        }

        public QuoteControlEventArgs(GoodInfoList<GoodInfo> content)
        {
            m_content = content;
        }
    }

    /// <summary>
    /// 控制信号(结算价)事件参数
    /// </summary>
    public class QuoteControlPriecEventArgs : EventArgs
    {
        private GoodInfoList<GoodInfoReckon> m_goodsInfoReckon;
        public GoodInfoList<GoodInfoReckon> GoodsInfoReckon
        {
            get
            {
                return m_goodsInfoReckon;
            }
        }

        public QuoteControlPriecEventArgs(GoodInfoList<GoodInfoReckon> goodsInfoReckon)
        {
            m_goodsInfoReckon = goodsInfoReckon;
        }
    }
}
