/*
 * Wraps one NetLinker for a quote server type. Connect builds a logon datagram holding the check
 * code and the server type number, and stores it in the EpmTrader with IsLoginValid set. The
 * datagram is then sent on this connect and on every later successful reconnect. The request
 * methods forward tables to NetLinker.RequestQuoteData with the function code as Tag2.
 * SetCheckCode must come before Connect, because a later change takes effect only at the next
 * Connect.
 */
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Messages;

namespace Zalrilia.Apis.CommBiz
{
    /// <summary>
    /// 到一类行情服务器的连接，连上后先发验证码
    /// </summary>
    public class QuoteLinker
    {
        private string m_checkCode;

        private NetLinker m_netLinker = new NetLinker();
        public NetLinker NetLinker
        {
            get
            {
                return m_netLinker;
            }
        }

        /// <summary>
        /// 服务器类型
        /// </summary>
        public ServerType ServerType
        {
            get
            {
                // The type comes from the first server in the NetLinker list; an empty list gives
                // 0.
                return (ServerType)m_netLinker.Id;
            }
        }

        private bool m_isNeedReCreate;
        public bool IsNeedReCreate
        {
            get
            {
                return m_isNeedReCreate;
            }
            set
            {
                m_isNeedReCreate = value;
            }
        }

        /// <summary>
        /// This flag is static, so every QuoteLinker instance shares one value.
        /// </summary>
        private static bool m_nominalQuoteIsReturn;
        /// <summary>
        /// 第三方行情商品是否已返回
        /// </summary>
        public static bool NominalQuoteIsReturn
        {
            get
            {
                return m_nominalQuoteIsReturn;
            }
            set
            {
                m_nominalQuoteIsReturn = value;
            }
        }

        public void SetCheckCode(string checkCode)
        {
            m_checkCode = checkCode;
        }

        public void Connect()
        {
            XmlDataRow row = new XmlDataRow();
            // A check code that was never set is sent as an empty string.
            row.Add(new XmlFieldValue("HqCheck", FieldValueType.String, m_checkCode ?? string.Empty));
            row.Add(new XmlFieldValue("ServerType", FieldValueType.Int, m_netLinker.Id));
            // Storing the datagram in LogOn, rather than sending it here, is what makes NetLinker
            // resend it each time it connects.
            m_netLinker.EpmTrader.LogOn = NetLinker.MakeDatagram(PrimaryFunction.RequestAppData, (int)AppFunction.LogOn, new XmlDataSet(row));
            m_netLinker.EpmTrader.IsLoginValid = true;
            m_netLinker.Connect();
        }

        public void Close()
        {
            m_netLinker.Close();
        }

        public void RequestQuoteData(ReqHisQuote code, XmlDataTable rows)
        {
            m_netLinker.RequestQuoteData((short)code, rows);
        }

        public void RequestQuoteData(ReqHisQuote code, XmlDataRow row)
        {
            // A single row is wrapped in its own table, named with a fresh GUID.
            XmlDataTable rows = new XmlDataTable(System.Guid.NewGuid().ToString());
            rows.Add(row);
            m_netLinker.RequestQuoteData((short)code, rows);
        }

        public void RequestConditionVigilanceExtendInfom(ReqHisQuote code, XmlDataTable rows)
        {
            m_netLinker.RequestQuoteData((short)code, rows);
        }

        public void ReQuestMuHisQuote(ReqHisQuoteMultiLine request)
        {
            // Sent as ReqHisQuoteMultiLine, Tag2 8, so a reply with that code reaches NetLinker's
            // HistoryQuoteReceive event.
            RequestQuoteData(ReqHisQuote.ReqHisQuoteMultiLine, new ConverPack().ReqHisQuoteMultiLineToRow(request));
        }
    }
}
