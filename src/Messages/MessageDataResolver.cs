/*
 * Reads a datagram's payload as UTF-8 XML and converts it into either a data set of named tables
 * or a key/value dictionary. FromDatagram produces the text. ToXmlDataSet and
 * ToParamaterDictionary both parse it with Load, then read rows with ReadRow, which builds one
 * typed value from each Field child. The expected shape is a root element holding one Primary
 * element and any number of Table elements, each holding Row elements whose Field children carry
 * Key and Type attributes. A null datagram, an empty payload, empty text or malformed XML each
 * give null instead of an exception.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using Zalrilia.Communication;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文解析
    /// </summary>
    public static class MessageDataResolver
    {
        /// <summary>
        /// 报文的XML文本，无内容时为null
        /// </summary>
        public static string FromDatagram(Datagram datagram)
        {
            if (datagram == null)
            {
                return null;
            }
            byte[] data = datagram.GetData();
            if (data == null || data.Length == 0)
            {
                return null;
            }
            // Encoding.UTF8 does not throw on invalid byte sequences; it replaces them with
            // U+FFFD.
            return Encoding.UTF8.GetString(data);
        }

        public static XmlDataSet ToXmlDataSet(string xml)
        {
            XmlElement root = Load(xml);
            if (root == null)
            {
                return null;
            }
            // If there is no Primary child, root["Primary"] is null and ReadRow returns an empty
            // row, so the set still has a primary row. SelectNodes("Table") matches only direct
            // children of the root.
            XmlDataSet set = new XmlDataSet(ReadRow(root["Primary"]));
            foreach (XmlNode node in root.SelectNodes("Table"))
            {
                // A table without a Name attribute gets the empty string as its name.
                XmlDataTable table = new XmlDataTable(((XmlElement)node).GetAttribute("Name"));
                foreach (XmlNode rowNode in node.SelectNodes("Row"))
                {
                    table.Add(ReadRow((XmlElement)rowNode));
                }
                set.Add(table);
            }
            return set;
        }

        /// <summary>
        /// 主数据行转为键值表
        /// </summary>
        public static ParamaterDictionary ToParamaterDictionary(string xml)
        {
            XmlElement root = Load(xml);
            if (root == null)
            {
                return null;
            }
            ParamaterDictionary content = new ParamaterDictionary();
            // Only the Primary row is read here; any Table elements are ignored.
            foreach (XmlFieldValue field in ReadRow(root["Primary"]))
            {
                content[field.Key] = field.Value;
            }
            return content;
        }

        private static XmlElement Load(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the text
            // refers to.
            doc.XmlResolver = null;
            // Only XmlException is caught, so malformed text gives null and the callers return
            // null.
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return null;
            }
            return doc.DocumentElement;
        }

        private static XmlDataRow ReadRow(XmlElement element)
        {
            XmlDataRow row = new XmlDataRow();
            if (element == null)
            {
                return row;
            }
            foreach (XmlNode node in element.SelectNodes("Field"))
            {
                XmlElement field = (XmlElement)node;
                FieldValueType type;
                // A missing or unrecognised Type falls back to String. Enum.TryParse also accepts
                // numeric text, so Type="3" parses to the value 3 even when no member has it.
                if (!Enum.TryParse(field.GetAttribute("Type"), out type))
                {
                    type = FieldValueType.String;
                }
                // A missing Key attribute gives an empty key. InnerText joins the text of all
                // descendants of the Field.
                row.Add(new XmlFieldValue(field.GetAttribute("Key"), type, ToValue(type, field.InnerText)));
            }
            return row;
        }

        /// <summary>
        /// 按类型还原值，不符合类型的保留文本
        /// </summary>
        private static object ToValue(FieldValueType type, string text)
        {
            // The invariant culture makes "1.5" parse the same on every machine locale.
            CultureInfo culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case FieldValueType.Int:
                case FieldValueType.Int32:
                    int i;
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
                    // thousands separators. Out-of-range text such as "3000000000" fails here and
                    // is returned as text.
                    if (int.TryParse(text, NumberStyles.Integer, culture, out i)) return i;
                    break;
                case FieldValueType.Short:
                    short s;
                    // For example "40000" exceeds the short range and stays a string.
                    if (short.TryParse(text, NumberStyles.Integer, culture, out s)) return s;
                    break;
                case FieldValueType.Long:
                    long l;
                    if (long.TryParse(text, NumberStyles.Integer, culture, out l)) return l;
                    break;
                case FieldValueType.Byte:
                    byte b;
                    // A negative value such as "-1" fails for byte and stays a string.
                    if (byte.TryParse(text, NumberStyles.Integer, culture, out b)) return b;
                    break;
                case FieldValueType.MoneyCount:
                    decimal d;
                    // NumberStyles.Number allows a decimal point and thousands separators, so
                    // "1,234.50" becomes 1234.50m.
                    if (decimal.TryParse(text, NumberStyles.Number, culture, out d)) return d;
                    break;
            }
            // The String type, any type not listed above, and every failed parse return the raw
            // text, so callers can get a string where they expect a number.
            return text;
        }
    }
}
