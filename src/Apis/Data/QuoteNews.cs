/*
 * Holds the news headlines for one goods item. QuoteNews pairs a Goods with a growing list of
 * QuoteNewsLine entries. Each line carries an id fixed at construction, plus a title, kind, time,
 * code, kind name and category that are set afterwards through properties. Nothing here loads or
 * sorts the lines, so callers fill List directly.
 */
using System;
using System.Collections.ObjectModel;

namespace Zalrilia.Apis.Data
{
    /// <summary>
    /// 商品的新闻
    /// </summary>
    public class QuoteNews
    {
        private Goods m_goods;
        /// <summary>
        /// Created once and never replaced, so callers fill the list through the List getter and
        /// any reference they hold stays current.
        /// </summary>
        private Collection<QuoteNewsLine> m_list = new Collection<QuoteNewsLine>();

        public QuoteNews(Goods goods)
        {
            m_goods = goods;
        }

        /// <summary>
        /// 商品
        /// </summary>
        public Goods Goods
        {
            get { return m_goods; }
        }

        /// <summary>
        /// 新闻条目
        /// </summary>
        public Collection<QuoteNewsLine> List
        {
            get { return m_list; }
        }
    }

    /// <summary>
    /// 一条新闻
    /// </summary>
    public class QuoteNewsLine
    {
        private int m_id;
        private string m_title;
        private int m_kind;
        /// <summary>
        /// Starts at DateTime.MinValue until the Time setter runs, so a line built without a time
        /// reports MinValue.
        /// </summary>
        private DateTime m_time = DateTime.MinValue;
        private string m_code;
        private string m_kindName;
        private int m_category;

        /// <summary>
        /// Id is the only value taken at construction and has no setter; the other fields stay null
        /// or 0 until assigned.
        /// </summary>
        public QuoteNewsLine(int id)
        {
            m_id = id;
        }

        /// <summary>
        /// 编号
        /// </summary>
        public int Id
        {
            get { return m_id; }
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
        /// 类型
        /// </summary>
        public int Kind
        {
            get { return m_kind; }
            set { m_kind = value; }
        }

        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime Time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        /// <summary>
        /// 分类代码
        /// </summary>
        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string KindName
        {
            get { return m_kindName; }
            set { m_kindName = value; }
        }

        /// <summary>
        /// 数据库类别
        /// </summary>
        public int Category
        {
            get { return m_category; }
            set { m_category = value; }
        }
    }
}
