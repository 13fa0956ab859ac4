/*
 * Keeps one shared UpdateInfo with an update address, writes that address to Update.xml in the
 * program directory, and starts an update by passing the address to Process.Start. Both operations
 * log failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Zalrilia.Apis.Data;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.CommonControl
{
    /// <summary>
    /// 程序升级
    /// </summary>
    public static class UpdateManager
    {
        private const string UpdateFileName = "Update.xml";

        private static UpdateInfo m_updateInfo = new UpdateInfo();

        /// <summary>
        /// 升级信息
        /// </summary>
        public static UpdateInfo UpdateInfo
        {
            get { return m_updateInfo; }
        }

        /// <summary>
        /// 把升级信息写入程序目录的 Update.xml
        /// </summary>
        public static void Save()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement root = doc.CreateElement("Update");
                // A null Url is written as an empty attribute, so the file is produced either way.
                root.SetAttribute("Url", m_updateInfo.Url == null ? string.Empty : m_updateInfo.Url.ToString());
                doc.AppendChild(root);
                // BaseDirectory keeps the path independent of the current working directory.
                doc.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateFileName));
            }
            catch (Exception ex)
            {
                AddinConsole.FileLog.Write("保存升级信息出错:" + ex.Message);
            }
        }

        /// <summary>
        /// 从升级地址开始升级
        /// </summary>
        public static void Update(UpdateMode mode)
        {
            Uri url = m_updateInfo.Url;
            if (url == null)
            {
                // With no address there is no update, and nothing is logged.
                return;
            }
            try
            {
                // The mode appears only in this log line; it does not change how the update
                // starts.
                AddinConsole.FileLog.Write("开始升级(" + mode + "):" + url);
                Process.Start(url.ToString());
            }
            catch (Exception ex)
            {
                AddinConsole.FileLog.Write("启动升级出错:" + ex.Message);
            }
        }
    }

    /// <summary>
    /// 升级信息
    /// </summary>
    public class UpdateInfo
    {
        private Uri m_url;

        /// <summary>
        /// 升级地址
        /// </summary>
        public Uri Url
        {
            get { return m_url; }
            set { m_url = value; }
        }
    }
}
