/*
 * Keeps process-wide user state: the password-change server, the user configuration directory and
 * the list of custom plate names. LoadUserCustomPlate reads plate names from an XML file in a
 * given directory and swaps them into the shared list under a lock. CustomPlates hands out a
 * snapshot taken under the same lock, so a reader never sees a half-replaced list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalrilia.Apis.Data;
using Zalrilia.Diagnostics;

namespace Zalrilia.Apis.Users
{
    /// <summary>
    /// 当前用户
    /// </summary>
    public static class UserManager
    {
        private const string PlatesFileName = "Plates.xml";

        private static ServerInfo m_passwordServer;
        /// <summary>
        /// Defaults to a User folder under the application base directory. LoadUserCustomPlate
        /// takes its own directory argument and does not read this value.
        /// </summary>
        private static string m_userConfigDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "User");
        private static List<string> m_customPlates = new List<string>();

        /// <summary>
        /// 密码修改服务器
        /// </summary>
        public static ServerInfo PasswordServer
        {
            get { return m_passwordServer; }
            set { m_passwordServer = value; }
        }

        /// <summary>
        /// 用户配置目录
        /// </summary>
        public static string UserConfigDirectory
        {
            get { return m_userConfigDirectory; }
            set { m_userConfigDirectory = value; }
        }

        /// <summary>
        /// 用户自定义板块名称
        /// </summary>
        public static IList<string> CustomPlates
        {
            get
            {
                lock (m_customPlates)
                {
                    // Returns an array copy, so later loads do not change a list a caller already
                    // holds; the returned IList is fixed-size.
                    return m_customPlates.ToArray();
                }
            }
        }

        /// <summary>
        /// 读入目录下 Plates.xml 的 &lt;Plate Name=".." /&gt;，文件不存在时不做任何事
        /// </summary>
        public static void LoadUserCustomPlate(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }
            string file = Path.Combine(directory, PlatesFileName);
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(file);
                // Names are collected into a local list first, so a parse error thrown part-way
                // leaves the previous plates untouched.
                List<string> plates = new List<string>();
                foreach (XmlNode node in doc.GetElementsByTagName("Plate"))
                {
                    string name = ((XmlElement)node).GetAttribute("Name");
                    if (!string.IsNullOrEmpty(name))
                    {
                        plates.Add(name);
                    }
                }
                lock (m_customPlates)
                {
                    m_customPlates.Clear();
                    m_customPlates.AddRange(plates);
                }
            }
            catch (Exception ex)
            {
                AddinConsole.FileLog.Write("读取自定义板块出错:" + file + " " + ex.Message);
            }
        }
    }
}
