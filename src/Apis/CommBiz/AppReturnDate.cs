/*
 * Pairs a received Datagram with the integer function code it answered; both values are settable
 * and start as null and 0.
 */
using Zalrilia.Communication;

namespace Zalrilia.Apis.CommBiz
{
    public class AppReturnDate
    {
        private Datagram m_recorddate;
        public Datagram Recorddate
        {
            get
            {
                return m_recorddate;
            }
            set
            {
                m_recorddate = value;
            }
        }

        private int m_funcode;
        public int Funcode
        {
            get
            {
                return m_funcode;
            }
            set
            {
                m_funcode = value;
            }
        }
    }
}
