/*
 * Plain holder for a communication type index, serial port and baud indexes, and an IP address
 * string.
 */
namespace Led_NeiMa_Program
{
    public class CLedComunication
    {
        public int nCommunicateType;
        //串口参数
        public int nSerialPortIndex;
        public int nBaudIndex;
        //以太网参数
        public string strIp;
    }
}
