/*
 * Collects a function tag, a second tag and a data set through setters. MakeDatagramByDataSet then
 * turns them into a Datagram whose payload is the data set's XML text in UTF-8.
 */
using System.Text;
using Zalrilia.Communication;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 把数据集打成报文
    /// </summary>
    public class DatagramPack
    {
        private int m_tag;
        private int m_tag2;
        private XmlDataSet m_dataSet;

        public void SetFunctionTag(int tag)
        {
            m_tag = tag;
        }

        public void SetFunctionTag2(int tag2)
        {
            m_tag2 = tag2;
        }

        public void SetDataSet(XmlDataSet dataSet)
        {
            m_dataSet = dataSet;
        }

        public Datagram MakeDatagramByDataSet()
        {
            // A missing data set gives an empty payload rather than an error.
            byte[] data = m_dataSet == null ? new byte[0] : Encoding.UTF8.GetBytes(m_dataSet.ToString());
            return new Datagram((byte)m_tag, (ushort)m_tag2, data);
        }
    }
}
