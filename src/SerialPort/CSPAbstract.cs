/*
 * Wraps one System.IO.Ports.SerialPort held in a static field, so every instance of every subclass
 * opens, configures and closes the same port. SpSetting mirrors the port's configuration: it
 * starts as Empty and is filled with the Default (COM1, 57600 baud, 8 data bits, no parity, one
 * stop bit) on the first constructor call or SpSetting read. Timeouts change only while the port
 * is closed, and SetProperty closes an open port before applying settings. Subclasses send with
 * WritePort, read 512-byte buffers with ReadByte and discard pending data with Clear.
 */
using System;
using System.IO.Ports;

namespace Led_NeiMa_Program.SerialPort
{
    /// <summary>
    /// 定义SerialPort类的一些设置信息。
    /// </summary>
    public struct SpSetting
    {
        /// <summary>
        /// All fields are null or zero; the class compares against it to tell that no settings have
        /// been applied yet.
        /// </summary>
        public static readonly SpSetting Empty;
        #region 
        /// <summary>
        /// 默认的SerialPort的配置信息。
        /// </summary>
        public static SpSetting Default
        {
            // Returns a new copy on each read; changing that copy does not touch the port.
            get
            {
                SpSetting _SpSetting;
                _SpSetting.PortName    = "COM1";
                _SpSetting.BaudRate    = 57600;
                _SpSetting.Parity      = Parity.None;
                _SpSetting.DataBits    = 8;
                _SpSetting.StopBits    = StopBits.One;

                return _SpSetting;
            }


        }
        #endregion
        #region 成员变量

        /// <summary>
        /// 端口名称，包括"COM1"、"COM2"、...
        /// </summary>
        public string PortName;
        /// <summary>                
        /// 波特率
        /// </summary>
        public int BaudRate;
        /// <summary>
        /// 奇偶校验
        /// </summary>
        public Parity Parity;
        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits;
        /// <summary>
        /// 停止位
        /// </summary>
        public StopBits StopBits;
        #endregion
    }

    /// <summary>
    /// 定义SerialPort类的使用接口
    /// </summary>
    public abstract class CSPAbstract : IDisposable
    {
        #region Protected 成员定义
        /// <summary>
        /// SerialPort类，用于串行通信的通信端口。
        /// </summary>
        private static System.IO.Ports.SerialPort m_SP = new System.IO.Ports.SerialPort();
        /// <summary>
        /// serialPort类的配置信息
        /// </summary>
        private static SpSetting m_spSetting = SpSetting.Empty;

        /// <summary>
        /// 串口是否可用
        /// </summary>
        private bool m_bIsFree = true;

        /// <summary>
        /// 是否接受从串口返回的数据
        /// </summary>
        public static bool m_isReceiveData = true;

        #endregion

        #region Public 成员
        /// <summary>
        /// 获取SerialPort类的配置信息
        /// </summary>
        public static SpSetting SpSetting
        {
            get
            {
                // Same first-time setup as the constructor, so reading the settings before any
                // instance exists still configures the port.
                if (m_spSetting.Equals(SpSetting.Empty))
                {
                    m_spSetting = SpSetting.Default;
                    SetProperty(m_spSetting.PortName, 
                        m_spSetting.BaudRate, 
                        m_spSetting.Parity,
                        m_spSetting.DataBits, 
                        m_spSetting.StopBits);
                        
                }
                return m_spSetting;
            }
        }

        /// <summary>
        /// 获取是否可用状态
        /// </summary>
        public Boolean IsFree
        {
            get
            {
                // Kept per instance while the port is shared: it changes only when this instance's
                // OpenPort opens or its ClosePort closes the port.
                return m_bIsFree;
            }
        }

