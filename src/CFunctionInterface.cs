using System;
using LedPublice;

namespace Led_NeiMa_Program
{
    /// <summary>
    /// 用来定义上层函数向下层获得的函数接口
    /// </summary>
    public class CFunctionInterface
    {
        #region Get Equipment status
        /// <summary>
        /// 成功
        /// </summary>
        public const int _OK  = 0;
        /// <summary>
        /// 打开串口失败
        /// </summary>
        public const int ERR_COMMOPENFAILED    =  -30;
        /// <summary>
        /// 串口数据发送失败
        /// </summary>
        public const int ERR_COMMSENDDATAFAILED = -33;
        /// <summary>
        /// 串口数据接收失败
        /// </summary>
        public const int ERR_COMMRECEIVEDATAFAILED= -34;
        /// <summary>
        /// 连接网络失败
        /// </summary>
        public const int ERR_CONNECTFAIL        = -100;
        /// <summary>
        /// 网络发送数据失败
        /// </summary>
        public const int ERR_SENDDATAFAIL       = -101;
        /// <summary>
        /// 网络接收数据失败
        /// </summary>
        public const int ERR_REVDATAFAIL	    = -102;
        /// <summary>
        /// 一切未知错误
        /// </summary>
        public const int ERR_OTHER              = -1000;
        #endregion

        #region 判断ip格式是否正确

        /// <summary>
        /// 判断字符串是否为空格
        /// </summary>
        /// <param name="_str">要判断的字符串</param>
        /// <returns>true则是空格</returns>
        public static bool StringIsSpace(
            string _str)
        {
            // _str must not be null, since Trim is called on it directly. An empty string or one
            // made only of whitespace counts as space.
            if (_str.Trim() == String.Empty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断IP格式是否正确
        /// </summary>
        /// <param name="ip">ip地址</param>
        /// <returns>true:正确 false:错误</returns>
        public static bool IsIP(string ip)
        {
            if (StringIsSpace(ip))
            {
                return false;
            }
            ip = ip.Trim();
            string rgip = @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$";
            return RegexHelper.IsMatch(ip, rgip);
        }
        #endregion
    }
}
