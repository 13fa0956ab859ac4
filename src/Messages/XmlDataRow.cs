/*
 * Holds one row of message fields in insertion order. Fields can be looked up by position or by
 * key, and the row is enumerable for serialization.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文中的一行字段
    /// </summary>
    public class XmlDataRow : IEnumerable<XmlFieldValue>
    {
        private List<XmlFieldValue> m_fields = new List<XmlFieldValue>();

        public int Count
        {
            get
            {
                return m_fields.Count;
            }
        }

        public XmlFieldValue this[int index]
        {
            get
            {
                return m_fields[index];
            }
        }

        /// <summary>
        /// 按键取字段，不存在时为null
        /// </summary>
        public XmlFieldValue this[string key]
        {
            get
            {
                // A linear search that returns the first field with the key. A duplicate key added
                // later is never found by key, though it still appears in enumeration and in
                // ToString.
                foreach (XmlFieldValue field in m_fields)
                {
                    if (field.Key == key)
                    {
                        return field;
                    }
                }
                return null;
            }
        }

        public void Add(XmlFieldValue field)
        {
            m_fields.Add(field);
        }

        public bool Contains(string key)
        {
            // Relies on the key lookup, so each call scans the row.
            return this[key] != null;
        }

        public IEnumerator<XmlFieldValue> GetEnumerator()
        {
            return m_fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_fields.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (XmlFieldValue field in m_fields)
            {
                if (text.Length > 0)
                {
                    text.Append(", ");
                }
                // Writes fields as key=value separated by a comma and a space, for example a=1,
                // b=x. A null value appends nothing after the equals sign.
                text.Append(field.Key).Append('=').Append(field.Value);
            }
            return text.ToString();
        }
    }
}
