/*
 * Wraps one NetLinker connection object behind the application's calls. Connecting, logging in,
 * changing passwords, closing and sending requests all forward to whatever instance the Netlinker
 * property holds at call time. RequestData is the only method that does work of its own: it packs
 * a function pair and a data set into a datagram before sending it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;
using Zalrilia.Messages;
using NetLinker = Zalrilia.Apis.Communication.NetLinker;
namespace Zalrilia.Apis.CommBiz
{
    public class AppLinker
    {
        private NetLinker m_netlinker;
        private bool m_IsReSendedLogin = false;
        public NetLinker Netlinker
        {
            get
            {
                return m_netlinker;
            }
            set
            {
                m_netlinker = value;
            }
        }
        /// <summary>
        /// Creates the connection object eagerly, so every forwarding method has an instance before
        /// anything assigns Netlinker, and marks its EpmTrader login flag valid.
        /// </summary>
        public AppLinker()
        {
            m_netlinker = new NetLinker();
            Netlinker.EpmTrader.IsLoginValid = true;
        }

        protected IList<QuoteLinker> Oberservers = new List<QuoteLinker>();
        public void ClearOberServers()
        {
            Oberservers.Clear();
        }
        public void AddQuoteLinkObservers(QuoteLinker link)
        {
        }

        /// <summary>
        /// 应用初始化是否成功
        /// </summary>
        public bool AppLicotionLogOn
        {
            // Reads a static member of the NetLinker type, not the instance held in m_netlinker,
            // so replacing Netlinker does not change this value.
            get
            {
                return NetLinker.ApplicotionLogOn;
            }
        }
        public void Close()
        {
            Netlinker.Close();
        }

        public void Connect()
        {
            Netlinker.Connect();
        }
        public void Login(String userName, String password,String version)
        {
            Netlinker.Login(userName, password, version);
        }
       
    
        public void ModifyPassword(String userName, String oldPassword, String newPassword)
        {
            Netlinker.ModifyPassword(userName, oldPassword, newPassword);
        }


        public void SetNewPassWord()
        {
            Netlinker.SetNewPassWord();
        }

        /// <summary>
        /// The two function ids go into the pack first, then MakeDatagramByDataSet builds the
        /// datagram from the pack and RequestApp sends it. When function is omitted, the primary id
        /// is RequestAppData.
        /// </summary>
        public void RequestData(int funCode, Zalrilia.Messages.XmlDataSet rs, PrimaryFunction function = PrimaryFunction.RequestAppData)
        {
            DatagramPack pack = new DatagramPack();

            //设置一级功能id
            pack.SetFunctionTag((int)function);
            //设置二级功能id
            pack.SetFunctionTag2(funCode);
            //设置数据集
            pack.SetDataSet(rs);
            //生成待发送的节点数据
            Datagram requestApp = pack.MakeDatagramByDataSet();
            //发送数据
            Netlinker.RequestApp(requestApp);
        }
        public bool IsPassWord(string oldpassword)
        {
            return Netlinker.IsPassWord(oldpassword);
        }
        /// <summary>
        /// 获取网路是否可用
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            return Netlinker.Enabled;
        }

        /// <summary>
        /// 重新初始化NetLinker
        /// </summary>
        public void ReInitNetLinker()
        {
            Netlinker.ReInitLinker();
        }
    }
}
