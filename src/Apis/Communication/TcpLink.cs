/*
 * One TCP connection. CreateConnectDisRepair tries HostList in order, and for the first host that
 * connects it starts a background reader. The reader passes each datagram to LinkStateMsg and
 * finally reports the end with (-1, null). Send writes whole datagrams under a lock, and Dispose
 * closes the socket, which ends the reader. LinkStateMsg runs on the reader thread, so whatever it
 * does runs on that thread too.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;

namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 一条TCP连接：连接、收发报文
    /// </summary>
    public class TcpLink
    {
        /// <summary>
        /// 收到报文时调用；连接断开时以(-1, null)调用
        /// </summary>
        public delegate void LinkStateMsgEventHandler(int lFunCode, Datagram pRs);
        /// <summary>
        /// The field is read again for every datagram, so a handler set after connecting still sees
        /// later traffic. If it is null when the reader ends, the loss goes unreported.
        /// </summary>
        public LinkStateMsgEventHandler LinkStateMsg;

        /// <summary>
        /// The same value limits each connect attempt and the whole TestSpeed measurement.
        /// </summary>
        private const int ConnectTimeout = 6000;
        private TcpClient m_client;
        private NetworkStream m_stream;
        private readonly object m_sendLock = new object();

        private Collection<ServerInfo> m_hostList = new Collection<ServerInfo>();
        public Collection<ServerInfo> HostList
        {
            get
            {
                return m_hostList;
            }
        }

        private string m_remoteIP = string.Empty;
        public string RemoteIP
        {
            get
            {
                return m_remoteIP;
            }
        }

        private int m_remotePort;
        public int RemotePort
        {
            get
            {
                return m_remotePort;
            }
        }

        /// <summary>
        /// 依次连接HostList中的服务器，连上第一个应答的，不做断线修复
        /// </summary>
        public bool CreateConnectDisRepair()
        {
            foreach (ServerInfo host in m_hostList)
            {
                // These are set before each attempt, so after a full failure they hold the last
                // host tried.
                m_remoteIP = host.Address;
                m_remotePort = host.Port;
                TcpClient client = Open(host.Address, host.Port, ConnectTimeout);
                if (client == null)
                {
                    continue;
                }
                // The value is replaced by the actual endpoint, which turns a host name into the
                // numeric address that NetLinker parses.
                IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
                m_remoteIP = remote.Address.ToString();
                m_remotePort = remote.Port;
                m_client = client;
                m_stream = client.GetStream();
                Thread reader = new Thread(Receive);
                reader.IsBackground = true;
                // The reader receives the stream as its argument, so Dispose clearing m_stream
                // does not touch the running loop; closing the client is what ends it.
                reader.Start(m_stream);
                return true;
            }
            return false;
        }

        private void Receive(object state)
        {
            Stream stream = (Stream)state;
            try
            {
                Datagram datagram;
                // The loop stops when Read returns null or throws; the catch absorbs the error
                // that a closed socket raises.
                while ((datagram = Datagram.Read(stream)) != null)
                {
                    LinkStateMsgEventHandler handler = LinkStateMsg;
                    if (handler != null)
                    {
                        handler(datagram.Tag2, datagram);
                    }
                }
            }
            catch (Exception)
            {
            }
            // The loss is reported once per reader, however the loop ended, including after a
            // local Dispose.
            LinkStateMsgEventHandler lost = LinkStateMsg;
            if (lost != null)
            {
                lost(-1, null);
            }
        }

        public bool Send(Datagram datagram)
        {
            // The stream is copied to a local so that a concurrent Dispose cannot null it
            // mid-call.
            NetworkStream stream = m_stream;
            if (stream == null || datagram == null)
            {
                return false;
            }
            byte[] bytes = datagram.ToBytes();
            try
            {
                // The lock keeps the bytes of concurrent sends from interleaving; serialization is
                // done before taking it.
                lock (m_sendLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception)
            {
                // A failed write only returns false and does not close the connection; the reader
                // detects the loss.
                return false;
            }
        }

        public void Dispose()
        {
            TcpClient client = m_client;
            // The fields are cleared before closing, so any Send after Dispose returns false.
            m_client = null;
            m_stream = null;
            if (client != null)
            {
                client.Close();
            }
        }

        private static TcpClient Open(string address, int port, int timeout)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult result = client.BeginConnect(address, port, null, null);
                // The wait handle is also signalled when the connect fails, so Connected is
                // checked as well. On timeout the pending attempt is abandoned by closing the
                // client below.
                if (result.AsyncWaitHandle.WaitOne(timeout) && client.Connected)
                {
                    client.EndConnect(result);
                    return client;
                }
            }
            catch (Exception)
            {
            }
            // Every failed or timed-out attempt closes its client before returning null.
            client.Close();
            return null;
        }

        /// <summary>
        /// 测试连接速度：返回连接所用毫秒数，6000毫秒内连不上为-1；给出代理时经代理(HTTP CONNECT)连接
        /// </summary>
        public static int TestSpeed(string ip, int port, ProxyServerInfo proxy)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Through a proxy, the measured time covers the connect to the proxy plus the CONNECT
            // exchange.
            TcpClient client = proxy == null
                ? Open(ip, port, ConnectTimeout)
                : Open(proxy.Address, proxy.Port, ConnectTimeout);
            if (client == null)
            {
                return -1;
            }
            try
            {
                if (proxy != null)
                {
                    // The read may use only what is left of the 6000 ms budget; for example, 1500
                    // ms already spent leaves 4500. Math.Max prevents 0, which would mean no
                    // timeout.
                    client.ReceiveTimeout = Math.Max(1, ConnectTimeout - (int)watch.ElapsedMilliseconds);
                    NetworkStream stream = client.GetStream();
                    byte[] request = Encoding.ASCII.GetBytes("CONNECT " + ip + ":" + port + " HTTP/1.1\r\nHost: " + ip + ":" + port + "\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    byte[] buffer = new byte[256];
                    // A single read of up to 256 bytes is expected to contain the status line.
                    int read = stream.Read(buffer, 0, buffer.Length);
                    string[] status = Encoding.ASCII.GetString(buffer, 0, read).Split(' ');
                    // For "HTTP/1.1 200 Connection established", the second token is "200" and the
                    // test continues; any other status gives -1.
                    if (status.Length < 2 || status[1] != "200")
                    {
                        return -1;
                    }
                }
                int speed = (int)watch.ElapsedMilliseconds;
                // Example: a total of 6200 ms is over the budget, so the result is -1.
                return speed > ConnectTimeout ? -1 : speed;
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                // The client is closed in every case, including success, because the call only
                // measures speed.
                client.Close();
            }
        }
    }
}
