/*
 * Models a message data set as one primary row followed by named tables of rows. ToString writes
 * it as XML with a DataSet root, a Primary element and one Table element per table. Each field
 * becomes a Field element with Key and Type attributes and its value as text. ToDataSet copies the
 * tables, but not the primary row, into an ADO.NET DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zalrilia.Messages
{
    /// <summary>
    /// 报文数据集：一行主数据，后跟若干数据表
    /// </summary>
    public class XmlDataSet
    {
        private List<XmlDataTable> m_tables = new List<XmlDataTable>();

        private XmlDataRow m_primary;
        public XmlDataRow Primary
        {
            get
            {
                return m_primary;
            }
        }

        public XmlDataSet(XmlDataRow primary)
        {
            // A null primary row is replaced by an empty one, so serialization can always write a
            // Primary element.
            m_primary = primary ?? new XmlDataRow();
        }

        public int Count
        {
            get
            {
                return m_tables.Count;
            }
        }

        public XmlDataTable this[int index]
        {
            get
            {
                return m_tables[index];
            }
        }

        public void Add(XmlDataTable table)
        {
            m_tables.Add(table);
        }

        /// <summary>
        /// 数据集的XML文本
        /// </summary>
        public override string ToString()
        {
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("DataSet");
                WriteRow(writer, "Primary", m_primary);
                foreach (XmlDataTable table in m_tables)
                {
                    writer.WriteStartElement("Table");
                    writer.WriteAttributeString("Name", table.Name);
                    foreach (XmlDataRow row in table)
                    {
                        WriteRow(writer, "Row", row);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // The XmlWriter is disposed before this line, which flushes its buffered output into
            // the StringWriter; reading the text inside the using block could miss the tail.
            return text.ToString();
        }

        private static void WriteRow(XmlWriter writer, string name, XmlDataRow row)
        {
            writer.WriteStartElement(name);
            foreach (XmlFieldValue field in row)
            {
                writer.WriteStartElement("Field");
                writer.WriteAttributeString("Key", field.Key);
                writer.WriteAttributeString("Type", field.Type.ToString());
                // Invariant conversion keeps numbers formatted the same on every machine, and a
                // null value becomes empty text.
                writer.WriteString(Convert.ToString(field.Value, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// 转为DataSet：每张表一个DataTable，每个键一列
        /// </summary>
        public static DataSet ToDataSet(XmlDataSet set)
        {
            if (set == null)
            {
                return null;
            }
            DataSet data = new DataSet();
            foreach (XmlDataTable table in set.m_tables)
            {
                DataTable dataTable = new DataTable(table.Name);
                foreach (XmlDataRow row in table)
                {
                    DataRow dataRow = dataTable.NewRow();
                    foreach (XmlFieldValue field in row)
                    {
                        // Columns are created as keys first appear, typed as object. A row that
                        // lacks a key gets DBNull in that column, and rows added before the column
                        // existed also read DBNull.
                        if (!dataTable.Columns.Contains(field.Key))
                        {
                            dataTable.Columns.Add(field.Key, typeof(object));
                        }
                        // Null values become DBNull, the null marker that DataRow expects. A key
                        // repeated within one row overwrites the earlier value in the same column.
                        dataRow[field.Key] = field.Value ?? DBNull.Value;
                    }
                    dataTable.Rows.Add(dataRow);
                }
                data.Tables.Add(dataTable);
            }
            return data;
        }
    }
}
