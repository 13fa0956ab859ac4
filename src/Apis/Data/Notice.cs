/*
 * Holds one notice: id, title and content strings plus publication and modification times. Every
 * property is settable. The strings start null, and both times start at DateTime.MinValue, the
 * same value FormatHelper.DateTimeFromString returns for unreadable text, so an unset time and a
 * bad one look alike.
 */
using System;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Notice
    {
        private string m_id;
        private string m_title;
        private string m_content;
        private DateTime m_publisherDate = DateTime.MinValue;
        private DateTime m_mDate = DateTime.MinValue;

        /// <summary>
        /// 编号
        /// </summary>
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime PublisherDate
        {
            get { return m_publisherDate; }
            set { m_publisherDate = value; }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime MDate
        {
            get { return m_mDate; }
            set { m_mDate = value; }
        }
    }
}
