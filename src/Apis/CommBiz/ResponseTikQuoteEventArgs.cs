/*
 * Event data wrapping one TikQuote, given to the constructor and replaceable through the TikQuote
 * property.
 */
using System;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommBiz
{
    public class ResponseTikQuoteEventArgs : EventArgs
    {
        private TikQuote m_TikPart;
        public TikQuote TikQuote
        {
            get
            {
                return m_TikPart;
            }
            set
            {
                m_TikPart = value;
            }
        }

        public ResponseTikQuoteEventArgs(TikQuote tikPart)
        {
            m_TikPart = tikPart;
        }
    }
}
