/*
 * Provides process-wide logging and crash reporting. FileLog appends timestamped lines to a daily
 * file. EnableExceptionCaught hooks the AppDomain's unhandled-exception event, so each crash is
 * written to that log first and then, when a report address is set, posted as UTF-8 text with the
 * stored credentials. The address and credentials are shared state guarded by one lock.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Zalrilia.Diagnostics
{
    /// <summary>
    /// 程序日志与异常上报
    /// </summary>
    public static class AddinConsole
    {
        private static readonly object m_syncRoot = new object();
        /// <summary>
        /// Ensures the handler is attached only once; later calls to EnableExceptionCaught only
        /// replace the address and credentials.
        /// </summary>
        private static bool m_exceptionCaught;
        private static Uri m_reportUri;
        private static NetworkCredential m_credential;

        /// <summary>
        /// 从此把进程未处理的异常以文本提交到指定地址
        /// </summary>
        /// <param name="uri">Bug报告服务地址</param>
        /// <param name="credential">提交时使用的凭据</param>
        public static void EnableExceptionCaught(Uri uri, NetworkCredential credential)
        {
            lock (m_syncRoot)
            {
                m_reportUri = uri;
                m_credential = credential;
                if (!m_exceptionCaught)
                {
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    m_exceptionCaught = true;
                }
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging comes before the network post, so the text stays on disk even when the
            // upload fails.
            string text = e.ExceptionObject == null ? string.Empty : e.ExceptionObject.ToString();
            FileLog.Write(text);
            Uri uri;
            NetworkCredential credential;
            // The address and credentials are copied under the lock, so the upload uses a matching
            // pair even if EnableExceptionCaught runs at the same time. A null address means the
            // crash is logged only.
            lock (m_syncRoot)
            {
                uri = m_reportUri;
                credential = m_credential;
            }
            if (uri == null)
            {
                return;
            }
            // Any upload error is ignored, so the handler itself does not throw.
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = credential;
                    client.Headers[HttpRequestHeader.ContentType] = "text/plain; charset=utf-8";
                    client.UploadData(uri, "POST", Encoding.UTF8.GetBytes(text));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 文件日志：程序目录下 Log/yyyyMMdd.log
        /// </summary>
        public static class FileLog
        {
            private static readonly object m_fileLock = new object();

            /// <summary>
            /// 写入一行带时间的日志，不抛出异常
            /// </summary>
            public static void Write(object message)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    string text = message == null ? string.Empty : message.ToString();
                    string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    // The file name uses the local date at the moment of writing, which splits
                    // lines into one file per day. The lock serializes appends from threads of
                    // this process.
                    string file = Path.Combine(folder, now.ToString("yyyyMMdd") + ".log");
                    string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine;
                    lock (m_fileLock)
                    {
                        Directory.CreateDirectory(folder);
                        File.AppendAllText(file, line, Encoding.UTF8);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
