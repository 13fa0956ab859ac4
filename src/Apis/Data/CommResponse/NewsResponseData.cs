/*
 * Wraps a rolling-news reply. The data time and the list of QuoteNewsLine items are passed in and
 * fixed, while Mark is set separately and stays null until assigned. The list reference is stored
 * as given, so later changes the caller makes to that list show through List.
 */
using System;
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 滚动新闻回应
    /// </summary>
    public class NewsResponseData
    {
        private DateTime m_mDate;
        private Collection<QuoteNewsLine> m_list;
        private string m_mark;

        public NewsResponseData(DateTime mDate, Collection<QuoteNewsLine> list)
        {
            m_mDate = mDate;
            m_list = list;
        }

        /// <summary>
        /// 数据时间
        /// </summary>
        public DateTime MDate
        {
            get { return m_mDate; }
        }

        /// <summary>
        /// 新闻条目
        /// </summary>
        public Collection<QuoteNewsLine> List
        {
            get { return m_list; }
        }

        /// <summary>
        /// 标记
        /// </summary>
        public string Mark
        {
            get { return m_mark; }
            set { m_mark = value; }
        }
    }
}
