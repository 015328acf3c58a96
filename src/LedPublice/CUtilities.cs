/*
 * Static helpers: XML load and save through XmlSerializer, AES string encryption with Base64
 * output, a pair that frames JSON with a four-digit length prefix, a whitespace test, and a
 * SendMessage wrapper that passes a string. The helpers do not depend on one another, and most
 * catch their errors and turn them into return values.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace LedPublice
{
    public static class CUtilities
    {
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        #region LoadFromXml
        /// <summary>
        /// 加载XML文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="type">返回对应的类型对象 注意：放回类型的时候需要强制转换</param>
        /// <returns>加载成功 返回对应类型对象 加载失败返回false</returns>
        public static object LoadFromXml(string path, Type type)
        {
            object obj = null;
            System.IO.FileStream fs = null;
            try
            {
                fs = new System.IO.FileStream(path, System.IO.FileMode.Open);
                System.Xml.Serialization.XmlSerializer xs =
                    new System.Xml.Serialization.XmlSerializer(type);
                obj = xs.Deserialize(fs);
            }
            catch (Exception)
            {
                // Failure returns a boxed false rather than null, so callers must check the type
                // before casting.
                obj = false;//加载文件失败
            }
            finally
            {
                // Closing in finally releases the file whether or not deserialization threw.
                if (fs != null)
                    fs.Close();
            }

            return obj;
        }
        #endregion

        #region SaveToXml
        /// <summary>
        /// 把对象转换成XML文件
        /// </summary>
        /// <param name="path">XML文件保存路径</param>
        /// <param name="obj">转换的对象</param>
        /// <returns>成功或失败</returns>
        public static bool SaveToXml(string path, object obj)
        {
            bool ret = false;
            System.IO.StreamWriter sw = null;
            try
            {
                // StreamWriter creates or overwrites the file; any failure, including a null obj,
                // returns false.
                sw = new System.IO.StreamWriter(path);
                System.Xml.Serialization.XmlSerializer xs =
                    new System.Xml.Serialization.XmlSerializer(obj.GetType());
                xs.Serialize(sw, obj);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;//保存文件失败
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }

            return ret;
        }
        #endregion

        #region AES 加解密字符串
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input returns null instead of ciphertext.
            if (String.IsNullOrEmpty(str))return null;
            Byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(str);

            // The key is the UTF-8 bytes of the string, which must come to 16, 24 or 32 bytes or
            // setting Key throws; ECB mode encrypts each 16-byte block on its own, and PKCS7 pads
            // the last one.
            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateEncryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            // A 5-byte input padded to one 16-byte block comes out as 24 Base64 characters.
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string AesDecrypt(string str, string key)
        {
            if (String.IsNullOrEmpty(str)) return null;
            // FromBase64String throws FormatException on invalid text, and nothing here catches
            // it.
            Byte[] toDecryptArray = Convert.FromBase64String(str);

            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return System.Text.Encoding.UTF8.GetString(resultArray);
        }
        #endregion

        #region json 缓冲区和结构体之间转换
        /// <summary>
        /// 把json数据转换成数据包
        /// </summary>
        /// <param name="strJson">json数据</param>
        /// <returns></returns>
        public static byte[] Json2Packet(string strJson)
        {
            try
            {
                // An empty string returns null, while a null string throws inside the try and
                // returns an empty array.
                if (strJson.Length == 0) return null;
                //得到json数据长度 加上 表示长度的4字节（字符形式）
                byte[] jsonBuffer = Encoding.UTF8.GetBytes(strJson);
                byte[] packet = new byte[(jsonBuffer.Length + 4)];
                //依次拷贝到发送包
                byte[] lenBuffer = Encoding.UTF8.GetBytes(jsonBuffer.Length.ToString("D4"));
                Array.Copy(lenBuffer, 0, packet, 0, 4);
                Array.Copy(jsonBuffer, 0, packet, 4, jsonBuffer.Length);
                return packet;
            }
            catch (Exception )
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// 把数据包转换成json
        /// </summary>
        /// <param name="byPackt"></param>
        /// <returns></returns>
        public static string Packet2Json(byte[] byPackt,int nLenth)
        {
            try
            {                
                // The four-digit prefix must equal nLenth minus 4; a mismatch returns an empty
                // string, and a non-numeric prefix or a short buffer ends in the catch, also
                // empty.
                string strLen = Encoding.UTF8.GetString(byPackt, 0, 4);
                if(System.Convert.ToInt32(strLen) != (nLenth -4))
                    return "";
                return Encoding.UTF8.GetString(byPackt, 4, (nLenth - 4));
            }
            catch (Exception )
            {                
                return string.Empty;
            }
        }
        #endregion

        #region 判断字符串是否为空格
        
        /// <summary>
        /// 判断字符串是否为空格
        /// </summary>
        /// <param name="_str">要判断的字符串</param>
        /// <returns>true则是空格</returns>
        public static bool StringIsSpace(string _str)
        {
            // Throws NullReferenceException on null; true for empty or whitespace-only strings.
            if(_str.Trim()== string.Empty)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region SendMessage 发送字符串
        public static IntPtr SendMessageEx(IntPtr hWnd, int msg, int wParam, string lParam)
        {
            // The string is copied to unmanaged ANSI memory and freed once SendMessage returns;
            // SendMessage waits until the target window has handled the message, so the pointer
            // stays valid while it is read.
            IntPtr gch = Marshal.StringToHGlobalAnsi(lParam);
            IntPtr ret = SendMessage(hWnd, msg, (IntPtr)wParam, gch);
            Marshal.FreeHGlobal(gch);
            return ret;

        }
        #endregion
    }
}
