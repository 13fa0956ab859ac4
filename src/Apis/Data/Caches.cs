/*
 * Holds one process-wide map from MemoryCacheType to a DataTable, built once when the class is
 * first used and holding only column definitions at that point. The QuoteMenu table gets ten
 * string columns keyed on Exchange plus SecCode, and NominalQuote gets seven string columns with
 * no key. Every caller reaches the same DataTable instances through MemoryData, so rows added
 * anywhere are seen everywhere.
 */
using System.Collections.Generic;
using System.Data;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 内存缓存表
    /// </summary>
    public static class Caches
    {
        /// <summary>
        /// Set by the static field initialiser, so both tables exist before any caller reads
        /// MemoryData; nothing here reassigns the field.
        /// </summary>
        private static Dictionary<MemoryCacheType, DataTable> m_memoryData = CreateMemoryData();

        /// <summary>
        /// QuoteMenu 与 NominalQuote 两张表，一开始即存在
        /// </summary>
        public static Dictionary<MemoryCacheType, DataTable> MemoryData
        {
            get { return m_memoryData; }
        }

        private static Dictionary<MemoryCacheType, DataTable> CreateMemoryData()
        {
            // Each table is named with the enum member's ToString(), so renaming a MemoryCacheType
            // member renames its table.
            DataTable quoteMenu = new DataTable(MemoryCacheType.QuoteMenu.ToString());
            foreach (string name in new string[] { "Exchange", "SecCode", "Name", "Sort", "SectorCode", "RelateCode", "IsValid", "DecimalPlace", "MarketCode", "MiniFluct" })
            {
                quoteMenu.Columns.Add(name, typeof(string));
            }
            // Composite primary key: adding a second row with the same Exchange and SecCode throws
            // a ConstraintException, key columns reject null, and Rows.Find takes both values in
            // this order.
            quoteMenu.PrimaryKey = new DataColumn[] { quoteMenu.Columns["Exchange"], quoteMenu.Columns["SecCode"] };

            // No primary key is set, so duplicate rows are accepted and Rows.Find cannot be used
            // on this table; lookups go through Select or a scan.
            DataTable nominalQuote = new DataTable(MemoryCacheType.NominalQuote.ToString());
            foreach (string name in new string[] { "Value", "Value2", "ChooseCode", "Name", "Remark", "Type", "Spell" })
            {
                nominalQuote.Columns.Add(name, typeof(string));
            }

            Dictionary<MemoryCacheType, DataTable> data = new Dictionary<MemoryCacheType, DataTable>();
            data.Add(MemoryCacheType.QuoteMenu, quoteMenu);
            data.Add(MemoryCacheType.NominalQuote, nominalQuote);
            return data;
        }
    }
}
