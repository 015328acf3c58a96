/*
 * Command-line sender that checks its arguments, puts each text into one area of a CSoftParameter
 * and builds program or refresh frames with CNeiMaDataMethod. It picks Ethernet when the target
 * has the host:port form and serial otherwise, then hands the frames to CSPSendProtocol.SendDatas.
 * The target, the port and the communication type are held in static settings
 * (TCPReciver.SetProperty, CSPAbstract.SetProperty, CSPSendProtocol.SPorNet), so each is set
 * before SendDatas runs. Exit code 2 means bad arguments, 1 a failed send and 0 success.
 */
using System;
using System.Collections.Generic;
using Led_NeiMa_Program;
using Led_NeiMa_Program.InternetPort;
using Led_NeiMa_Program.SerialPort;

namespace NeiMaSend
{
    /// <summary>
    /// 示例: 填写 CSoftParameter，生成内码节目包或刷新包，经串口或以太网口发送到控制卡
    /// </summary>
    public class Program
    {
        #region Main
        /// <summary>
        /// NeiMaSend &lt;program|refresh&gt; &lt;led type 0-4&gt; &lt;ip:port | serial device&gt; &lt;text&gt; [&lt;text&gt; ...]
        /// </summary>
        /// <returns>0:成功 其他:失败</returns>
        public static int Main(string[] args)
        {
            int nLedType;
            // The LED type indexes _NeiMaMaxNum, so it must be below that array's length; args[3]
            // is the first text, hence the minimum of four arguments.
            if (args.Length < 4 || (args[0] != "program" && args[0] != "refresh")
                || !int.TryParse(args[1], out nLedType) || nLedType < 0 || nLedType >= CNeiMaDataMethod._NeiMaMaxNum.Length)
            {
                Console.Error.WriteLine("usage: NeiMaSend <program|refresh> <led type 0-4> <ip:port | serial device> <text> [<text> ...]");
                return 2;
            }

            CSoftParameter soft = new CSoftParameter();
            soft.m_cLedInfo.nLedType = nLedType;

            // 每段文字一个区域
            int nTextNum = args.Length - 3;
            // Example: "refresh 0 target a b" gives nTextNum = 5 - 3 = 2, which must not exceed
            // the area limit for type 0.
            if (nTextNum > CNeiMaDataMethod._NeiMaMaxNum[nLedType])
            {
                Console.Error.WriteLine("LED type " + nLedType + " takes at most " + CNeiMaDataMethod._NeiMaMaxNum[nLedType] + " texts");
                return 2;
            }
            soft.m_nNeiMaNum = nTextNum;
            for (int i = 0; i < nTextNum; i++)
            {
                // Text i fills area i; areas from nTextNum on are left as the constructor made
                // them.
                soft.listNeiMaArea[i].strText = args[3 + i];
            }

            // 串口的默认设置 (57600 8N1) 在第一个发送对象建立时设定 因此先建立它
            CSPSendProtocol protocol = new CSPSendProtocol();

            // 通讯方式 ip:port 为以太网口 否则为串口设备
            string strTarget = args[2];
            int nColon = strTarget.LastIndexOf(':');
            // The last colon splits host from port, so a path starting with "/", a target with no
            // colon, or one whose only colon is first goes to the serial branch.
            if (nColon > 0 && !strTarget.StartsWith("/"))
            {
                soft.m_cLedComunication.nCommunicateType = 1;
                soft.m_cLedComunication.strIp = strTarget.Substring(0, nColon);
                // The port is parsed straight into m_nNetPort; a host that IsIP rejects, or a port
                // that is not a number, exits with 2 before anything is sent.
                if (!CFunctionInterface.IsIP(soft.m_cLedComunication.strIp)
                    || !int.TryParse(strTarget.Substring(nColon + 1), out soft.m_nNetPort))
                {
                    Console.Error.WriteLine("not an IP address and port: " + strTarget);
                    return 2;
                }
                TCPReciver.SetProperty(soft.m_cLedComunication.strIp, soft.m_nNetPort);
            }
            else
            {
                soft.m_cLedComunication.nCommunicateType = 0;
                CSPAbstract.SetProperty(strTarget);
            }
            // 0 is serial and 1 is Ethernet, as set in the branches above; SPorNet is static, so
            // it holds for every CSPSendProtocol in the process.
            CSPSendProtocol.SPorNet = soft.m_cLedComunication.nCommunicateType;

            CNeiMaDataMethod method = new CNeiMaDataMethod();
            List<byte[]> frames = (args[0] == "program")
                ? method.GetNeiMaProgramPacket(soft)
                : method.GetNeiMaRefreshPacket(soft);
            int ret = protocol.SendDatas(frames);

            Console.WriteLine(args[0] + ": " + frames.Count + " frame(s) sent to " + strTarget + ", code " + ret);
            return (ret == CFunctionInterface._OK) ? 0 : 1;
        }
        #endregion
    }
}
