/*
 * Sends a list of frames to the control card over one TCP connection and reads one reply after
 * each frame. The card's IP address and port are static and shared by all instances, while the
 * connection, the timeouts and the pause after sending belong to each instance. The connection is
 * opened on the first SendData and reused by later calls until Close. SetProperty and the timeout
 * setters must run before that first SendData, because their values are only read when connecting.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Led_NeiMa_Program.InternetPort
{
    /// <summary>
    /// 以太网口发送数据和接收数据
    /// </summary>
    public class TCPReciver
    {
        #region 成员定义
        /// <summary>
        /// 控制卡的IP地址
        /// </summary>
        private static string m_strIp = string.Empty;
        /// <summary>
        /// 控制卡的端口号
        /// </summary>
        private static int m_nPort = 0;
        /// <summary>
        /// 网络连接
        /// </summary>
        private TcpClient m_client;
        /// <summary>
        /// 发送超时 毫秒
        /// </summary>
        private int m_nSendTimeout = 0;
        /// <summary>
        /// 接收超时 毫秒
        /// </summary>
        private int m_nReceiveTimeout = 0;

        /// <summary>
        /// Pause in milliseconds after the last frame of a successful send; 2000 unless changed
        /// through SetSleepTime.
        /// </summary>
        private int m_SleepTime = 2000;
        #endregion

        #region Public 成员
        /// <summary>
        /// 发送完最后一帧数据后的休眠时间
        /// </summary>
        public int SetSleepTime
        {
            get
            {
                return m_SleepTime;
            }
            set
            {
                m_SleepTime = value;
            }
        }

        /// <summary>
        /// 设置控制卡的IP地址和端口号
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        public static void SetProperty(string ip, int port)
        {
            m_strIp = ip;
            m_nPort = port;
        }

        /// <summary>
        /// 设置发送超时
        /// </summary>
        /// <param name="time">超时时间 毫秒</param>
        public void setSendTimeout(int time)
        {
            m_nSendTimeout = time;
        }

        /// <summary>
        /// 设置接收超时
        /// </summary>
        /// <param name="time">超时时间 毫秒</param>
        public void setReceiveTimeout(int time)
        {
            m_nReceiveTimeout = time;
        }

        /// <summary>
        /// 数据包发送函数
        /// </summary>
        /// <param name="datas">数据包序列</param>
        /// <returns>0=发送成功 非零操作失败</returns>
        public int SendData(List<byte[]> datas)
        {
            // Stays ERR_OTHER when datas is empty, so an empty list returns ERR_OTHER and skips
            // the pause, although the connection is still opened.
            int ret = CFunctionInterface.ERR_OTHER;
            NetworkStream stream;
            try
            {
                // An existing connection is reused as it is; new address or timeout values take
                // effect only after Close has set m_client back to null.
                if (m_client == null)
                {
                    m_client = new TcpClient();
                    m_client.SendTimeout = m_nSendTimeout;
                    m_client.ReceiveTimeout = m_nReceiveTimeout;
                    m_client.Connect(m_strIp, m_nPort);
                }
                stream = m_client.GetStream();
            }
            catch (Exception)
            {
                // Clearing the half-made client lets the next call try to connect again from
                // scratch.
                Close();
                return CFunctionInterface.ERR_CONNECTFAIL;
            }

            byte[] buf = new byte[512];
            foreach (byte[] packet in datas)
            {
                try
                {
                    stream.Write(packet, 0, packet.Length);
                }
                catch (Exception)
                {
                    return CFunctionInterface.ERR_SENDDATAFAIL;
                }
                int nRead = 0;
                try
                {
                    // Each frame waits for a single read of up to 512 bytes; a read that throws
                    // leaves nRead at 0, so it is reported as ERR_REVDATAFAIL, just like a
                    // connection the card has closed.
                    nRead = stream.Read(buf, 0, 512);
                }
                catch (Exception)
                { /*没有处理*/ }
                if (nRead == 0)
                {
                    return CFunctionInterface.ERR_REVDATAFAIL;
                }
                //将收到的后四字节倒中断号
                int flag = BitConverter.ToInt32(buf, 20);
                // Status values 0 and 1 count as accepted; any larger value stops the loop and is
                // returned as the error code, e.g. 2 when the card rejects a frame.
                if (flag > 1)
                {
                    return flag;
                }
                ret = CFunctionInterface._OK;
            }
            if (ret == CFunctionInterface._OK)
            {
                // The pause runs once, after the whole list, and never after a failure.
                Thread.Sleep(m_SleepTime);
            }
            return ret;
        }

        /// <summary>
        /// 关闭网络连接
        /// </summary>
        public void Close()
        {
            // Does nothing when no connection is open, so it can be called again after a failed
            // connect.
            if (m_client != null)
            {
                m_client.Close();
                m_client = null;
            }
        }
        #endregion
    }
}
