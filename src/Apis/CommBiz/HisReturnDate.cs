/*
 * Holds a history result as an untyped object, with an integer size and the object that produced
 * it. Callers must cast Hisdate to the type they expect, and nothing checks Datesize against it.
 */
namespace Zalrilia.Apis.CommBiz
{
    public class HisReturnDate
    {
        private object m_hisdate;
        public object Hisdate
        {
            get
            {
                return m_hisdate;
            }
            set
            {
                m_hisdate = value;
            }
        }

        private int m_datesize;
        public int Datesize
        {
            get
            {
                return m_datesize;
            }
            set
            {
                m_datesize = value;
            }
        }

        private object m_sender;
        public object Sender
        {
            get
            {
                return m_sender;
            }
            set
            {
                m_sender = value;
            }
        }
    }
}
