/*
 * Holds one immutable message field: a key, a declared FieldValueType and a value. Two
 * constructors take the same three values in different orders, and both end up in the first one.
 */
namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文中的一个字段：键、类型、值
    /// </summary>
    public class XmlFieldValue
    {
        private string m_key;
        public string Key
        {
            get
            {
                return m_key;
            }
        }

        private FieldValueType m_type;
        public FieldValueType Type
        {
            get
            {
                return m_type;
            }
        }

        private object m_value;
        public object Value
        {
            get
            {
                return m_value;
            }
        }

        public XmlFieldValue(string key, FieldValueType type, object value)
        {
            m_key = key;
            m_type = type;
            // The value is not checked against the declared type.
            m_value = value;
        }

        public XmlFieldValue(string key, object value, FieldValueType type)
            : this(key, type, value)
        {
        }
    }
}
