/*
 * A string-keyed table of values for a message's primary row.
 */
using System.Collections.Generic;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文主数据行的键值表
    /// </summary>
    public class ParamaterDictionary
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        /// <summary>
        /// 取值，不存在的键为null
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value;
                // A missing key and a key set to null both read as null; use ContainsKey to tell
                // them apart.
                return m_values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                m_values[key] = value;
            }
        }
    }
}
