/*
 * A console client that logs on to an application server, creates quote links after a successful
 * logon reply, subscribes the goods given on the command line and prints every LinkerManager event
 * with a timestamp. Print handlers are attached first, then the goods are parsed, then two more
 * handlers drive the work: the Response handler subscribes once after logon, and the NetEvents
 * handler subscribes again when every quote server that went down is back. Both handlers share the
 * set of down servers and the subscribed flag under a lock on that set. Pressing Enter closes all
 * links and exits with 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.CommBiz.DataModel;
using Zalrilia.Apis.CommonControl;
using Zalrilia.Apis.Data;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Quote;

namespace Zalrilia.Example
{
    /// <summary>
    /// 示例：像客户端窗口那样登录、建立行情连接、订阅行情，并打印LinkerManager的每个事件
    /// 用法：address appPort user password [exchange:code ...]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first four arguments are required; with fewer, the usage text is printed and the
            // exit code is 2.
            if (args.Length < 4)
            {
                Console.WriteLine("usage: <address> <application port> <user> <password> [exchange:code ...]");
                return 2;
            }
            // UTF-8 without a byte-order mark, so the first printed line carries no BOM bytes.
            Console.OutputEncoding = new UTF8Encoding(false);

            LinkerManager.NetEvents += (s, e) => Print("NetEvents", e.ServerInfo.Name + " " + (int)e.ServerInfo.ServerType + " " + e.ServerInfo.Address + ":" + e.ServerInfo.Port + " " + e.ClientNetState);
            LinkerManager.Response += (s, e) => Print("Response", e.ServerType + " " + e.FunCode + " " + Describe(e.Data));
            LinkerManager.TikQuote += (s, e) => Print("TikQuote", e.TikQuote.Goods + " " + e.TikQuote.Time + " last " + e.TikQuote[QuoteTikPart.LastPrice] + " lot " + e.TikQuote[QuoteTikPart.LastLot] + " total " + e.TikQuote[QuoteTikPart.TotalLot]);
            LinkerManager.HisResponse += (s, e) => Print("HisResponse", e.ServerType + " '" + (char)e.FunCode + "' " + ((byte[])e.Data).Length + " bytes");
            LinkerManager.GoodsGroupConfigUp += (s, e) => Print("GoodsGroupConfigUp", e.Config.Id + " trade date " + e.Config.TradeDate.ToString("yyyy-MM-dd") + " " + e.Config.Mark);
            LinkerManager.GoodsGroupHistoryConfigAccept += (s, e) => Print("GoodsGroupHistoryConfigAccept", e.Config.Id + " " + e.Config.HistoryMark);
            LinkerManager.QuoteControl += (s, e) => Print("QuoteControl", e.Goods.Id + " " + e.Message);
            LinkerManager.QuoteControl2 += (s, e) => Print("QuoteControl2", e.Goods.Id + " " + e.Message + " settle " + e.Goods.Settle);

            List<QuoteGoods> goods = new List<QuoteGoods>();
            for (int i = 4; i < args.Length; i++)
            {
                // With "x:y:z" the exchange is x and the code is y, and the rest is ignored. An
                // argument with no colon stops the program with exit code 2.
                string[] parts = args[i].Split(':');
                if (parts.Length < 2)
                {
                    Console.WriteLine("goods must be given as exchange:code, not " + args[i]);
                    return 2;
                }
                goods.Add(new QuoteGoods(parts[0], parts[1]));
            }
            // 行情窗口上显示的商品，控制信号作用于它们
            QuoteCategoryManager.VisibleGoods = goods;
            // 行情连接断开后全部重连上时，像行情窗口那样重新订阅（新连接上服务器没有旧的订阅）；
            // 重登录后重建的行情连接连上时之前没有Disabled，同样要订阅
            HashSet<ServerType> down = new HashSet<ServerType>();
            // Stays false until the logon handler has made the first subscription, so Enabled
            // events before that point do not subscribe.
            bool subscribed = false;
            LinkerManager.NetEvents += (s, e) =>
            {
                // Application server events and an empty goods list never touch the down set.
                if (e.ServerInfo.ServerType == ServerType.Application || goods.Count == 0)
                {
                    return;
                }
                // The lock guards both down and subscribed, which the Response handler below also
                // writes.
                lock (down)
                {
                    if (e.ClientNetState == ClientNetState.Disabled)
                    {
                        down.Add(e.ServerInfo.ServerType);
                    }
                    else if (e.ClientNetState == ClientNetState.Enabled)
                    {
                        down.Remove(e.ServerInfo.ServerType);
                        // Example: two quote server types both report Disabled. The first Enabled
                        // leaves one type in the set, so nothing is sent. The second empties the
                        // set and triggers a single resubscription.
                        if (subscribed && down.Count == 0)
                        {
                            LinkerManager.RequestNotifyQuote(goods);
                        }
                    }
                }
            };
            LinkerManager.Response += (s, e) =>
            {
                LogOnResponseData logOn = e.Data as LogOnResponseData;
                // Only a successful logon that asks for no update goes on; other responses, failed
                // logons and logons that demand an update are ignored.
                if (logOn == null || logOn.State != LogOnState.Success || logOn.UpdateMode != UpdateMode.None)
                {
                    return;
                }
                LinkerManager.CreateQuoteLinker();
                System.Threading.Thread.Sleep(500);
                LinkerManager.RequestExchangeDate();
                if (goods.Count > 0)
                {
                    LinkerManager.RequestNotifyQuote(goods);
                }
                lock (down)
                {
                    // The flag is set only after the first subscription has been requested. From
                    // then on, reconnections resubscribe through the NetEvents handler.
                    subscribed = true;
                }
            };

            // 先挂好登录应答的处理，再发起登录
            LinkerManager.InitAppLinker(new Collection<ServerInfo> { new ServerInfo(ServerType.Application, args[0], short.Parse(args[1]), ServerLevel.MasterServer) });
            LinkerManager.Login(args[2], args[3], "2.1.0");
            Console.WriteLine("logging on; Enter closes all links");

            Console.ReadLine();
            // Links are closed only when LinkerManager.AppLink is not null.
            if (LinkerManager.AppLink != null)
            {
                LinkerManager.CloseAllLinker();
            }
            Console.WriteLine("all links closed");
            return 0;
        }

        private static string Describe(object data)
        {
            LogOnResponseData logOn = data as LogOnResponseData;
            if (logOn != null)
            {
                // Logon replies print their state, maximum version and update mode, and cache
                // replies print their row count and MDate; anything else goes through
                // Convert.ToString.
                return "log-on " + logOn.State + " max version " + logOn.MaxVersion + " update " + logOn.UpdateMode;
            }
            CacheResponseData cache = data as CacheResponseData;
            if (cache != null)
            {
                return "list of " + cache.DataCollection.Count + " rows, MDATE " + cache.MDate;
            }
            // Convert.ToString turns a null payload into an empty string.
            return Convert.ToString(data);
        }

        private static void Print(string name, string text)
        {
            // The lock lets each event line be written whole even when handlers run on several
            // threads at once.
            lock (typeof(Program))
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + name + ": " + text);
            }
        }
    }
}
