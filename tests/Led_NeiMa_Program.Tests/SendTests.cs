/*
 * Integration tests that send packets to a python3 control-card script over TCP or over a serial
 * terminal and check the lines it prints. LedControllerStub starts the script, reads the send
 * target from its first output line and gathers the later lines on a background task; WaitFor
 * polls them. The address, SPorNet and the serial port are static, so each test sets them right
 * before sending, and the Board collection keeps these tests from running in parallel. Cases
 * covered: refresh and program sends that succeed, a card error code, a refused connection, a
 * missing serial device, and cancelling in the middle of a send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Led_NeiMa_Program;
using Led_NeiMa_Program.InternetPort;
using Led_NeiMa_Program.SerialPort;
using Xunit;

namespace Led_NeiMa_Program.Tests
{
    /// <summary>
    /// 以进程方式启动的控制卡替身 stubs/led_controller.py
    /// </summary>
    public sealed class LedControllerStub : IDisposable
    {
        private readonly Process m_process;
        /// <summary>
        /// Written by the reader task and read by WaitFor, so every access takes its lock.
        /// </summary>
        private readonly List<string> m_listLines = new List<string>();

        /// <summary>
        /// 替身第一行说的发送位置 "127.0.0.1:PORT" 或 "/dev/pts/N"
        /// </summary>
        public string Where { get; }

        public LedControllerStub(string strMode)
        {
            string strDir = AppContext.BaseDirectory;
            // Walks up from the test output directory until a folder holding
            // stubs/led_controller.py is found.
            while (!File.Exists(Path.Combine(strDir, "stubs", "led_controller.py")))
            {
                strDir = Path.GetDirectoryName(strDir.TrimEnd(Path.DirectorySeparatorChar));
            }
            ProcessStartInfo info = new ProcessStartInfo("python3");
            info.ArgumentList.Add(Path.Combine(strDir, "stubs", "led_controller.py"));
            // Each mode word becomes its own script argument; "tcp 0" gives two.
            foreach (string strArg in strMode.Split(' '))
            {
                info.ArgumentList.Add(strArg);
            }
            info.RedirectStandardOutput = true;
            m_process = Process.Start(info);
            // The first line is read before returning, so the constructor blocks until the script
            // has announced its target; the target is the second word.
            Where = m_process.StandardOutput.ReadLine().Split(' ')[1];
            // Reads until the output stream ends, which happens once Dispose kills the process.
            Task.Run(() =>
            {
                string strLine;
                while ((strLine = m_process.StandardOutput.ReadLine()) != null)
                {
                    lock (m_listLines)
                    {
                        m_listLines.Add(strLine);
                    }
                }
            });
        }

        /// <summary>
        /// 等待替身打印出符合条件的行 返回到那时为止打印的所有行
        /// </summary>
        public List<string> WaitFor(Func<string, bool> match)
        {
            // 50 checks 100 ms apart, about 5 seconds; on timeout the lines so far are still
            // returned and the caller's assertion decides.
            for (int i = 0; i < 50; i++)
            {
                lock (m_listLines)
                {
                    // A copy is returned, so callers can enumerate it while the reader keeps
                    // adding lines.
                    if (m_listLines.Any(match)) return m_listLines.ToList();
                }
                Thread.Sleep(100);
            }
            lock (m_listLines)
            {
                return m_listLines.ToList();
            }
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.WaitForExit();
        }
    }

    /// <summary>
    /// 串口和以太网口发送 SPorNet 和串口是静态的 因此在同一个集合里依次执行
    /// </summary>
    [Collection("Board")]
    public class SendTests
    {
        #region 辅助
        private static CSoftParameter TwoAreas()
        {
            CSoftParameter soft = new CSoftParameter();
            // Two areas with default colour and style; the script prints each as ":0" after its
            // %disp index.
            soft.m_nNeiMaNum = 2;
            soft.listNeiMaArea[0].strText = "你好";
            soft.listNeiMaArea[1].strText = "AB";
            return soft;
        }

        /// <summary>
        /// 一个区域 nLength 个字符的节目包
        /// </summary>
        private static List<byte[]> LongProgram(int nLength)
        {
            CSoftParameter soft = new CSoftParameter();
            // 500 characters give 30 + 25 + 26 + 500 = 581 data bytes in two frames; 5000 give
            // 5081 = 9 × 512 + 473, which is ten frames.
            soft.listNeiMaArea[0].strText = new string('A', nLength);
            return new CNeiMaDataMethod().GetNeiMaProgramPacket(soft);
        }

        private static CSPSendProtocol NetTo(string strWhere)
        {
            string[] parts = strWhere.Split(':');
            // Where has the host:port form; SetProperty is static, so the most recent call decides
            // the target.
            TCPReciver.SetProperty(parts[0], int.Parse(parts[1]));
            CSPSendProtocol.SPorNet = 1;
            CSPSendProtocol protocol = new CSPSendProtocol();
            // A pause of 0 lets SendDatas return right after the last reply instead of waiting.
            protocol.SetSleepTime(0);
            return protocol;
        }
        #endregion

        #region 以太网口
        [Fact]
        public void NetRefreshReachesBoard()
        {
            using (LedControllerStub board = new LedControllerStub("tcp 0"))
            {
                CSPSendProtocol protocol = NetTo(board.Where);

                int ret = protocol.SendDatas(new CNeiMaDataMethod().GetNeiMaRefreshPacket(TwoAreas()));

                Assert.Equal(CFunctionInterface._OK, ret);
                // Both areas arrive in area order, each with the default ":0".
                Assert.Contains("refresh %disp0:0你好%disp1:0AB", board.WaitFor(l => l.StartsWith("refresh")));
            }
        }

        [Fact]
        public void NetProgramInTwoFrames()
        {
            using (LedControllerStub board = new LedControllerStub("tcp 0"))
            {
                List<byte[]> frames = LongProgram(500);
                CSPSendProtocol protocol = NetTo(board.Where);

                Assert.Equal(2, frames.Count);
                Assert.Equal(CFunctionInterface._OK, protocol.SendDatas(frames));
                List<string> lines = board.WaitFor(l => l.StartsWith("program"));
                // Both frames carry command 0xda, and the script accepts each of them.
                Assert.Equal(2, lines.Count(l => l.StartsWith("frame command=0xda") && l.EndsWith(" ok")));
                // The reassembled program ends with the hex form of the 500 text bytes.
                Assert.Contains(lines, l => l.StartsWith("program ") && l.EndsWith(string.Concat(Enumerable.Repeat("41", 500))));
            }
        }

        [Fact]
        public void NetErrors()
        {
            using (LedControllerStub board = new LedControllerStub("tcp 0"))
            {
                // 控制卡认为帧错误时返回的 2
                List<byte[]> frames = new CNeiMaDataMethod().GetNeiMaRefreshPacket(TwoAreas());
                // Zeroing the last tail byte makes the script reject the frame; its status 2 comes
                // back from SendDatas unchanged.
                frames[0][frames[0].Length - 1] = 0x00;
                Assert.Equal(2, NetTo(board.Where).SendDatas(frames));
            }

            // 没有监听的端口
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // NetTo builds a new protocol object here, so this is a fresh connection attempt to
            // that port.
            Assert.Equal(CFunctionInterface.ERR_CONNECTFAIL, NetTo("127.0.0.1:" + nPort).SendDatas(new CNeiMaDataMethod().GetNeiMaRefreshPacket(TwoAreas())));
        }
        #endregion

        #region 串口
        [Fact]
        public void SerialRefreshReachesBoardAndWaitsSleepTime()
        {
            using (LedControllerStub board = new LedControllerStub("serial"))
            {
                // 别的实例释放后 共用的串口仍可使用
                new CSPSendBasic().Dispose();
                CSPSendProtocol.SPorNet = 0;
                CSPSendProtocol protocol = new CSPSendProtocol();
                protocol.SetSleepTime(500);
                Assert.True(CSPAbstract.SetProperty(board.Where));

                Stopwatch watch = Stopwatch.StartNew();
                int ret = protocol.SendDatas(new CNeiMaDataMethod().GetNeiMaRefreshPacket(TwoAreas()));

                Assert.Equal(CFunctionInterface._OK, ret);
                // The 500 ms pause after the last frame is counted inside SendDatas.
                Assert.True(watch.ElapsedMilliseconds >= 500);
                Assert.Contains("refresh %disp0:0你好%disp1:0AB", board.WaitFor(l => l.StartsWith("refresh")));
            }
        }

        [Fact]
        public void SerialMissingDeviceFailsToOpen()
        {
            CSPSendProtocol.SPorNet = 0;
            CSPSendProtocol protocol = new CSPSendProtocol();
            CSPAbstract.SetProperty("/dev/no-such-led-port");

            // No controller process is needed: opening the missing device fails, and SendDatas
            // reports ERR_COMMOPENFAILED.
            Assert.Equal(CFunctionInterface.ERR_COMMOPENFAILED, protocol.SendDatas(new CNeiMaDataMethod().GetNeiMaRefreshPacket(TwoAreas())));
        }

        [Fact]
        public void SerialCanelSendStopsRemainingFrames()
        {
            using (LedControllerStub board = new LedControllerStub("serial"))
            {
                List<byte[]> frames = LongProgram(5000);
                CSPSendBasic sp = new CSPSendBasic();
                sp.SetSleepTime = 0;
                Assert.True(CSPAbstract.SetProperty(board.Where));
                // The port is opened here before SendPort and closed in the finally block,
                // whatever happens in between.
                Assert.True(sp.OpenPort());
                try
                {
                    // 每帧发送后等待100ms再读应答 控制卡收到第一帧后取消
                    int ret = CFunctionInterface.ERR_OTHER;
                    // Sending runs on its own thread, so this thread can cancel while frames are
                    // still being written.
                    Thread send = new Thread(() => ret = sp.SendPort(frames));
                    send.Start();
                    board.WaitFor(l => l.StartsWith("frame"));
                    // Cancels once the script has reported its first frame, so the remaining
                    // frames are not all written.
                    sp.CanelSend();
                    send.Join();

                    // A cancelled send still returns _OK.
                    Assert.Equal(CFunctionInterface._OK, ret);
                }
                finally
                {
                    sp.ClosePort();
                }
                // Gives the script time to print lines for frames that were already written before
                // they are counted.
                Thread.Sleep(300);
                int nSent = board.WaitFor(l => true).Count(l => l.StartsWith("frame"));
                // At least one frame arrives, and at least one of the ten is never sent.
                Assert.InRange(nSent, 1, frames.Count - 1);
            }
        }
        #endregion
    }
}