        /// <summary>
        /// 获取串口打开状态
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_SP.IsOpen;
            }
        }

        #endregion

        #region Public methods.
        /// <summary>
        /// 构造函数
        /// </summary>
        public CSPAbstract()
        {
            // Each new instance resets the shared port's read and write timeouts to 5000 ms.
            m_SP.ReadTimeout = 5000;
            m_SP.WriteTimeout = 5000;
            if (m_spSetting.Equals(SpSetting.Empty))
            {
                m_spSetting = SpSetting.Default;
                SetProperty(m_spSetting.PortName, 
                    m_spSetting.BaudRate, 
                    m_spSetting.Parity, 
                    m_spSetting.DataBits, 
                    m_spSetting.StopBits);
            }
        }

        /// <summary>
        /// 打开串口。
        /// </summary>
        /// <returns>串口是否打开成功true,false</returns>
        public bool OpenPort()
        {
            bool Ret = true;
            // An already open port returns true without marking this instance busy; any exception
            // from Open returns false.
            if (!m_SP.IsOpen)
            {
                try
                {
                    m_SP.Open();
                    m_bIsFree = false;
                }
                catch (Exception)
                {
                    Ret = false;
                }
            }
            return Ret;
        }

        /// <summary>
        /// 关闭串口。
        /// </summary>
        /// <returns>串口是否成功关闭true,false</returns>
        public bool ClosePort()
        {
            bool Ret = false;

            try
            {
                // Returns true only when the port was open and closed without error; closing a
                // closed port returns false and leaves IsFree unchanged.
                if (m_SP.IsOpen)
                {
                    m_SP.Close();
                    Ret = true;
                    m_bIsFree = true;
                }
            }
            catch (Exception)
            {/*没有处理*/}

            return Ret;
        }

        /// <summary>
        /// 设置SerialPort的SpSetting的属性值
        /// </summary>
        /// <param name="portName" >端口名称 包括:"COM1","COM2","COM3",...</param>
        /// <param name="baudRate" >波特率</param>
        /// <param name="parity"   >校验位</param>
        /// <param name="dataBits" >数据位</param>
        /// <param name="stopBits" >停止位</param>

        /// <returns>true:表示成功 false:表示失败</returns>
        public static bool SetProperty(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            bool Ret = false;
            try
            {
                // An open port is closed before the new values are applied, so it must be reopened
                // afterwards.
                if (m_SP.IsOpen)
                {
                    m_SP.Close();
                }
                m_SP.PortName   = portName;
                m_SP.BaudRate   = baudRate;
                m_SP.Parity     = parity;
                m_SP.DataBits   = dataBits;
                m_SP.StopBits   = stopBits;

                // The cache is written only after all five port properties were set; if one
                // throws, the method returns false and the cache keeps its old values.
                m_spSetting.PortName    = portName;
                m_spSetting.BaudRate    = baudRate;
                m_spSetting.Parity      = parity;
                m_spSetting.DataBits    = dataBits;
                m_spSetting.StopBits    = stopBits;

                Ret = true;
            }
            catch
            {
                //没有处理
            }
            return Ret;
        }

        /// <summary> 
        /// 设置端口口号
        /// </summary>
        /// <param name="portName" >端口名称 包括:"COM1","COM2","COM3",...</param>
        /// <returns>true:表示成功 false:表示失败</returns>
        public static bool SetProperty(string portName)
        {
            // Keeps the cached baud rate, parity, data bits and stop bits and changes only the
            // port name.
            bool Ret = SetProperty(portName, m_spSetting.BaudRate, m_spSetting.Parity, m_spSetting.DataBits, m_spSetting.StopBits);
            if (Ret)
            {
                m_spSetting.PortName = portName;
            }
            return Ret;
        }

        /// <summary>
        /// 设置串口发送数据的读超时
        /// </summary>
        /// <param name="time">超时时间</param>
        /// <returns>true:表示成功 false:表示失败</returns>
        public bool SetReadTimeout(int time)
        {
            bool Ret = false;
            // Negative values are rejected, including SerialPort.InfiniteTimeout (-1).
            if (time<0)
            {
                return Ret;
            }
            // Applied only while the port is closed; on an open port it returns false and the
            // timeout stays as it was.
            if(!m_SP.IsOpen)
            {
                m_SP.ReadTimeout = time;
                Ret = true;
            }           
            return Ret;
        }

        /// <summary>
        /// 设置串口发送数据的写超时
        /// </summary>
        /// <param name="time">超时时间</param>
        /// <returns>true:表示成功 false:表示失败</returns>
        public bool SetWriteTimeout(int time)
        {
            bool Ret = false;
            if (time<0)
            {
                return Ret;
            }
            // Same rules as SetReadTimeout: a negative value or an open port returns false.
            if(!m_SP.IsOpen)
            {
                m_SP.WriteTimeout = time;
                Ret = true;
            }            
            return Ret;
        }

        /// <summary>
        /// 串口发送数据
        /// </summary>
        /// <param name="data">要发送的数据,字节数组</param>
        /// <returns>true:表示成功 false:表示失败</returns>
        public bool WritePort(byte[] data)
        {
            bool Ret = false; 
            try
            {
                // Only a write timeout becomes false; other exceptions, such as
                // InvalidOperationException on a closed port, reach the caller.
                m_SP.Write(data, 0, data.Length);               
                Ret = true;
            }
            catch (TimeoutException)
            {/*没有处理*/}
            return Ret;
        }
        #endregion

        #region Protected methods.

        /// <summary>
        /// 串口接收到的数据。以字节数组方式返回。（实际一次读取512字节）
        /// </summary>
        /// <returns>读取到的数据（读取512字节）</returns>
        protected byte[] ReadByte()
        {
            // A new zeroed buffer on each call; Read may return fewer than 512 bytes, leaving the
            // rest zero.
            byte[] ReadBuffer = new byte[512];

            try
            {
                m_SP.Read(ReadBuffer, 0, 512);
            }
            catch (TimeoutException)
            { /*没有处理*/
                // A read timeout returns null, which SendPort reports as
                // ERR_COMMRECEIVEDATAFAILED.
                return null;
            }

            return ReadBuffer;
        }

        /// <summary>
        /// 清除串口的缓冲区。
        /// 包括发送缓冲区和接收缓冲区
        /// </summary>
        protected void Clear()
        {
            try
            {
                // Discards both buffers only when the port is open; a failure is rethrown as a
                // plain Exception carrying the original text.
                if (m_SP.IsOpen)
                {
                    m_SP.DiscardInBuffer();
                    m_SP.DiscardOutBuffer();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Closes and disposes the shared static port, so disposing any one instance affects
            // all of them.
            if (m_SP != null)
            {
                m_SP.Close();
                m_SP.Dispose();
            }
        }

        #endregion
    }
}
