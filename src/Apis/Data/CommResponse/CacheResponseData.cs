/*
 * Carries one cache-list reply: a data time fixed at construction and a growable list in which
 * each row is a dictionary from column name to string value. The list starts empty and is exposed
 * directly, so the code that builds the reply adds rows through DataCollection after construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 缓存列表回应
    /// </summary>
    public class CacheResponseData
    {
        private DateTime m_mDate;
        private Collection<Dictionary<string, string>> m_dataCollection = new Collection<Dictionary<string, string>>();

        public CacheResponseData(DateTime mDate)
        {
            m_mDate = mDate;
        }

        /// <summary>
        /// 数据时间
        /// </summary>
        public DateTime MDate
        {
            get { return m_mDate; }
        }

        /// <summary>
        /// 每行一个字典
        /// </summary>
        public Collection<Dictionary<string, string>> DataCollection
        {
            get { return m_dataCollection; }
        }
    }
}
