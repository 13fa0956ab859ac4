/*
 * Drives the application and quote links through LinkerManager against the server that StandInEnv
 * runs. The tests cover log-on results, the static state a log-on fills, password changes on the
 * main and temporary links, speed tests, and reconnection. Several tests read LinkerManager's
 * private statics (m_HQCheckCode, netlinkerList, IsReSendedLogin) by reflection to follow progress
 * that no event shows. Before logging on a second time in one test, the links are closed and
 * NetLinker.ApplicotionLogOn is reset by hand. Waits go through env.WaitFor, env.WaitForData and
 * StandInEnv.WaitUntil. Where a count is given, it picks a later matching event over ones already
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Xunit;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.CommBiz.DataModel;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Apis.Users;
using CommBizResponse = Zalrilia.Apis.CommBiz.ResponseEventArgs;

namespace Zalrilia.Apis.Tests
{
    /// <summary>
    /// Log-on, password, temporary link, speed tests, connection upkeep.
    /// </summary>
    public class AppLinkTests
    {
        [Fact]
        public void LogOnKeepsRightsServersAndStatus()
        {
            using (StandInEnv env = new StandInEnv())
            {
                // Deleting ServerList.xml first lets the later WaitUntil show that this log-on
                // writes the file again.
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerList.xml"));
                LogOnResponseData data = env.LogOn();

                Assert.Equal(LogOnState.Success, data.State);
                // The response is matched by reference to the returned data, which gives the
                // server type and function code it arrived with.
                CommBizResponse response = env.WaitFor<CommBizResponse>(e => e.Data == data);
                Assert.Equal(ServerType.Application, response.ServerType);
                Assert.Equal((int)AppFunction.LogOn, response.FunCode);
                Assert.StartsWith("81_0_1_", PremissionHelper.QuotePremission);
                Assert.NotEmpty(ApplicationParamater.ServerList);
                // Every listed server is expected to be of the Application type. The password
                // server is kept apart in UserManager.PasswordServer.
                Assert.All(ApplicationParamater.ServerList, s => Assert.Equal(ServerType.Application, s.ServerType));
                // The file appears some time after the reply, so the test polls instead of
                // checking once.
                StandInEnv.WaitUntil(() => File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerList.xml")));
                Assert.Equal(ServerType.ChangePassword, UserManager.PasswordServer.ServerType);
                // Server time is taken over from the log-on. Up to one minute of drift from the
                // local clock is allowed.
                Assert.True(Math.Abs((ApplicationParamater.ServerTimeNow - DateTime.Now).TotalMinutes) < 1);
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.Application && e.ClientNetState == ClientNetState.Enabled);
                // Entry 0 of linkerStatus is the application link's entry.
                Assert.Equal("应用服务", LinkerManager.linkerStatus[0].Name);
                Assert.True(LinkerManager.linkerStatus[0].IsEnabled);
            }
        }

        [Fact]
        public void LogOnFailsForWrongPasswordAndOldVersion()
        {
            using (StandInEnv env = new StandInEnv())
            {
                // A wrong password must give any state other than Success.
                Assert.NotEqual(LogOnState.Success, env.LogOn(StandInEnv.User, "wrong").State);
                // the link is closed right after the answer is raised
                StandInEnv.WaitUntil(() => LinkerManager.AppLink == null);

                // An old version string passed as the third argument is expected to get
                // VersionNotAllowed and to leave ApplicotionLogOn false.
                Assert.Equal(LogOnState.VersionNotAllowed, env.LogOn(StandInEnv.User, StandInEnv.Password, "1.0.0").State);
                Assert.False(NetLinker.ApplicotionLogOn);
            }
        }

        [Fact]
        public void ModifyPasswordThenLogOnWithTheNewOne()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOn();
                LinkerManager.ModifyPassword(StandInEnv.User, StandInEnv.Password, "fresh456");
                // The reply data is a ModifyPasswordState boxed as object, so WaitForData<object>
                // is used and Equal compares the boxed values.
                Assert.Equal(ModifyPasswordState.Success, env.WaitForData<object>(AppFunction.ModifyPassword));
                // IsPassWord is expected to match the new password as soon as the change succeeds.
                Assert.True(LinkerManager.IsPassWord("fresh456"));

                // Closing all links and clearing ApplicotionLogOn comes before the fresh log-on
                // with the new password.
                LinkerManager.CloseAllLinker();
                NetLinker.ApplicotionLogOn = false;
                Assert.Equal(LogOnState.Success, env.LogOn(StandInEnv.User, "fresh456").State);
            }
        }

        [Fact]
        public void ModifyPasswordRefusesWrongOldPasswordAndForbiddenUser()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOn();
                LinkerManager.ModifyPassword(StandInEnv.User, "not-it", "fresh456");
                Assert.Equal(ModifyPasswordState.Failure, env.WaitForData<object>(AppFunction.ModifyPassword));
                // After a refused change, the kept password is still the old one.
                Assert.True(LinkerManager.IsPassWord(StandInEnv.Password));

                LinkerManager.CloseAllLinker();
                NetLinker.ApplicotionLogOn = false;
                env.LogOn("guest", "guest123");
                LinkerManager.ModifyPassword("guest", "guest123", "fresh456");
                // The count 2 skips the earlier Failure reply, which is still recorded.
                Assert.Equal(ModifyPasswordState.NotAllowed, env.WaitForData<object>(AppFunction.ModifyPassword, 2));
            }
        }

        [Fact]
        public void TempLinkAnnouncesOnlyASuccessfulLogOn()
        {
            using (StandInEnv env = new StandInEnv())
            {
                // The temporary link is typed ChangePassword but is pointed at the application
                // port.
                LinkerManager.CreateTempAppLink(new ServerInfo(ServerType.ChangePassword, "127.0.0.1", (short)env.Server.AppPort, ServerLevel.MasterServer));
                // The wrong-password log-on goes first. The test later expects only one bare
                // EventArgs, so the failed attempt must raise none.
                LinkerManager.LoginTempApplink(StandInEnv.User, "wrong", StandInEnv.Version);
                LinkerManager.LoginTempApplink(StandInEnv.User, StandInEnv.Password, StandInEnv.Version);
                // Matching the exact type EventArgs leaves out every derived args type, so only
                // the plain success signal counts.
                env.WaitFor<EventArgs>(e => e.GetType() == typeof(EventArgs));

                LinkerManager.ModifyTempServerPassWord(StandInEnv.User, StandInEnv.Password, "temp789");
                CommBizResponse response = env.WaitFor<CommBizResponse>(e => e.FunCode == (int)AppFunction.ModifyPassword);
                LinkerManager.CloseTempLinke();

                Assert.Single(env.All<EventArgs>(e => e.GetType() == typeof(EventArgs)));
                // The reply to a change made on the temporary link carries the ChangePassword
                // server type.
                Assert.Equal(ServerType.ChangePassword, response.ServerType);
                Assert.Equal(ModifyPasswordState.Success, response.Data);
            }
        }

        [Fact]
        public void SpeedTestsMeasureOpenAndClosedPorts()
        {
            using (StandInEnv env = new StandInEnv())
            {
                int speed;
                // While the port answers, TestServerSpeed is expected to return a plain number as
                // text. Once the server is stopped it returns "> 6000", as checked at the end.
                Assert.True(int.TryParse(LinkerManager.TestServerSpeed("127.0.0.1", (short)env.Server.AppPort, null), out speed));

                env.LogOn();
                // After log-on, TestProxySpeed is expected to include the application link's delay
                // label.
                Assert.Contains("应用服务延时:", LinkerManager.TestProxySpeed(null));

                AppTestLinker tester = new AppTestLinker(env.AppServer);
                string address = null;
                LinkerUseStatus status = LinkerUseStatus.Bad;
                System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
                // The callback receives the address, the status and the elapsed time. It sets
                // done, which releases the wait below, and that wait gives up after ten seconds.
                tester.ResponseTest = (a, s, ms) => { address = a; status = s; done.Set(); };
                tester.TestSpeed();
                Assert.True(done.WaitOne(10000));
                tester.Dispose();
                // The address comes back as host and port joined by a colon.
                Assert.Equal("127.0.0.1:" + env.Server.AppPort, address);
                Assert.Equal(LinkerUseStatus.Smooth, status);

                // disposed while its thread starts: no exception escapes the thread (it would end the client)
                Exception escaped = null;
                UnhandledExceptionEventHandler watch = (o, x) => escaped = (Exception)x.ExceptionObject;
                AppDomain.CurrentDomain.UnhandledException += watch;
                // Calling Dispose right after TestSpeed races the tester's thread. The half-second
                // sleep gives that thread time to throw before the handler is removed.
                AppTestLinker dropped = new AppTestLinker(env.AppServer);
                dropped.ResponseTest = (a, s, ms) => { };
                dropped.TestSpeed();
                dropped.Dispose();
                System.Threading.Thread.Sleep(500);
                AppDomain.CurrentDomain.UnhandledException -= watch;
                Assert.Null(escaped);

                // With the server stopped, the timeout text is returned instead of a number.
                env.Server.Stop();
                Assert.Equal("> 6000", LinkerManager.TestServerSpeed("127.0.0.1", (short)env.Server.AppPort, null));
            }
        }

        [Fact]
        public void LostServerIsReconnectedAndLoggedOnAgain()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOnWithQuotes(1);
                // The private static check code is read by reflection, so the test can see when a
                // repeated log-on replaces it.
                FieldInfo checkCode = typeof(LinkerManager).GetField("m_HQCheckCode", BindingFlags.NonPublic | BindingFlags.Static);
                string firstCode = (string)checkCode.GetValue(null);

                env.Server.Stop();
                // Stopping the server drops the application link, and the quote link is expected
                // to report Attempt while it retries.
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.Application && e.ClientNetState == ClientNetState.Disabled);
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Attempt);
                Assert.False(LinkerManager.linkerStatus[0].IsEnabled);
                env.Server.Start();

                // The count 2 waits for each link's second Enabled, because the first came from
                // the initial log-on.
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.Application && e.ClientNetState == ClientNetState.Enabled, 2);
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Enabled, 2);
                // the log-on sent again goes to ResponseRepeat: a new check code, and no second log-on answer
                StandInEnv.WaitUntil(() => (string)checkCode.GetValue(null) != firstCode);
                // Still one LogOnResponseData in the whole log: the reply to the resent log-on is
                // not raised again.
                Assert.Single(env.All<CommBizResponse>(e => e.Data is LogOnResponseData));

                // the quote port drops again while the reconnect is still raising Enabled: the link comes back once more
                Func<ClientNetEventArgs, bool> quoteEnabled = e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Enabled;
                Func<ClientNetEventArgs, bool> quoteDisabled = e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Disabled;
                // Counts taken before each drop let the waits target the next matching event
                // instead of ones already seen.
                int enabled = env.All(quoteEnabled).Count;
                bool dropped = false;
                // On the first quote Enabled after the restart, this handler stops the server
                // again from inside the NetEvents callback, waits for one more Disabled, and
                // restarts the server. The dropped flag keeps it to a single run.
                EventHandler<ClientNetEventArgs> dropAgain = (s, e) =>
                {
                    if (!dropped && quoteEnabled(e))
                    {
                        dropped = true;
                        int disabled = env.All(quoteDisabled).Count;
                        env.Server.Stop(true);
                        env.WaitFor(quoteDisabled, disabled + 1);
                        env.Server.Start();
                    }
                };
                int lost = env.All(quoteDisabled).Count;
                env.Server.Stop(true);
                env.WaitFor(quoteDisabled, lost + 1);
                LinkerManager.NetEvents += dropAgain;
                env.Server.Start();
                // Two more Enabled events than before are expected: one raised inside the handler,
                // and one after the second restart.
                env.WaitFor(quoteEnabled, enabled + 2);
                LinkerManager.NetEvents -= dropAgain;

                LinkerManager.CloseAllLinker();
                // After CloseAllLinker the application link reports not enabled and BreakRetry is
                // expected false.
                Assert.False(LinkerManager.AppLink.IsEnabled());
                Assert.False(LinkerManager.BreakRetry);
            }
        }

        [Fact]
        public void QuoteLinkOutOfAttemptsIsCreatedAgainAfterReLogOn()
        {
            using (StandInEnv env = new StandInEnv())
            {
                env.LogOnWithQuotes(1);
                // netlinkerList is read by reflection, and key 1 holds the QuoteLinker for quote
                // server 1.
                FieldInfo list = typeof(LinkerManager).GetField("netlinkerList", BindingFlags.NonPublic | BindingFlags.Static);
                QuoteLinker first = ((Dictionary<int, QuoteLinker>)list.GetValue(null))[1];

                // the quote server stays away past MaxLinkCount attempts while the application link is up
                env.Server.Stop(true);
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.Application && e.ClientNetState == ClientNetState.Disabled);
                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.Application && e.ClientNetState == ClientNetState.Enabled, 2);
                // Polls until key 1 holds a different QuoteLinker, meaning the link was created
                // again. The read takes the collection's SyncRoot lock because other threads may
                // be replacing entries.
                StandInEnv.WaitUntil(() =>
                {
                    Dictionary<int, QuoteLinker> linkers = (Dictionary<int, QuoteLinker>)list.GetValue(null);
                    lock (((System.Collections.ICollection)linkers).SyncRoot)
                    {
                        return linkers[1] != first;
                    }
                });
                env.Server.Start();

                env.WaitFor<ClientNetEventArgs>(e => e.ServerInfo.ServerType == ServerType.QuoteServer1 && e.ClientNetState == ClientNetState.Enabled, 2);
                // The replaced linker's NetLinker is expected to stay disabled.
                Assert.False(first.NetLinker.Enabled);
                QuoteGoods goods = new QuoteGoods("81", "00700");
                // The settle message is expected only for visible goods, so this instance is made
                // visible first.
                QuoteCategoryManager.VisibleGoods = new List<QuoteGoods> { goods };
                // once the stand-in has taken the new link's check code
                StandInEnv.WaitUntil(() => env.Server.Command("settle 81 00700 421.5").Contains("pushed to 1 "));
                env.WaitFor<QuoteControlMessageEventArgs>(e => e.Goods == goods);
                Assert.Equal(421.5m, goods.Settle);

                // every quote link comes back, and no re-logon is left pending
                FieldInfo resent = typeof(LinkerManager).GetField("IsReSendedLogin", BindingFlags.NonPublic | BindingFlags.Static);
                StandInEnv.WaitUntil(() =>
                {
                    Dictionary<int, QuoteLinker> linkers = (Dictionary<int, QuoteLinker>)list.GetValue(null);
                    lock (((System.Collections.ICollection)linkers).SyncRoot)
                    {
                        foreach (QuoteLinker linker in linkers.Values)
                        {
                            // Any link still disabled, or still marked IsNeedReCreate, keeps the
                            // wait going.
                            if (!linker.NetLinker.Enabled || linker.IsNeedReCreate)
                            {
                                return false;
                            }
                        }
                    }
                    return !(bool)resent.GetValue(null);
                });
            }
        }
    }
}
