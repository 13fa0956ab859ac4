using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.CommBiz.DataModel;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.StandIn;

// LinkerManager is static: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalrilia.Apis.Tests
{
    /// <summary>
    /// A stand-in server on free 127.0.0.1 ports and a recorder of LinkerManager's events, per test.
    /// </summary>
    public sealed class StandInEnv : IDisposable
    {
        public const string User = "demo";
        public const string Password = "demo123";
        public const string Version = "2.1.0";

        public readonly StandInServer Server;
        public readonly string DataFolder;
        private readonly List<KeyValuePair<string, EventArgs>> m_events = new List<KeyValuePair<string, EventArgs>>();

        public StandInEnv()
        {
            // The "N" format gives 32 hex digits without hyphens, so every test gets a new folder
            // that no earlier run can collide with.
            DataFolder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            // Only top-level files from the data folder beside the test assembly are copied, not
            // subfolders; GetFiles throws if that folder is absent.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
            {
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            }
            // Zero ports let the server take free ones; AppServer reads the chosen application
            // port back.
            Server = new StandInServer(DataFolder, 0, 0);
            Server.Start();

            // what a fresh client process starts with
            NetLinker.ApplicotionLogOn = false;
            QuoteCategoryManager.HasNominal = false;
            QuoteCategoryManager.HasNominalQuote = false;
            QuoteCategoryManager.NominalExchangeCode = string.Empty;
            QuoteCategoryManager.VisibleGoods = null;
            GroupConfigManager.Configs.Clear();
            ExchangeManager.ChangeList.Clear();
            // Only the rows are cleared; the cached tables themselves stay registered.
            foreach (DataTable table in Caches.MemoryData.Values)
            {
                table.Clear();
            }

            // Every handler goes to Record, and Dispose removes exactly this list, so an event
            // added here must be removed there too.
            LinkerManager.Response += Record;
            LinkerManager.NetEvents += Record;
            LinkerManager.TikQuote += Record;
            LinkerManager.HisResponse += Record;
            LinkerManager.GoodsGroupConfigUp += Record;
            LinkerManager.GoodsGroupHistoryConfigAccept += Record;
            LinkerManager.QuoteControl += Record;
            LinkerManager.QuoteControl2 += Record;
            LinkerManager.DelCacheGoodsByExchange += Record;
            LinkerManager.TempResponse += Record;
        }

        public ServerInfo AppServer
        {
            get
            {
                return new ServerInfo(ServerType.Application, "127.0.0.1", (short)Server.AppPort, ServerLevel.MasterServer);
            }
        }

        private void Record(object sender, EventArgs e)
        {
            lock (m_events)
            {
                // With null arguments the sender, which must then be a string, becomes the key;
                // otherwise the key is the argument type name, which is what Seen matches.
                m_events.Add(new KeyValuePair<string, EventArgs>(e == null ? (string)sender : e.GetType().Name, e));
                // Wakes every WaitFor parked in Monitor.Wait so it rescans the record.
                Monitor.PulseAll(m_events);
            }
        }

        /// <summary>
        /// Every event recorded so far whose arguments are a T matching the test.
        /// </summary>
        public List<T> All<T>(Func<T, bool> match = null) where T : EventArgs
        {
            List<T> found = new List<T>();
            lock (m_events)
            {
                foreach (KeyValuePair<string, EventArgs> item in m_events)
                {
                    // Entries recorded with null arguments never match here, and subclasses of T
                    // do match.
                    T args = item.Value as T;
                    if (args != null && (match == null || match(args)))
                    {
                        found.Add(args);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Waits for the count-th event whose arguments are a T matching the test.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> match, int count = 1, int timeout = 20000) where T : EventArgs
        {
            // The stopwatch measures the whole wait: after 15000 ms of a 20000 ms timeout, the
            // next Wait gets only 5000 ms.
            Stopwatch watch = Stopwatch.StartNew();
            lock (m_events)
            {
                while (true)
                {
                    // All takes the same lock again, which Monitor allows, and rescans the whole
                    // record, so events from before this call count as well.
                    List<T> found = All(match);
                    if (found.Count >= count)
                    {
                        return found[count - 1];
                    }
                    int left = timeout - (int)watch.ElapsedMilliseconds;
                    Assert.True(left > 0, "no " + typeof(T).Name + " came");
                    // Waiting releases the lock so Record can add an event, then takes it back
                    // before the next scan.
                    Monitor.Wait(m_events, left);
                }
            }
        }

        public T WaitForData<T>(AppFunction code, int count = 1) where T : class
        {
            // The match already checked that Data is a T, so the cast cannot fail.
            return (T)WaitFor<CommBiz.ResponseEventArgs>(e => e.FunCode == (int)code && e.Data is T, count).Data;
        }

        /// <summary>
        /// Waits for what a handler does after raising its event.
        /// </summary>
        public static void WaitUntil(Func<bool> done)
        {
            // Polls at most 300 times, 100 ms apart, about 30 seconds, then asserts one final
            // check.
            for (int wait = 0; wait < 300 && !done(); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        public bool Seen(string sender)
        {
            lock (m_events)
            {
                return m_events.Exists(item => item.Key == sender);
            }
        }

        /// <summary>
        /// InitAppLinker and Login, as the client's log-on window does.
        /// </summary>
        public LogOnResponseData LogOn(string user = User, string password = Password, string version = Version)
        {
            // Counting earlier log-on responses makes the wait pick the new one: with one already
            // recorded, it waits for the second.
            int before = All<CommBiz.ResponseEventArgs>(e => e.Data is LogOnResponseData).Count;
            LinkerManager.InitAppLinker(new Collection<ServerInfo> { AppServer });
            LinkerManager.Login(user, password, version);
            return WaitForData<LogOnResponseData>(AppFunction.LogOn, before + 1);
        }

        /// <summary>
        /// Log-on, then the quote links, waiting until the given server types are connected.
        /// </summary>
        public void LogOnWithQuotes(params int[] serverTypes)
        {
            // Quote links are only created after a successful log-on.
            Assert.Equal(LogOnState.Success, LogOn().State);
            LinkerManager.CreateQuoteLinker();
            foreach (int type in serverTypes)
            {
                // Server types are awaited in turn, but each wait rescans the record, so
                // connections may arrive in any order.
                WaitFor<ClientNetEventArgs>(e => (int)e.ServerInfo.ServerType == type && e.ClientNetState == ClientNetState.Enabled);
            }
        }

        public void Dispose()
        {
            LinkerManager.Response -= Record;
            LinkerManager.NetEvents -= Record;
            LinkerManager.TikQuote -= Record;
            LinkerManager.HisResponse -= Record;
            LinkerManager.GoodsGroupConfigUp -= Record;
            LinkerManager.GoodsGroupHistoryConfigAccept -= Record;
            LinkerManager.QuoteControl -= Record;
            LinkerManager.QuoteControl2 -= Record;
            LinkerManager.DelCacheGoodsByExchange -= Record;
            LinkerManager.TempResponse -= Record;
            // Links are closed only when an application link was made.
            if (LinkerManager.AppLink != null)
            {
                LinkerManager.CloseAllLinker();
            }
            Server.Stop();
            // The delete is recursive, so whatever the test left in the folder goes with it.
            Directory.Delete(DataFolder, true);
        }
    }
}
