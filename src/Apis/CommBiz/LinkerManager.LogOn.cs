/*
 * Handles the application server's log-on reply and the password and connection messages that
 * follow it. The reply datagram becomes a parameter dictionary, which sets the log-on flag, update
 * mode, license type, permissions, quote filter and a parsed server list, and points the
 * application's service roots at master servers. On success it stores the servers, expiry, server
 * time, nominal exchange and trade settings, then raises Response; on failure it raises Response
 * and closes AppLink. Password changes are forwarded to the linkers, with replies mapped to a
 * ModifyPasswordState. Connection-state messages update linker status and NetEvents, and a log-on
 * from elsewhere ends the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Users;
using Zalrilia.Messages;
using Timer = System.Timers.Timer;
using Zalrilia.Diagnostics;
using CommResponse = Zalrilia.Apis.Data.CommResponse;



namespace Zalrilia.Apis.CommBiz
{
    public static partial class LinkerManager
    {
        /// <summary>
        /// Runs once per log-on reply, and only the first reply processed while not logged on does
        /// any work. Almost every result is written into static holders (NetLinker,
        /// ApplicationParamater, PremissionHelper, UpdateManager and others) rather than returned.
        /// Subscribers learn the outcome through the Response event.
        /// </summary>
        private static void ResponseLogOn(Communication.ResponseEventArgs e)
        {
            string sContent = MessageDataResolver.FromDatagram(e.Datagram);
            ParamaterDictionary Content = MessageDataResolver.ToParamaterDictionary(sContent);
            // Both the raw text and the parsed dictionary must exist, otherwise the reply is
            // dropped without raising Response.
            if (sContent == null || Content == null)
                return ;
            
            
            CommResponse.LogOnState eState = default(CommResponse.LogOnState);
            Collection<ServerInfo> servers = new Collection<ServerInfo>();

            // Without a RetCode key, eState keeps the LogOnState zero value.
            if (Content.ContainsKey("RetCode"))
            {
                eState = (CommResponse.LogOnState)Content["RetCode"];
            }

            // Once ApplicotionLogOn is true, any further log-on reply returns here, so permissions
            // and servers are not overwritten twice.
            if (NetLinker.ApplicotionLogOn == true)
                return;
            

            if (eState == CommResponse.LogOnState.Success)
            {
                NetLinker.ApplicotionLogOn = true;
            }
            else
            {
                NetLinker.ApplicotionLogOn = false;
            }

            Version maxVersion = null;

            if (Content.ContainsKey("MaxVersion"))
            {
                // System.Version parses dotted text, e.g. "1.2.3" gives Major 1, Minor 2, Build 3;
                // maxVersion stays null when the key is absent.
                maxVersion = new Version(Content["MaxVersion"].ToString());
            }


            int iResponseUpdateMode = 0;
            if (Content.ContainsKey("Version"))
            {
                // The "Version" key carries the update mode number, not a version string; it is
                // cast to UpdateMode below, with 0 when absent.
                iResponseUpdateMode = int.Parse(Content["Version"].ToString());
            }


            CommResponse.LogOnResponseData ResponseData = null;

            UpdateMode eResponseUpdateMode = (UpdateMode)iResponseUpdateMode;
            // A forced update overrides RetCode: the state becomes VersionNotAllowed, the log-on
            // flag is cleared, and the method returns before permissions or servers are read.
            if (eResponseUpdateMode == UpdateMode.Force)
            {
                eState = CommResponse.LogOnState.VersionNotAllowed;
                NetLinker.ApplicotionLogOn = false;

                ResponseData = new CommResponse.LogOnResponseData(eState, maxVersion, eResponseUpdateMode);

                ResponseEventArgs ev = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ResponseData);
                Response(null, ev);
                return;
            }
            string sUserType = "";
            if (Content.ContainsKey("UserType"))
            {
                sUserType = Content["UserType"].ToString();
                // "Group" selects a multi-license; "Person" and any other value select a single
                // one. Without a UserType key the previous setting is kept.
                switch (sUserType)
                {
                    case "Person":
                        ApplicationParamater.IsMultiLisence = false;
                        break;

                    case "Group":
                        ApplicationParamater.IsMultiLisence = true;
                        break;

                    default:
                        ApplicationParamater.IsMultiLisence = false;
                        break;
                }
            }

            if (Content.ContainsKey("UserGroupCode"))
            {
                PremissionHelper.UserGroupCode = Content["UserGroupCode"].ToString();
            }

            // Hq is a comma list of five-part, underscore-separated entries. Each entry whose
            // fourth part is "1" adds a filter on its first two parts, e.g. "A_B_x_1_y,C_D_x_0_y"
            // builds "(Exchange='A' And Sort='B') Or ", and the second entry is skipped.
            if (Content.ContainsKey("Hq"))
            {
                PremissionHelper.QuotePremission = Content["Hq"].ToString();

                string Hq = Content["Hq"].ToString();
                string[] hqs = Hq.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); //截取分档

                string ExpStr = string.Empty;

                foreach (string hq in hqs)
                {
                    string[] parts = hq.Split('_'); //截取分项
                    if (parts.Length == 5)
                    {
                        if (parts[3] == "1")
                        {
                            ExpStr += "(Exchange='" + parts[0] + "' And Sort='" + parts[1] + "') Or ";
                        }
                    }
                }

                // The trailing "Or " is cut, leaving "(Exchange='A' And Sort='B') " for the
                // example. When no entry qualified, FirstOpenExpression keeps its earlier value.
                if (ExpStr.Length > 5 && ExpStr.EndsWith("Or "))
                {
                    ExpStr = ExpStr.Remove(ExpStr.Length - 3);

                    CommonControl.PremissionHelper.FirstOpenExpression = ExpStr;
                }
            }

            if (Content.ContainsKey("HqCheck"))
            {
                // The check code is kept in the class field m_HQCheckCode.
                m_HQCheckCode = Content["HqCheck"].ToString();
            }

            #region (获取Server列表)


            if (Content.ContainsKey("Server"))
            {
                // In debug mode with both debug trade servers set, the server field is replaced by
                // a fixed list, and the two debug addresses are formatted into its last two
                // entries.
                if (ApplicationParamater.Debug && ApplicationParamater.DebugTradeServer1 != "" && ApplicationParamater.DebugTradeServer2 != "")
                {
                    string sServer = string.Format("0_203.0.113.1:1689_1_电信4,0_203.0.113.1:1688_1_电信1,0_203.0.113.2:80_1_电信3,0_203.0.113.3:1688_1_网通1,"
                    + "2_203.0.113.4:2688_1_国内股票黄金外汇等,2_203.0.113.5:2688_1_国内股票黄金外汇等,2_203.0.113.6:2688_1_国内股票黄金外汇等,2_203.0.113.7:2688_1_国内股票黄金外汇等,"
                    + "9_dx.news.example:81_1_资讯服务器,9_dx.news.example:81_1_资讯服务器,9_wt.news.example:81_1_资讯服务器,9_wt.news.example:81_1_资讯服务器,"
                    + "10_203.0.113.8:1688/Apis/2.0.29:_1_升级地址,10_203.0.113.8:1688/Apis/2.0.29:_1_升级地址,10_203.0.113.8:1688/Apis/2.0.29:_1_升级地址,10_203.0.113.9:1688/Apis:_1_升级地址,"
                    + "11_203.0.113.10:8282_1_三方新闻,11_203.0.113.10:8282_1_三方新闻,11_203.0.113.10:8282_1_三方新闻,11_203.0.113.10:8282_1_三方新闻,"
                    + "12_203.0.113.2:80_1_密码修改主服务,12_203.0.113.2:80_1_密码修改主服务,12_203.0.113.2:80_1_密码修改主服务,12_203.0.113.2:80_1_密码修改主服务,"
                    + "14_BugReport:PASSWORD_PLACEHOLDER@203.0.113.11:8080/BugReport/default.aspx:_1_Bug报告服务,14_BugReport:PASSWORD_PLACEHOLDER@203.0.113.11:8080/BugReport/default.aspx:_1_Bug报告服务,14_BugReport:PASSWORD_PLACEHOLDER@203.0.113.11:8080/BugReport/default.aspx:_1_Bug报告服务,14_BugReport:PASSWORD_PLACEHOLDER@203.0.113.11:8080/BugReport/default.aspx:_1_Bug报告服务,"
					+ "19_dx.news.example:81_1_我的资讯服务,"
					+ "999_{0}_1_,999_{1}_1_,",
                       ApplicationParamater.DebugTradeServer1, ApplicationParamater.DebugTradeServer2
                       );
                    Content["Server"] = sServer;
                }
               
                // Each entry is type_address:port_level_name. Parts past the fourth are ignored;
                // missing ones keep the defaults (type 0, port 80, level 1, empty name).
                string sValue = Content["Server"].ToString();
                string[] ServerInfoArray = sValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string strserver in ServerInfoArray)
                {
                    AddinConsole.FileLog.Write("address:" + strserver);
                    string[] server = strserver.Split('_');
                    if (server.Length <= 0)
                    {
                        continue;
                    }
                    int iServerType = 0;
                    string sServerAddress = string.Empty;
                    Int16 iServerPort = 80;
                    int serverlevel = 1;
                    string name = string.Empty;
                    for (int i = 0; i < server.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                // A failed TryParse sets the type to 0.
                                int.TryParse(server[i], out iServerType);
                                break;

                            case 1:
                                // The split is on the last colon, so colons inside the address
                                // survive. For "h:8080/p:" the address is "h:8080/p" and the empty
                                // port text parses to 0. The same happens for ports above
                                // Int16.MaxValue.
                                int p = server[i].LastIndexOf(':');
                                sServerAddress = server[i].Substring(0, p);
                                string serverport = server[i].Substring(p + 1);
                                Int16.TryParse(serverport, out iServerPort);
                                break;

                            case 2:
                                int.TryParse(server[i], out serverlevel);
                                break;
                            case 3:
                                name = server[i];
                                break;
                            default:
                                continue;
                        }

                    }

                    ServerInfo info = new ServerInfo((ServerType)iServerType,
                        sServerAddress,
                        iServerPort,
                        (ServerLevel)serverlevel);
                    // Servers are only added after the permission filters below. Skipped entries
                    // still get logged above but are neither listed nor used to configure any
                    // service.
                    info.Name = name;
                    #region(筛选少数未启用功能)

                    // News-manage servers are dropped unless the quote permission string contains
                    // that code.
                    if (info.ServerType == ServerType.NewsManage && !CommonControl.PremissionHelper.QuotePremission.Contains("81081"))
                    {
                        continue;
                    }
                    // Only types strictly between Application and LEVEL2Quote in enum order go
                    // through ValidateServerType; types outside that range are always kept.
                    if (info.ServerType < ServerType.LEVEL2Quote && info.ServerType > ServerType.Application)
                    {
                        if (!CommonControl.PremissionHelper.ValidateServerType(info))
                        {
                            continue;
                        }
                    }
                    //必须放在代码后面有Premission验证
                    #endregion

                    servers.Add(info);
                    // Only master-level servers configure service roots. Later master entries of
                    // the same type overwrite earlier ones, so the last one in the list wins.
                    if (info.ServerType == ServerType.UpdateLoader && info.Level == ServerLevel.MasterServer)
                    {
                        Uri url = null;
                        if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + "/" + maxVersion, UriKind.RelativeOrAbsolute, out url))
                        {
                            url = null;
                        }
                        UpdateManager.UpdateInfo.Url = url;
                        SetLinkerStatus((int)info.ServerType, "升级服务", info.Address, info.Port.ToString(), true);
                    }

                    if (info.ServerType == ServerType.BriefData && info.Level == ServerLevel.MasterServer)
                    {
                        Uri url = null;
                        // The information root is host plus port with a trailing slash; an invalid
                        // address leaves InformationRoot null rather than keeping an older value.
                        if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + ":" + info.Port.ToString() + "/", UriKind.Absolute, out url))
                        {
                            url = null;
                        }
                        ApplicationParamater.InformationRoot = url;
                        SetLinkerStatus((int)info.ServerType, "资讯服务", info.Address, info.Port.ToString(), true);

                    }

                    // Change-password masters set PassWordService only when the URI is valid; on
                    // failure the previous value stays. The same server is also handed to
                    // UserManager further down.
                    if (info.ServerType == ServerType.ChangePassword && info.Level == ServerLevel.MasterServer)
                    {
                        Uri url = null;
                        if (url == null)
                        {
                            if (Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + ":" + info.Port.ToString() + "/", UriKind.Absolute, out url))
                            {
                                ApplicationParamater.PassWordService = url;
                                SetLinkerStatus((int)info.ServerType, "密码修改服务", info.Address, info.Port.ToString(), true);
                            }
                            else
                            {
                                url = null;
                            }
                        }

                    }

                    if (info.ServerType == ServerType.ZiXuanLoader && info.Level == ServerLevel.MasterServer)
                    {

                        Uri url = null;
                        // Port 0 (unparsable or absent after the last colon) builds the URL
                        // without a port.
                        if (info.Port.Equals(0))
                        {
                            if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + "/", UriKind.Absolute, out url))
                            {
                                url = null;
                            }
                        }
                        else
                        {
                            if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + ":" + info.Port.ToString() + "/", UriKind.Absolute, out url))
                            {
                                url = null;
                            }
                        }

                        ApplicationParamater.MyInfromationRoot = url;

                        SetLinkerStatus((int)info.ServerType, "我的资讯服务", info.Address, info.Port.ToString(), true);
                    }

                    if (info.ServerType == ServerType.NewsAddress && info.Level == ServerLevel.MasterServer)
                    {

                        Uri url = null;

                        // As with the information root, an invalid address stores null in
                        // NewsAddressRoot.
                        if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + info.Address + ":" + info.Port.ToString() + "/", UriKind.Absolute, out url))
                        {
                            url = null;
                        }

                        ApplicationParamater.NewsAddressRoot = url;

                        SetLinkerStatus((int)info.ServerType, "综合新闻服务", info.Address, info.Port.ToString(), true);
                    }

                    // The bug-report address may carry "user:pass@host". The authority before the
                    // first '@' is split at its first ':' into user name and password, e.g.
                    // "u:p@h/x" gives user "u", password "p", host "h/x". Otherwise the credential
                    // stays empty.
                    if (info.ServerType == ServerType.BugReport && info.Level == ServerLevel.MasterServer)
                    {
                        string sHost = info.Address;
                        NetworkCredential credential = new NetworkCredential();
                        if (sHost.Contains(":") && sHost.Contains("@"))
                        {
                            //中间做了分割
                            int pos = sHost.IndexOf("@");
                            string authority = sHost.Substring(0, pos);
                            sHost = sHost.Substring(pos + 1);
                            //填充Credential
                            if (!string.IsNullOrEmpty(authority))
                            {
                                pos = authority.IndexOf(":");
                                string user = authority.Substring(0, pos);
                                if (!string.IsNullOrEmpty(user))
                                {
                                    string pass = authority.Substring(pos + 1);

                                    credential.UserName = user;
                                    credential.Password = pass;
                                }
                            }

                        }
                        // Any exception from building the URI or enabling exception reporting is
                        // swallowed, so one bad entry does not stop the server loop.
                        try
                        {
                            Uri uri = new Uri(Uri.UriSchemeHttp + Uri.SchemeDelimiter + sHost);

                            AddinConsole.EnableExceptionCaught(uri, credential);
                        }
                        catch
                        {
                        }
                    }

                    if (info.ServerType == ServerType.ChangePassword && info.Level == ServerLevel.MasterServer)
                    {
                        UserManager.PasswordServer = info;
                    }
                }
                // Update settings are saved after the whole list, even when log-on failed, because
                // server parsing does not depend on eState.
                CommonControl.UpdateManager.Save();
            }

            #endregion



            if (eState == CommResponse.LogOnState.Success)
            {

                #region(组装返回值)

                // This first result carries the server's update mode so a Suggest prompt can be
                // shown before the final reply.
                ResponseData = new CommResponse.LogOnResponseData(eState, maxVersion, eResponseUpdateMode);
                
                bool ForceUpdate = (eResponseUpdateMode == UpdateMode.Force);

                // With a suggested update, Response is raised first so a handler can set
                // ResponseData.Update; if it did, UpdateManager.Update runs.
                if (eResponseUpdateMode == UpdateMode.Suggest)
                {
                    Response(null, new ResponseEventArgs(ServerType.Application, e.FunctionCode, ResponseData));
                    if (ResponseData.Update)
                    {
                        ForceUpdate = true;
                    }
                }

                if (ForceUpdate)
                {
                    UpdateManager.Update(eResponseUpdateMode);
                }

                // Only Application-type servers go into ServerList; the full filtered list is then
                // kept by CreateQuoteLinker.
                WriteApplicationServerList(servers);

                //前面刚保存服务器地址，现在创建连接
                CreateQuoteLinker(servers);

                if (Content.ContainsKey("IMenu"))
                {
                    // IMenu is cast directly to ModuleState; Mod and NewsMod are stored as
                    // strings.
                    CommonControl.PremissionHelper.ModuleState = (CommonControl.ModuleState)Content["IMenu"];
                }

                if (Content.ContainsKey("Mod"))
                {
                    CommonControl.PremissionHelper.ModulePremission = Content["Mod"].ToString();
                }

                if (Content.ContainsKey("NewsMod"))
                {
                    CommonControl.PremissionHelper.NewsPremission = Content["NewsMod"].ToString();
                }

                // Without ExpireDate, the maturity defaults to one year from the current local
                // time.
                DateTime dtMaturity = DateTime.Now.AddYears(1);

                if (Content.ContainsKey("ExpireDate"))
                {
                    DateTimeHelper.TryParse(Content["ExpireDate"], out dtMaturity);
                }

                DateTime ServerTime = DateTime.Now;
                if (Content.ContainsKey("ServerTime"))
                {
                    // The server clock is pushed to ApplicationParamater only when the reply
                    // includes it.
                    DateTimeHelper.TryParse(Content["ServerTime"], out ServerTime);
                    ApplicationParamater.SetServerTime(ServerTime);
                }

                // Nominal quotes are enabled when TradeExchangeCode is non-empty and not "N/A";
                // the display abbreviation is taken from TradeHqName under the same rule.
                if (Content["TradeExchangeCode"] != null && !string.IsNullOrEmpty(Content["TradeExchangeCode"].ToString())
                    && Content["TradeExchangeCode"].ToString() != "N/A")
                {
                    QuoteCategoryManager.HasNominalQuote = true;
                    string strCode = Content["TradeExchangeCode"].ToString();
                    QuoteCategoryManager.NominalExchangeCode = strCode;
                    if (Content["TradeHqName"] != null && !string.IsNullOrEmpty(Content["TradeHqName"].ToString())
                        && Content["TradeHqName"].ToString() != "N/A")
                    {
                        QuoteCategoryManager.NominalExchangeAbbr = Content["TradeHqName"].ToString();
                    }

                    // An unknown exchange code is registered with the abbreviation as both name
                    // and abbreviation. Its group configuration is loaded only if the nominal
                    // group file exists.
                    if (!ExchangeManager.Exchanges.Contains(strCode))
                    {
                        //创建交易所
                        Exchange exchange = new Exchange(strCode);

                        exchange.Abbreviation = QuoteCategoryManager.NominalExchangeAbbr;
                        exchange.Name = QuoteCategoryManager.NominalExchangeAbbr;

                        ExchangeManager.Exchanges.Add(exchange);

                        if (!string.IsNullOrEmpty(GroupConfigManager.NominalGroupFileName)
                            && System.IO.File.Exists(GroupConfigManager.NominalGroupFileName))
                        {
                            GroupConfigManager.InitNominalGroupConfig(GroupConfigManager.NominalGroupFileName);
                        }
                    }

                    // For code "X" the filter becomes "Exchange='X'".
                    QuoteCategoryManager.NominalQuoteFilterExpression = "Exchange='" + strCode + "'";
                }

                // Cleared on every successful log-on, so a reply without TradeGoods, or with
                // "N/A", leaves it empty.
                ApplicationParamater.TradeGoodsString = string.Empty;
                if (Content.ContainsKey("TradeGoods") && Content["TradeGoods"].ToString() != "N/A")
                {
                    ApplicationParamater.TradeGoodsString = Content["TradeGoods"].ToString();
                }
                
                #region startWith it
                //预埋价路径
                if (Content["Position"] != null
                    && Content["Position"].ToString() != ""
                     && Content["Position"].ToString() != "N/A")
                {
                    string strpath = Content["Position"].ToString();
                    string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, @"Config\Nominal.config");

                    if (System.IO.File.Exists(path))
                    {



                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // A null resolver stops the loader from fetching external resources
                        // referenced by the file.
                        doc.XmlResolver = null;
                        try
                        {
                            doc.Load(path);

                            // A missing element or attribute throws here, and the catch below
                            // leaves the file untouched.
                            System.Xml.XmlNode node = doc["configuration"]["Application"]["TradeSystem"];

                            node.Attributes["Type"].Value = "1";
                            node.Attributes["Path"].Value = strpath;

                            doc.Save(path);


                        }

                        catch { }





                    }
                }

                #endregion
                #endregion



                // The final reply always reports UpdateMode.None, since any update was handled
                // above, and adds the maturity date.
                ResponseData = new CommResponse.LogOnResponseData(eState, maxVersion, UpdateMode.None);
                ResponseData.MaturityDate = dtMaturity;
                ResponseEventArgs ea = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ResponseData);

                if (Response != null)
                {
                    Response(null, ea);
                }
            }
            else {
                // Failure clears the log-on flag, reports the server's state, then closes and
                // releases AppLink, so a new log-on needs a new link.
                NetLinker.ApplicotionLogOn = false;
                ResponseData = new CommResponse.LogOnResponseData(eState, maxVersion, eResponseUpdateMode);
                ResponseEventArgs ea = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ResponseData);
                

                Response(null, ea);
                if (AppLink != null)
                {
                    AppLink.Close();
                    AppLink = null;
                }

            }

            // The server list is persisted only after a successful log-on.
            if (eState == CommResponse.LogOnState.Success)
            {
               
                //LogOn Success Then SaveServers.
                ApplicationParamater.SaveServerList();
            }
        }

        /// <summary>
        /// Forwards directly to the application link; AppLink must already exist.
        /// </summary>
        public static void ModifyPassword(string userName, string oldPassword, string newPassword)
        {
            AppLink.ModifyPassword(userName, oldPassword, newPassword);
        }

        /// <summary>
        /// Does nothing when no temporary link is open.
        /// </summary>
        public static void ModifyTempServerPassWord(string userName, string oldPassword, string newPassword)
        {
            if (TempAppLink != null)
            {
                TempAppLink.ModifyPassword(userName, oldPassword, newPassword);
            }
        }

        public static bool IsPassWord( string oldpassword)
        {
           // The check is delegated to the application link.
           return AppLink.IsPassWord(  oldpassword);
           
        }
        //状态为链接可用 并且 密码验证正确常连的时候才允许进行修改密码操作
        public static bool IsEnabled()
        {
            return AppLink.IsEnabled();
        }


        /// <summary>
        /// RetCode "1" commits the new password on AppLink and reports Success, "2" reports
        /// NotAllowed, and anything else reports Failure. That includes a missing code, which is
        /// also logged with the raw text.
        /// </summary>
        private static void ResponseMoifyPassword(Communication.ResponseEventArgs e)
        {
            string strContent = MessageDataResolver.FromDatagram(e.Datagram);
            XmlDataSet Content = MessageDataResolver.ToXmlDataSet(strContent);
            string RetCode = "";
           
            if (Content.Primary.Contains("RetCode"))
            {
                RetCode = Content.Primary["RetCode"].Value.ToString(); 
            }
            else
            {
                AddinConsole.FileLog.Write("用户修改密码回应数据解析出错:" + strContent);
            }


            if (RetCode == "1")
            {
                AppLink.SetNewPassWord();
                ResponseEventArgs ea = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ModifyPasswordState.Success);
                Response(null, ea);

                

            }
            else if (RetCode == "2")
            {
                ResponseEventArgs ea = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ModifyPasswordState.NotAllowed);
                Response(null, ea);
            }
            else
            {
                ResponseEventArgs ea = new ResponseEventArgs(ServerType.Application, e.FunctionCode, ModifyPasswordState.Failure);
                Response(null, ea);
            }
        }

        /// <summary>
        /// Only stores the list in m_servers; no connection is opened by this method.
        /// </summary>
        public static void CreateQuoteLinker(Collection<ServerInfo> servers)
        {
            m_servers = servers;
        }


        //应用服务器
        private static void WriteApplicationServerList(Collection<ServerInfo> servers)
        {
            //先清空历史服务器
            ApplicationParamater.ServerList.Clear();
            // Order of the incoming list is kept; every non-Application server is skipped.
            foreach (ServerInfo serverinfo in servers)
            {
                if (serverinfo.ServerType == ServerType.Application)
                {
                    ApplicationParamater.ServerList.Add(serverinfo);
                }
            }
        }

        /// <summary>
        /// Re-raises as ClientNetState with a null sender; without subscribers nothing happens.
        /// </summary>
        private static void RaiseNetEvent(NetEventsEventArgs e)
        {
            if (NetEvents != null)
            {
                NetEvents(null, new ClientNetEventArgs(e.ServerInfo, (ClientNetState)e.Code));
            }
        }

        /// <summary>
        /// Translates connection-state codes from the linkers into status updates and NetEvents.
        /// Null ServerInfo and unlisted states are ignored, and any exception is swallowed.
        /// </summary>
        public static void AppLinkers_NetMaintainMsg(object sender, NetEventsEventArgs e)
        {
            
            try
            {
                if (e.ServerInfo != null)
                {
                    ClientNetState eState = (ClientNetState)e.Code;
                    switch (eState)
                    {
                        // A usable or re-logged connection marks the application linker as up;
                        // other server types are only forwarded.
                        case ClientNetState.Enabled:
                        case ClientNetState.ReLoginSusscess:
                            {
                                if (e.ServerInfo.ServerType == ServerType.Application)
                                {
                                    SetLinkerStatus((int)e.ServerInfo.ServerType, "应用服务", e.ServerInfo.Address, e.ServerInfo.Port.ToString(), true);

                                }
                                RaiseNetEvent(e);
                            }
                            break;

                        // While retrying or disabled, the application linker is marked down before
                        // forwarding.
                        case ClientNetState.Attempt:
                        case ClientNetState.Disabled:
                            {
                                if (e.ServerInfo.ServerType == ServerType.Application)
                                {
                                    SetLinkerStatus((int)e.ServerInfo.ServerType, "应用服务", e.ServerInfo.Address, e.ServerInfo.Port.ToString(), false);
                                }


                                RaiseNetEvent(e);
                            }
                            break;
                        // A log-on elsewhere on the application server closes all linkers and
                        // warns the user. The warning is owned by the first open form, or by no
                        // owner when none is open. The process then exits with code 0. For other
                        // server types this state raises nothing.
                        case ClientNetState.UserLogOn:
                            {
                                if (e.ServerInfo.ServerType == ServerType.Application)
                                {
                                    CloseAllLinker();

                                    CommonControl.MessageDialog.Show(System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null,
                                                        "用户已在别处登录！", "提示", System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Warning);
                                    System.Environment.Exit(0);
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
