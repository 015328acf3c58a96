/*
 * Sends a list of packets over serial or TCP according to the static SPorNet flag and returns the
 * error codes defined in CFunctionInterface. A serial send checks the shared port is free, opens
 * it, sends and closes it; a network send sets timeouts, sends and always closes the connection.
 * Exceptions in either path are swallowed, and the method returns whatever code was last set,
 * ERR_OTHER if none.
 */
using System;
using System.Collections.Generic;
using Led_NeiMa_Program.SerialPort;
using Led_NeiMa_Program.InternetPort;
using LedPublice;

namespace Led_NeiMa_Program
{
    public class CSPSendProtocol
    {
         /// <summary>
        /// 串口对象
        /// </summary>
        private CSPSendBasic m_sp;
        /// <summary>
        /// 网络对象
        /// </summary>
        private TCPReciver m_net;
        /// <summary>
        /// 发送方式  0--串口  1--以太网口
        /// </summary>
        public static int SPorNet = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CSPSendProtocol()
        {
            // Both transports are created up front so SetSleepTime can configure each whichever
            // one SPorNet later selects.
            m_sp = new CSPSendBasic();
            m_net = new TCPReciver();
        }

        /// <summary>
        /// 发送函数
        /// </summary>
        /// <param name="data">发送数据对象</param>
        /// <returns>
        /// 0     : 成功
        /// -101  : 网络发送数据失败
        /// -30   : 打开串口失败
        /// -33   : 发送数据失败
        /// -34   : 接收数据失败
        /// -100  : 连接网络失败  一般为没有连接网线
        /// -1000 : 未知错误
        /// </returns>
        public int SendDatas(List<byte[]> data)
        {
            int ret = CFunctionInterface.ERR_OTHER;

            // SPorNet is static, so changing it affects every instance; any value other than 0
            // selects the network.
            if (SPorNet == 0)
            {
                ret = SPSend(data);
            }
            else
            {
                ret = NetSend(data);
            }

            return ret;
        }

        /// <summary>
        /// 串口发送函数
        /// </summary>
        /// <param name="data">发送数据对象</param>
        /// <returns>
        /// 0     : 成功
        /// -30   : 打开串口失败
        /// -33   : 发送数据失败
        /// -34   : 接收数据失败
        /// -1000 : 未知错误
        /// </returns>
        public int SPSend(List<byte[]> data)
        {
            int ret = CFunctionInterface.ERR_OTHER;
            try
            {
                #region
                // A port marked busy returns ERR_OTHER (-1000) without trying to open it.
                if (!m_sp.IsFree)
                {
                    return ret;
                }
                if (!m_sp.OpenPort())
                {
                    return CFunctionInterface.ERR_COMMOPENFAILED;
                }
                m_sp.SetReadTimeout(5000);
                m_sp.SetWriteTimeout(5000);

                // SendPort's result is passed through unchanged, including -1 for a closed port
                // and reply codes above 1.
                ret = m_sp.SendPort(data);
                m_sp.ClosePort();
                if (ret != CFunctionInterface._OK)
                {
                    return ret;
                }
                #endregion

            }
            catch (Exception)
            {
                /*没有处理*/
            }
            finally
            {
                // Closing again here covers the exception path; ClosePort on a port that is
                // already closed just returns false.
                m_sp.ClosePort();
            }
            return ret;
        }

        /// <summary>
        /// 网络发送函数
        /// </summary>
        /// <param name="data">发送数据对象</param>
        /// <returns>
        /// 0     : 成功
        /// -100  : 连接网络失败  一般为没有连接网线
        /// -101  : 发送数据失败
        /// -102  : 接收数据失败
        /// -1000 : 未知错误
        /// </returns>
        public int NetSend(List<byte[]> data)
        {
            int ret = CFunctionInterface.ERR_OTHER;
            try
            {
                #region               
                // Network timeouts are 3000 ms, against 5000 ms for serial.
                m_net.setSendTimeout(3000);
                m_net.setReceiveTimeout(3000);
                ret = m_net.SendData(data);
                #endregion

            }
            catch (Exception)
            {
                /*没有处理*/
            }
            finally
            {
                // The connection is closed after every send, whether it succeeded or not.
                m_net.Close();
            }
            return ret;
        }

        /// <summary>
        /// 设置发送完最后一帧数据后的休眠时间
        /// </summary>
        /// <param name="time">等待时间毫秒为单位</param>
        public void SetSleepTime(int time)
        {
            // Sets the pause after the last packet on both transports at once.
            m_sp.SetSleepTime = time;
            m_net.SetSleepTime = time;
        }
        
    }
}
