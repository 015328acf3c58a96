/*
 * Unit tests for helpers in CFunctionInterface and CUtilities: IP checking, XML save and load, an
 * AES round trip, length-prefixed JSON packets and the SendMessageEx wrapper. Each test checks a
 * round trip or a boundary case.
 */
using System;
using System.IO;
using System.Text;
using Led_NeiMa_Program;
using LedPublice;
using Xunit;

namespace Led_NeiMa_Program.Tests
{
    /// <summary>
    /// IP 判断和 CUtilities 的辅助功能
    /// </summary>
    public class UtilitiesTests
    {
        #region IP
        [Fact]
        public void IsIPAcceptsOnlyDottedQuadsInRange()
        {
            // Surrounding spaces are accepted, while an octet of 256 and a blank string are not.
            Assert.True(CFunctionInterface.IsIP(" 192.168.1.10 "));
            Assert.False(CFunctionInterface.IsIP("192.168.1.256"));
            Assert.False(CFunctionInterface.IsIP("   "));
        }
        #endregion

        #region XML
        [Fact]
        public void XmlSaveThenLoadGivesValuesBack()
        {
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            CLedInfo info = new CLedInfo();
            info.nLedType = 4;
            info.nLedWidth = 128;
            info.nSaveType = 2;
            try
            {
                Assert.True(CUtilities.SaveToXml(strPath, info));
                CLedInfo loaded = (CLedInfo)CUtilities.LoadFromXml(strPath, typeof(CLedInfo));
                Assert.Equal(4, loaded.nLedType);
                Assert.Equal(128, loaded.nLedWidth);
                Assert.Equal(2, loaded.nSaveType);
            }
            finally
            {
                File.Delete(strPath);
            }
            // Once the file has been deleted, LoadFromXml returns false instead of an object.
            Assert.Equal(false, CUtilities.LoadFromXml(strPath, typeof(CLedInfo)));
        }
        #endregion

        #region AES
        [Fact]
        public void AesDecryptGivesTextBack()
        {
            // The same 16-character key must be given to both AesEncrypt and AesDecrypt.
            string strKey = "0123456789abcdef";
            string strSecret = CUtilities.AesEncrypt("内码 text", strKey);

            Assert.NotEqual("内码 text", strSecret);
            Assert.Equal("内码 text", CUtilities.AesDecrypt(strSecret, strKey));
        }
        #endregion

        #region json
        [Fact]
        public void JsonPacketRoundTripAndLengthMismatch()
        {
            string strJson = "{\"nLedType\":3}";
            byte[] packet = CUtilities.Json2Packet(strJson);

            // The first four bytes are the JSON length in four decimal digits: {"nLedType":3} is
            // 14 characters long, giving "0014".
            Assert.Equal("0014", Encoding.UTF8.GetString(packet, 0, 4));
            Assert.Equal(strJson, CUtilities.Packet2Json(packet, packet.Length));
            // A length one short of the packet makes Packet2Json return an empty string.
            Assert.Equal("", CUtilities.Packet2Json(packet, packet.Length - 1));
        }
        #endregion

        #region SendMessage
        [Fact]
        public void SendMessageExPassesTextToWindow()
        {
            // 本机上经由 stubs/user32 的替身 它返回收到的文字的字节数
            IntPtr ret = CUtilities.SendMessageEx(new IntPtr(0x1234), 0x000C, 0, "hello");

            // A return of 5 shows that the whole of "hello" was passed on.
            Assert.Equal(5, ret.ToInt32());
        }
        #endregion
    }
}
