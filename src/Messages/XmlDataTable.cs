/*
 * A named list of message rows, kept in insertion order and enumerable, which XmlDataSet writes as
 * a Table element and turns into a DataTable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文中的一张表
    /// </summary>
    public class XmlDataTable : IEnumerable<XmlDataRow>
    {
        private List<XmlDataRow> m_rows = new List<XmlDataRow>();

        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// The name is set only here and has no setter. It becomes the Name attribute and the
        /// DataTable name, and it is stored as given, null included.
        /// </summary>
        public XmlDataTable(string name)
        {
            m_name = name;
        }

        public int Count
        {
            get
            {
                return m_rows.Count;
            }
        }

        public XmlDataRow this[int index]
        {
            get
            {
                return m_rows[index];
            }
        }

        public void Add(XmlDataRow row)
        {
            m_rows.Add(row);
        }

        public IEnumerator<XmlDataRow> GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }
    }
}
