/*
 * Holds the result of a log-on reply. State, newest version and update mode are fixed by the
 * constructor, while Update and MaturityDate are filled in later. Update starts false, so a
 * suggested update counts as declined until the handler sets it. MaturityDate starts at
 * DateTime.MinValue, which callers can test for an unset date.
 */
using System;

namespace Zalrilia.Apis.Data.CommResponse
{
    /// <summary>
    /// 登录回应
    /// </summary>
    public class LogOnResponseData
    {
        /// <summary>
        /// LogOnState gives both Success and Succeed the value 1, so either name compares equal to
        /// a stored success.
        /// </summary>
        private LogOnState m_state;
        private Version m_maxVersion;
        private UpdateMode m_updateMode;
        private bool m_update;
        private DateTime m_maturityDate = DateTime.MinValue;

        public LogOnResponseData(LogOnState state, Version maxVersion, UpdateMode updateMode)
        {
            m_state = state;
            m_maxVersion = maxVersion;
            m_updateMode = updateMode;
        }

        /// <summary>
        /// 登录结果
        /// </summary>
        public LogOnState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// 最新版本
        /// </summary>
        public Version MaxVersion
        {
            get { return m_maxVersion; }
        }

        /// <summary>
        /// 升级方式
        /// </summary>
        public UpdateMode UpdateMode
        {
            get { return m_updateMode; }
        }

        /// <summary>
        /// 用户是否接受建议的升级（处理 Response 时设置）
        /// </summary>
        public bool Update
        {
            get { return m_update; }
            set { m_update = value; }
        }

        /// <summary>
        /// 到期日
        /// </summary>
        public DateTime MaturityDate
        {
            get { return m_maturityDate; }
            set { m_maturityDate = value; }
        }
    }
}
