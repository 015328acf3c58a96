/*
 * Sends packets one at a time over the shared serial port and, when CSPAbstract.m_isReceiveData is
 * set, reads a reply after each, treating a value above 1 at reply offset 20 as an error code.
 * After a fully successful run it waits m_SleepTime ms, then discards the port buffers. CanelSend
 * lets another thread stop the loop between packets.
 */
using System;
using System.Threading;
using Led_NeiMa_Program.SerialPort;  
using System.Collections.Generic;

namespace Led_NeiMa_Program.SerialPort  
{
    /// <summary>
    /// 串口发送数据和接收数据
    /// </summary>
    public class CSPSendBasic : CSPAbstract
    {
        /// <summary>
        /// 函数返回值信息
        /// </summary>
        private int m_ResultFlag;
        /// <summary>
        /// 是否取消指令发送
        /// </summary>
        private volatile bool m_CanelSend = false;

        /// <summary>
        /// 附加参数 返回值判断标志类型整数值 不传参数则不判断
        /// </summary>
        public int ResultTrueFlag
        {
            get { return m_ResultFlag; }
            set { m_ResultFlag = value; }
        }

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

        private int m_SleepTime = 2000;

        /// <summary>
        /// 数据包发送函数
        /// </summary>
        /// <param name="datas">数据包序列</param>
        /// <returns>0=发送成功 非零操作失败</returns>
        public int SendPort(List<byte[]> datas)
        {
            int ret = CFunctionInterface.ERR_OTHER;

            // Returns -1 rather than a CFunctionInterface code when the port is closed, so the
            // caller must open it first.
            if (!IsOpen)
            {
                //没有打开
                return -1;
            }

            byte[] buf = new byte[512];

            // The cancel flag is reset on each call, so a cancel only stops the run in progress.
            m_CanelSend = false;

            foreach (byte[] packet in datas)
            {
                // Cancelling before the first packet leaves ret at ERR_OTHER; an empty list
                // returns the same and skips the pause.
                if (m_CanelSend == true)
                    break;

                if (this.WritePort(packet))
                {

                    if (CSPAbstract.m_isReceiveData)                        
                    {
                        //发送成功 等待100ms后接收发送是否成功
                        Thread.Sleep(100);
                        // Reads up to 512 reply bytes after a fixed 100 ms pause.
                        buf = ReadByte();
                        if (buf == null)
                        {
                            return CFunctionInterface.ERR_COMMRECEIVEDATAFAILED;
                        }
                        //将收到的后四字节倒中断号
                        int flag = BitConverter.ToInt32(buf, 20);
                        // Reply bytes 20 to 23 form the result; values of 1 or less count as
                        // success, any larger value is returned as it is.
                        if (flag > 1)
                        {
                            return flag;
                        }                       
                    }
                    ret = CFunctionInterface._OK;
                }
                else
                {
                    return CFunctionInterface.ERR_COMMSENDDATAFAILED;
                }
            }
            // The pause runs only after every packet was sent successfully; it defaults to 2000
            // ms.
            if (ret == CFunctionInterface._OK) Thread.Sleep(m_SleepTime);
            //  赋空               
            Clear();
            return ret;
        }

        //若数据较多需多次发送，可调用此方法取消剩下的发送过程
        public void CanelSend()
        {
            // The field is volatile, so the sending loop sees a change made from another thread.
            m_CanelSend = true;
        }
    }
}
