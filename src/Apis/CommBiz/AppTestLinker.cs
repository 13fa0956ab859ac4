/*
 * Measures one server line. Each instance owns a TcpLink to a single host. TestSpeed connects on a
 * background thread, times the connection and sends one shared statistics datagram.
 * DatagramResponse turns the 18-byte reply into a LinkerUseStatus and reports it through
 * ResponseTest, along with the connect time that TestSpeed stored in ConTimeSpan. A failed
 * connection or a failed read reports Bad with 4000.
 */
using System;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Zalrilia.Communication;
using Zalrilia.Messages;

namespace Zalrilia.Apis.CommBiz
{
    public class AppTestLinker
    {
        public static PrimaryFunction Tag = PrimaryFunction.RequestStatisticalCommunication;
        public static ControlFunction Tag2 = ControlFunction.StatisticalCommunication;
        public static Datagram Datagram = null;
        TimeSpan ConTimeSpan;

        public delegate void ResponseTestHandle(string address, LinkerUseStatus status, int speed);
        public ResponseTestHandle ResponseTest;
        TcpLink Linker;

        /// <summary>
        /// Builds the single request datagram that all instances share, tagged with the statistical
        /// primary and control function ids.
        /// </summary>
        static AppTestLinker()
        {
            if (Datagram == null)
            {
                Datagram = new Datagram();
                Datagram.Tag = (byte)Tag;
                Datagram.Tag2 = (ushort)Tag2;
            }
        }

        public AppTestLinker(ServerInfo info)
        {
            Linker = new TcpLink();
            Linker.LinkStateMsg = new TcpLink.LinkStateMsgEventHandler(DatagramResponse);
            Linker.HostList.Add(info);
        }

        private void DatagramResponse(int lFunCode, Datagram pRs)
        {
            try
            {
                // Callbacks for other function codes or with no datagram are ignored, as are
                // replies whose data is not exactly 18 bytes; none of these report anything.
                if ((int)Tag2 != lFunCode||pRs==null)
                {
                    return;
                }
                byte[]byteData = pRs.GetData();
                if (byteData.Length != 18)
                {
                    return;
                }

                LinkerUseStatus status = LinkerUseStatus.Smooth;
                int speed =4000;
                int index = 0;
                
    
                int repixTimes = 0;
                int reqestTimes = 0;
                int recordPlayId;
                int recordPlayInterval;


                // Reads in the platform's byte order: Int32 at offsets 0 and 4 are the two counts,
                // byte 8 is skipped, Int32 at 9 and 13 fill recordPlayId and recordPlayInterval,
                // and byte 17 is not read.
                repixTimes = BitConverter.ToInt32(byteData, index);
                index += 4;

                reqestTimes = BitConverter.ToInt32(byteData, index);
                index += 4;

                index += 1;

                recordPlayId = BitConverter.ToInt32(byteData, index);
                index += 4;

                recordPlayInterval = BitConverter.ToInt32(byteData, index);
                index += 4;

                // The ratio of the two counts picks the status. For example, 9 of 10 gives 0.9 and
                // Bad, 7 of 10 gives 0.7 and Slow, and 5 of 10 gives 0.5 and Smooth.
                float percent = (float)repixTimes / reqestTimes;
                
                //设置测试速度结果
                if (percent >= 0.9)
                {
                    status = LinkerUseStatus.Bad;
                }
                else if (percent >= 0.6)
                {
                    status = LinkerUseStatus.Slow;
                }
                else
                {
                    status = LinkerUseStatus.Smooth;
                }
                // The reported speed is the connect time measured in TestSpeed, not a value from
                // the reply.
                speed = (int)ConTimeSpan.TotalMilliseconds;

                ResponseTest(Linker.RemoteIP + ":" + Linker.RemotePort, status, speed);
            }
            catch (Exception exp)
            {
                //连接不上，默认设置
                try
                {
                    // Any failure while reading reports Bad with 4000. The inner catch also
                    // swallows a failure of this report itself, for example when Dispose has
                    // already cleared Linker.
                    ResponseTest(Linker.RemoteIP + ":" + Linker.RemotePort, LinkerUseStatus.Bad, 4000);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 测试线路的速度以及丢包状况
        /// </summary>
        public void TestSpeed()
        {
            if (ResponseTest == null)
            {
                return;
            }
            System.Threading.Thread thr = new System.Threading.Thread(delegate()
            {
                DateTime dtStart = DateTime.Now;
                //Dispose会把Linker置空，测速线程用自己的引用
                TcpLink linker = Linker;
                if (linker != null && linker.CreateConnectDisRepair())
                {

                    // Set before Send so that DatagramResponse can read it when the reply arrives.
                    ConTimeSpan = DateTime.Now - dtStart;
                    linker.Send(Datagram);
                }
                else
                {
                    try
                    {
                        if (Linker != null)
                        {
                            ResponseTest(Linker.RemoteIP + ":" + Linker.RemotePort, LinkerUseStatus.Bad, 4000);
                        }
                    }
                    catch { }
                }
            });
            thr.Start();
        }
        public void Dispose()
        {
            if (Linker != null)
            {
                try
                {
                    // Detaching the callback first keeps late replies away from DatagramResponse;
                    // any exception during disposal is swallowed.
                    Linker.LinkStateMsg = null;
                    Linker.Dispose();
                    Linker = null;

                }
                catch (Exception exp)
                {
                }
            }


        }

    }
}
