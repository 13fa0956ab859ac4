/*
 * Stores the permission strings and module state received at login in static fields that any code
 * can read. ValidateServerType is the only logic: it scans the quote permission list for an entry
 * whose server field matches a given server's type.
 */
using System;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 登录所得的用户权限
    /// </summary>
    public static class PremissionHelper
    {
        /// <summary>
        /// Starts as empty instead of null, so ValidateServerType finds no permissions until login
        /// sets a value.
        /// </summary>
        private static string m_quotePremission = string.Empty;
        private static string m_userGroupCode;
        private static string m_firstOpenExpression;
        private static string m_modulePremission;
        private static string m_newsPremission;
        private static ModuleState m_moduleState;

        /// <summary>
        /// 行情权限：逗号分隔的 exchange_sort_server_firstopen_x
        /// </summary>
        public static string QuotePremission
        {
            get { return m_quotePremission; }
            set { m_quotePremission = value; }
        }

        /// <summary>
        /// 用户组代码
        /// </summary>
        public static string UserGroupCode
        {
            get { return m_userGroupCode; }
            set { m_userGroupCode = value; }
        }

        /// <summary>
        /// 首次打开的商品筛选表达式
        /// </summary>
        public static string FirstOpenExpression
        {
            get { return m_firstOpenExpression; }
            set { m_firstOpenExpression = value; }
        }

        /// <summary>
        /// 模块权限
        /// </summary>
        public static string ModulePremission
        {
            get { return m_modulePremission; }
            set { m_modulePremission = value; }
        }

        /// <summary>
        /// 新闻权限
        /// </summary>
        public static string NewsPremission
        {
            get { return m_newsPremission; }
            set { m_newsPremission = value; }
        }

        /// <summary>
        /// 菜单模块状态
        /// </summary>
        public static ModuleState ModuleState
        {
            get { return m_moduleState; }
            set { m_moduleState = value; }
        }

        /// <summary>
        /// 行情权限中是否有一项走该服务器类型
        /// </summary>
        public static bool ValidateServerType(ServerInfo info)
        {
            if (info == null || string.IsNullOrEmpty(m_quotePremission))
            {
                return false;
            }
            // Empty items from doubled or trailing commas are dropped; e.g. "A_1_2_0_x,B_1_5_0_x"
            // gives two items.
            string[] items = m_quotePremission.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in items)
            {
                string[] parts = item.Split('_');
                int server;
                // Only the third underscore field is checked: in "A_1_2_0_x" it is "2", which
                // matches a server whose ServerType is 2. Items with fewer than three fields or a
                // non-numeric third field are skipped, and the first match returns true.
                if (parts.Length > 2 && int.TryParse(parts[2], out server) && server == (int)info.ServerType)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 菜单模块状态（登录回应 IMenu 的值）
    /// </summary>
    public enum ModuleState
    {
    }
}
