namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 键盘精灵
    /// </summary>
    public static class KeysWizard
    {
        private static readonly object m_syncObj = new object();

        /// <summary>
        /// 访问 NominalQuote 表的锁
        /// </summary>
        public static object SyncObj
        {
            get { return m_syncObj; }
        }
    }
}
