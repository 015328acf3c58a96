/*
 * Turns a CSoftParameter into byte packets for the screen. GenNeiMaProgram joins a screen header
 * from AddLedBasic with a program block from AddProgram, which appends one AddArea block per area;
 * GenNeiMaRefresh instead builds a GB2312 command string. GetNeiMaProgramPacket and
 * GetNeiMaRefreshPacket cut either payload into 512-byte chunks, each wrapped in a 20-byte header
 * and a 4-byte trailer. Length fields are first written as zero placeholders and patched once the
 * block's final size is known. For screen type 3, area text is also split into pages by
 * SplitPages, sized from the font and the area dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Led_NeiMa_Program
{
    public class CNeiMaDataMethod
    {
        /// <summary>
        /// Five public limits; the largest, 32, equals the number of areas CSoftParameter
        /// preallocates.
        /// </summary>
        public static int[]     _NeiMaMaxNum = new int[] { 8, 8, 8, 32, 16 };
        /// <summary>
        /// Colours as 24-bit values picked by nFontColorIndex for screen types other than 3;
        /// AddArea uses only the three low bytes, and an index outside 0 to 6 throws.
        /// </summary>
        private static uint[]   _FontColor = new uint[] { 0xff, 0xff00, 0xff0000, 0xffff, 0xffff00, 0xff00ff, 0xffffff };
        /// <summary>
        /// Style codes written per area, picked by nStyleIndex, so valid indexes are 0 to 9.
        /// </summary>
        private static byte[]   _StyleValue = new byte[] { 1, 2, 4, 3, 5, 94, 95, 97, 96, 6 };
        /// <summary>
        /// Font sizes in pixels picked by nFontSizeIndex (0 to 4); SplitPages treats half of the
        /// value as the width of one single-byte character.
        /// </summary>
        private static byte[]   _FontSize = new byte[] { 16,24,32,48,64 };
        /// <summary>
        /// Style characters for the refresh command, indexed by nStyleIndex like _StyleValue, ten
        /// entries each.
        /// </summary>
        private static char[]   _RefreshStyle = new char[] { '0', '3', ':', '8', '5', '7', '4', '2', ';','6' };
        /// <summary>
        /// Colour characters for the refresh command, indexed by nFontColorIndex like _FontColor,
        /// seven entries each.
        /// </summary>
        private static char[]   _RefreshColor = new char[] { ':', ';', '>', '<', '?', '=', '@' };
        /// <summary>
        /// 注册代码页编码 gb2312 需要
        /// </summary>
        static CNeiMaDataMethod()
        {
            // Runs once before the class is first used, so every GetEncoding("gb2312") call in
            // AddArea and GenNeiMaRefresh can find the code page on .NET Core and later.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        #region 生成内码节目
        /// <summary>
        /// 生成内码发送包 由于每块lED支持的最大包为512 ，因此当需要发送的内码数据长度大于512字节时，
        /// 需要分拆成多个数据包
        /// </summary>
        /// <param name="_soft"></param>
        /// <returns></returns>
        public List<byte[]> GetNeiMaProgramPacket(CSoftParameter _soft)
        {
            // The whole payload is built first because every packet carries the total length as
            // well as its own chunk.
            byte[] byNeiMaData = GenNeiMaProgram(_soft);
            // Ceiling division: 1100 bytes gives 2 full chunks plus 76 left over, so 3 packets;
            // exactly 1024 gives 2; an empty payload gives no packets and an empty list.
            int nPacketNum = byNeiMaData.Length / 512;
            if (byNeiMaData.Length % 512 != 0)
            {
                nPacketNum++;
            }
            List<byte[]> ret = new List<byte[]>();
            for (int i = 0; i < nPacketNum; i++)
            {
                List<byte> byValue = new List<byte>();
                // Fixed header: 55 AA, two frame-sequence bytes, the device index, 01 00, the
                // command byte and two zero bytes, then page index, total length and chunk length,
                // 20 bytes in all.
                byValue.Add(0x55);
                byValue.Add(0xAA);
                byValue.Add(0x00); //帧序列号
                byValue.Add(0x00);
                // Convert.ToByte throws OverflowException when the device index is negative or
                // above 255.
                byValue.Add(Convert.ToByte(_soft.m_nLedIndex));     // 设备略号
                byValue.Add(0x01);  //表示两帧相连
                byValue.Add(0x00);  
                byValue.Add(0xda);  //表示这个是固定命令 内码
                byValue.Add(0x00);
                byValue.Add(0x00);
                // BitConverter writes in host byte order, so these fields go low byte first on
                // little-endian machines.
                byte[] bySendPage = BitConverter.GetBytes(i); //页数信息总共4字节  当前是第几页
                byValue.Add(bySendPage[0]);
                byValue.Add(bySendPage[1]);
                byValue.Add(bySendPage[2]);
                byValue.Add(bySendPage[3]);
                bySendPage = BitConverter.GetBytes(byNeiMaData.Length);
                byValue.Add(bySendPage[0]);// 内码数据长度信息
                byValue.Add(bySendPage[1]);
                byValue.Add(bySendPage[2]);
                byValue.Add(bySendPage[3]);
                int numLen = 0;
                // Every chunk but the last is 512 bytes; the last takes the remainder, and a
                // remainder of 0 means the payload filled it exactly.
                if (i < nPacketNum - 1)
                {
                    numLen = 512;
                }
                else
                {
                    numLen = byNeiMaData.Length % 512;
                    if (numLen == 0)
                    {
                        numLen = 512;
                    }
                }
                // Only the two low bytes are sent, which is enough because a chunk never exceeds
                // 512 bytes.
                bySendPage = BitConverter.GetBytes(numLen);
                byValue.Add(bySendPage[0]);
                byValue.Add(bySendPage[1]);
                byte[] thisPackage = new byte[numLen];
                Array.Copy(byNeiMaData, 512 * i, thisPackage, 0, numLen);
                byValue.AddRange(thisPackage);  // 加载内码数据
                // Trailer 00 00 0D 0A, so each packet is its chunk length plus 24 bytes, at most
                // 536.
                byValue.Add(0x00);
                byValue.Add(0x00);
                byValue.Add(0x0d);  //  b==表示这个差值是固定尾部
                byValue.Add(0x0a);
                ret.Add(byValue.ToArray());
            }

            return ret;
        }

        /// <summary>
        /// 生成内码刷新包
        /// </summary>
        /// <param name="_soft"></param>
        /// <returns></returns>
        public List<byte[]> GetNeiMaRefreshPacket(CSoftParameter _soft)
        {
            // Same framing as GetNeiMaProgramPacket; only the command byte differs (D9 instead of
            // DA) and the payload comes from GenNeiMaRefresh.
            byte[] byNeiMaData = GenNeiMaRefresh(_soft);
            int nPacketNum = byNeiMaData.Length / 512;
            if (byNeiMaData.Length % 512 != 0)
            {
                nPacketNum++;
            }
            List<byte[]> ret = new List<byte[]>();
            for (int i = 0; i < nPacketNum; i++)
            {
                List<byte> byValue = new List<byte>();
                byValue.Add(0x55);
                byValue.Add(0xAA);
                byValue.Add(0x00); //帧序列号
                byValue.Add(0x00);
                byValue.Add(Convert.ToByte(_soft.m_nLedIndex));     // 设备略号
                byValue.Add(0x01);  //表示两帧相连
                byValue.Add(0x00);  
                byValue.Add(0xd9);  //表示这个是固定命令 内码刷新
                byValue.Add(0x00);
                byValue.Add(0x00);
                byte[] bySendPage = BitConverter.GetBytes(i); //页数信息总共4字节  当前是第几页
                byValue.Add(bySendPage[0]);
                byValue.Add(bySendPage[1]);
                byValue.Add(bySendPage[2]);
                byValue.Add(bySendPage[3]);
                bySendPage = BitConverter.GetBytes(byNeiMaData.Length);
                byValue.Add(bySendPage[0]);// 内码数据长度信息
                byValue.Add(bySendPage[1]);
                byValue.Add(bySendPage[2]);
                byValue.Add(bySendPage[3]);
                int numLen = 0;
                if (i < nPacketNum - 1)
                {
                    numLen = 512;
                }
                else
                {
                    numLen = byNeiMaData.Length % 512;
                    if (numLen == 0)
                    {
                        numLen = 512;
                    }
                }
                bySendPage = BitConverter.GetBytes(numLen);
                byValue.Add(bySendPage[0]);
                byValue.Add(bySendPage[1]);
                byte[] thisPackage = new byte[numLen];
                Array.Copy(byNeiMaData, 512 * i, thisPackage, 0, numLen);
                byValue.AddRange(thisPackage);  // 加载内码数据  
                byValue.Add(0x00);
                byValue.Add(0x00);
                byValue.Add(0x0d);  //  b==表示这个差值是固定尾部
                byValue.Add(0x0a);
                ret.Add(byValue.ToArray());
            }

            return ret;
        }

        /// <summary>
        ///  生成内码数据，此数据不包含数据包头部数据信息
        /// </summary>
        /// <param name="_soft"></param>
        /// <returns></returns>
        private byte[] GenNeiMaProgram(CSoftParameter _soft)
        {
            // The payload is the screen header followed by the program block; neither contains the
            // packet framing.
            List<byte> Values = new List<byte>();
            Values.AddRange(AddLedBasic(_soft));
            Values.AddRange(AddProgram(_soft));
            // For type 3 the header from AddLedBasic has four zero bytes at offsets 32 to 35
            // (after 16 zeros, 4 size bytes, 4 settings bytes and 8 zeros), and they receive the
            // total payload length.
            if (3 == _soft.m_cLedInfo.nLedType)
            {
                byte[] value = Values.ToArray();
                byte[] nLen = BitConverter.GetBytes(value.Length);
                value[32] = nLen[0];
                value[33] = nLen[1];
                value[34] = nLen[2];
                value[35] = nLen[3];
                return value;
            }
            return Values.ToArray();
        }


        /// <summary>
        /// 加载底层参数
        /// </summary>
        /// <param name="_soft"></param>
        /// <returns></returns>
        private byte[] AddLedBasic(CSoftParameter _soft)
        {
            // Sixteen leading zero bytes, then width and height as their two low bytes each, then
            // the colour type plus one.
            List<byte> Value = new List<byte>();
            for (int i = 0; i < 16 ; i++)
            {
                Value.Add(0x00);
            }
            byte[] nWidth = BitConverter.GetBytes(_soft.m_cLedInfo.nLedWidth);
            Value.Add(nWidth[0]);
            Value.Add(nWidth[1]);
            byte[] nHeight = BitConverter.GetBytes(_soft.m_cLedInfo.nLedHeight);
            Value.Add(nHeight[0]);
            Value.Add(nHeight[1]);
            Value.Add(Convert.ToByte(_soft.m_cLedInfo.nColorType+1));
            // The type 3 header is 44 bytes: grey level plus one, 01, a save byte (2 when
            // nSaveType is 0, otherwise 3), then 20 zero bytes whose middle four GenNeiMaProgram
            // patches later.
            if (3 == _soft.m_cLedInfo.nLedType) // 二代巴士
            {
                Value.Add(Convert.ToByte(_soft.m_cLedInfo.nGrayLevel+1));
                Value.Add(0x01);
                Value.Add(Convert.ToByte((0 == _soft.m_cLedInfo.nSaveType)?2:3));
                for (int j = 0; j < 8; j++)
                {
                    Value.Add(0x00);
                }
                Value.Add(0);  
                Value.Add(0);
                Value.Add(0);
                Value.Add(0);
                for (int j = 0; j < 8; j++)
                {
                    Value.Add(0x00);
                }

            }
            else
            {
                Value.Add(0x01); // 控制类型，固定 用于保存系统信息使用
                // Other types give a 30-byte header; only type 4 carries nSaveType, and
                // Convert.ToByte throws if it lies outside 0 to 255.
                if (4 == _soft.m_cLedInfo.nLedType) // 三代巴士
                {
                    Value.Add(0x00);
                    Value.Add(Convert.ToByte(_soft.m_cLedInfo.nSaveType));
                }
                else
                {
                    Value.Add(0x00);
                    Value.Add(0x00); 
                }
                for (int j = 0; j < 6; j++)
                {
                    Value.Add(0x00);
                }

            }
            return Value.ToArray();
        }

        /// <summary>
        /// 加载内码节目
        /// </summary>
        /// <param name="_soft"></param>
        /// <returns></returns>
        private byte[] AddProgram(CSoftParameter _soft)
        {
            List<byte> Value = new List<byte>();
            // The program block starts with a flag byte: for type 3 it is 0x80 when the save type
            // is nonzero, otherwise 0.
            if (3 == _soft.m_cLedInfo.nLedType)
            {
                if (_soft.m_cLedInfo.nSaveType == 0)
                {
                    Value.Add(0x00);
                }
                else
                {
                    Value.Add(0x80);
                }

            }
            else
            {
                Value.Add(0x00);
            }

            Value.Add(0x00); // 固定长度，占位用
            Value.Add(0x00);
            Value.Add(0x00);
            Value.Add(0x00);
            if (3 == _soft.m_cLedInfo.nLedType)
            {
                Value.Add(0x02); // 高速巴士三代现在采用新的内码数据类型
            }
            // Area count byte; Convert.ToByte throws above 255.
            Value.Add(Convert.ToByte(_soft.m_nNeiMaNum)); // 区域数总数
            Value.Add(0x00); 
            Value.Add(0x00);
            Value.Add(0x01); //自动循环次数，这个数据实际上貌似没用上 
            for (int j = 0; j < 16; j++)
            {
                Value.Add(0x00); 
            }
            // Areas are taken from the start of the list until m_nNeiMaNum have been written or
            // the list ends; the limit is checked after each add, so a count of 0 or less still
            // writes the first area.
            int nAreaIndex = 0;
            foreach (CNeiMaArea _area in _soft.listNeiMaArea)
            {
                Value.AddRange(AddArea(_soft.m_cLedInfo, _area, nAreaIndex++));
                if (nAreaIndex >= _soft.m_nNeiMaNum)
                {
                    break;
                }
            }
            byte[] ret = Value.ToArray();
            // Bytes 1 to 4 receive the length of the whole block including every area, which is
            // why the areas are appended before patching.
            byte[] nLen = BitConverter.GetBytes(ret.Length);
            ret[1] = nLen[0];
            ret[2] = nLen[1];
            ret[3] = nLen[2];
            ret[4] = nLen[3];
            return ret;
        }
        /// <summary>
        /// 添加区域信息到程序中
        /// </summary>
        /// <param name="_ledInfo"></param>
        /// <param name="_area"></param>
        /// <param name="nAreaId"></param>
        /// <returns></returns>
        private byte[] AddArea(CLedInfo _ledInfo,CNeiMaArea _area,int nAreaId)
        {
            // Each area block begins with a byte and four length placeholder bytes patched at the
            // end; type 3 puts the area's ordinal id first and adds a longer fixed prefix.
            List<byte> Value = new List<byte>();
            if (3 == _ledInfo.nLedType)
            {
                Value.Add(Convert.ToByte(nAreaId)); // 高速巴士三代 里面有一个id的概念
                Value.Add(0x00); // 固定长度，占位用
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0xE5);//conpont type
                Value.Add(0x01);
                Value.Add(0x01);
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0x00);
            }
            else
            {
                Value.Add(0x01); // 区域类型，所有区域这个值都为1
                Value.Add(0x00); // 固定长度，占位用
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0x00);
                Value.Add(0x0E); // conpont type
            }
            // Corners as two low bytes each: start x and y, then inclusive end x and y, so x 0
            // with width 32 gives an end x of 31.
            byte[]  btValue = BitConverter.GetBytes(_area.nX);
            Value.Add(btValue[0]);
            Value.Add(btValue[1]);
            btValue = BitConverter.GetBytes(_area.nY);
            Value.Add(btValue[0]);
            Value.Add(btValue[1]);
            btValue = BitConverter.GetBytes(_area.nX + _area.nWidth - 1);
            Value.Add(btValue[0]);
            Value.Add(btValue[1]);
            btValue = BitConverter.GetBytes(_area.nY + _area.nHeight - 1);
            Value.Add(btValue[0]);
            Value.Add(btValue[1]);
            // 加载字数
            byte[] btTxt = System.Text.Encoding.GetEncoding("gb2312").GetBytes(_area.strText);
            // The text was encoded as GB2312, one byte per ASCII character and two per Chinese
            // character; SplitPages and every length field count these bytes, not characters.
            if (3 == _ledInfo.nLedType)
            {
                for (int j = 0; j < 12; j++)
                {
                    Value.Add(0x00);
                }
                // Type 3 text component: marker 02, four-byte component length, 0E, page count,
                // font width and height, colour index, 03, twelve zero bytes, then one 20-byte
                // entry per page and the raw text.
                Value.Add(0x02);
                // 这里要拆分
                List<int> posList = SplitPages(
                    btTxt, btTxt.Length,
                    _FontSize[_area.nFontSizeIndex], 
                    _area.nWidth, 
                    _area.nHeight);
                // 24 header bytes, 20 per page, plus the text: a 4-byte text on one page gives 24
                // + 20 + 4 = 48; an empty text yields no pages and 24.
                int conpont_lenth = 24 + (20*posList.Count)  + btTxt.Length;
                btValue = BitConverter.GetBytes(conpont_lenth);
                Value.Add(btValue[0]);
                Value.Add(btValue[1]);
                Value.Add(btValue[2]);
                Value.Add(btValue[3]);
                Value.Add(0x0E);
                btValue = BitConverter.GetBytes(posList.Count);
                Value.Add(btValue[0]);
                Value.Add(btValue[1]);
                Value.Add(_FontSize[_area.nFontSizeIndex]);
                Value.Add(_FontSize[_area.nFontSizeIndex]);
                Value.Add(Convert.ToByte(_area.nFontColorIndex));
                Value.Add(0x03); // gbk 内码类型
                for (int j = 4; j < 16; j++)
                {
                    Value.Add(0x00);
                }
                // Every page entry repeats the same style, speed, pause time and area size; only
                // the page's byte length from SplitPages differs.
                for (int j = 0; j < posList.Count; j++)
                {
                    Value.Add(_StyleValue[_area.nStyleIndex]);
                    Value.Add(0);
                    Value.Add(Convert.ToByte(_area.nSpeed));
                    Value.Add(0);
                    btValue = BitConverter.GetBytes(_area.nPasueTime);
                    Value.Add(btValue[0]);
                    Value.Add(btValue[1]);
                    Value.Add(0);
                    Value.Add(0);
                    Value.Add(0);
                    Value.Add(0);
                    btValue = BitConverter.GetBytes(_area.nWidth - 1);
                    Value.Add(btValue[0]);
                    Value.Add(btValue[1]);
                    btValue = BitConverter.GetBytes(_area.nHeight - 1);
                    Value.Add(btValue[0]);
                    Value.Add(btValue[1]);
                    Value.Add(0x01);
                    Value.Add(0x00);
                    btValue = BitConverter.GetBytes(posList[j]);
                    Value.Add(btValue[0]);
                    Value.Add(btValue[1]);
                    Value.Add(0);
                    Value.Add(0);
                }
                Value.AddRange(btTxt);
            }
            else
            {
                // Other types look the colour up as a 24-bit value, and type 2 sends its three low
                // bytes unchanged.
                btValue = BitConverter.GetBytes(_FontColor[_area.nFontColorIndex]);
                if (2 == _ledInfo.nLedType)
                {
                    Value.Add(btValue[0]);
                    Value.Add(btValue[1]);
                    Value.Add(btValue[2]);
                }
                else
                {
                    // Remaining types keep one bit per colour byte above 128: 0xffff gives bytes
                    // ff, ff, 00 and so 0x03, then two zero bytes keep the field three bytes wide.
                    byte byColor = 0x00;
                    if (btValue[0] > 128)
                    {
                        byColor |= 0x01;
                    }
                    if (btValue[1] > 128)
                    {
                        byColor |=0x02;
                    }
                    if (btValue[2] > 128)
                    {
                        byColor |= 0x04;
                    }
                    Value.Add(byColor);
                    Value.Add(0x00);
                    Value.Add(0x00);
                }
                // Then the style code, speed, two-byte pause time, font size, four-byte text
                // length and the text itself.
                Value.Add(_StyleValue[_area.nStyleIndex]);
                Value.Add(Convert.ToByte(_area.nSpeed));
                btValue = BitConverter.GetBytes(_area.nPasueTime);
                Value.Add(btValue[0]);
                Value.Add(btValue[1]);
                Value.Add(_FontSize[_area.nFontSizeIndex]);
                btValue = BitConverter.GetBytes(btTxt.Length);
                Value.Add(btValue[0]);
                Value.Add(btValue[1]);
                Value.Add(btValue[2]);
                Value.Add(btValue[3]);
                Value.AddRange(btTxt);
            }
            // 加载程序长度 也就是本次program 中 该area的长度
            byte[] byret = Value.ToArray();
            // Patches bytes 1 to 4 with this area block's own length, counted from its first byte.
            btValue = BitConverter.GetBytes(byret.Length);
            byret[1] = btValue[0];
            byret[2] = btValue[1];
            byret[3] = btValue[2];
            byret[4] = btValue[3];
            return byret;
        }
        #endregion

        #region 生成内码刷新包内码
        /// <summary>
        /// Builds the refresh payload as one string: for each of the first m_nNeiMaNum areas with
        /// non-empty text, "%disp", a character for the area number, colour and style characters,
        /// then the text. Area 0 with colour index 0, style index 0 and text AB gives %disp0:0AB.
        /// The number character is 48 plus the index, so indexes above 9 continue into ASCII
        /// punctuation such as ':'. A count larger than the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        byte[] GenNeiMaRefresh(CSoftParameter _soft)
        {
            StringBuilder sbText= new StringBuilder();
            for (int i = 0; i < _soft.m_nNeiMaNum; i++)
            {
                if(_soft.listNeiMaArea[i].strText != string.Empty)
                {
                    String strThisAreaText = "%disp";
                    strThisAreaText += (char)(48 + i);
                    strThisAreaText += _RefreshColor[_soft.listNeiMaArea[i].nFontColorIndex];
                    strThisAreaText += _RefreshStyle[_soft.listNeiMaArea[i].nStyleIndex];
                    strThisAreaText += _soft.listNeiMaArea[i].strText;
                    sbText.Append(strThisAreaText);
                }
            }
            // When every text is empty the result is an empty array, and GetNeiMaRefreshPacket
            // then returns no packets.
            return System.Text.Encoding.GetEncoding("gb2312").GetBytes(sbText.ToString());
        }
        #endregion
        // 拆分页, byContent==原文本, WordSize==字符大小==16/24/32/48/64, WordSpace==字符之间水平距离, LineSpace==行之间垂直距离
        private List<int> SplitPages(byte[] byContent, int TxtSize, int WordSize, int nWidth,int nHeight, int WordSpace = 0, int LineSpace = 0)
        {
            // Walks the GB2312 bytes and returns the byte length of each page, a page being as
            // many lines as fit in the area height. Columns count half-width units: a single-byte
            // character takes one, a double-byte character two. An empty text gives an empty list.
            int nCompointLen = 0;
            // 一行显示的字符数
            int WordsPerLine = nWidth / (WordSize / 2 + WordSpace);

            // Width 32 with a 16-pixel font gives 32 / 8 = 4 columns; an area narrower than one
            // column still gets 1.
            if( WordsPerLine == 0 )
            {
                WordsPerLine = 1;
            }
            int nCurrentLineLen = 0;

            // 页数
            int nLinesPerPage = nHeight / (WordSize + LineSpace);
            // Height 16 with a 16-pixel font gives one line per page; an area shorter than one
            // line still gets 1.
            if (nLinesPerPage == 0)
            {
                nLinesPerPage = 1;
            }

            // Lines start at 1; whenever a line ends on the last line of a page, the bytes
            // gathered so far become a page and counting restarts.
            int nCurrentLines = 1;
            int chinese_flag = 0;               // 内码包括英文 ，显示时会出现一行的首位单词被前面一行最后一个单词分割的情况出现，为了避免这种情况需要对断字进行处理
            int nLetterLen   = 0;
            List<int> posList = new List<int>();
            for (int a = 0; a < TxtSize; a++)
            {
                if (byContent[a] < 128)     // 高速公路内码读出时这些128以下的值是当空格处理的
                {
                    // CR counts as two bytes, the loop skips the byte after it, and it always ends
                    // the current line.
                    if (byContent[a] == 0x0d) // 回车换行
                    {
                        nCompointLen += 2;
                        if (nCurrentLines == nLinesPerPage)	
                        {
                            posList.Add(nCompointLen);
                            nCompointLen = 0;
                            nCurrentLines = 1;
                        }
                        else
                        {
                            nCurrentLines ++;
                        }
                        a++;
                        nCurrentLineLen = 0;
                    }
                    else
                    {
                        // Word-wrap check for a single-byte run after a double-byte character: if
                        // the rest of the text would not fit on the line, the run is measured up
                        // to the next space or control byte, listed bracket or punctuation byte,
                        // or double-byte character.
                        if (chinese_flag == 1)   // 如果前面一个字符是汉字，码值小于128的，而且是字母数字符号的，那么这里就需要做断词判断
                        {       // 这里是 ：~&@#&**()_+|=-|}*.,?!*;/特殊字符  
                            if (nCurrentLineLen + TxtSize - (a + 1) > WordsPerLine) // 如果剩余的行数还不够放一个汉字的话,需要判断后面的单词是否会超范围了
                            {
                                for (int tmp = a; tmp < TxtSize; tmp++)
                                {
                                    if (byContent[tmp] < 33 || byContent[tmp] == 41 || byContent[tmp] == 63
                                        || byContent[tmp] == 91 || byContent[tmp] == 93 || byContent[tmp] == 123
                                        || byContent[tmp] == 124 || byContent[tmp] == 125 || byContent[tmp] >= 128)
                                    {                                           // 遇到空格{ 49(|) 124 125(}) 中文可以认为是一个结束
                                        break;
                                    }
                                    nLetterLen++;
                                }
                                // If the run would overflow, the line ends, and a-- with continue
                                // makes the loop revisit this byte on the new line.
                                if (nLetterLen + nCurrentLineLen > WordsPerLine)
                                {
                                    nCurrentLineLen = 0;
                                    if (nCurrentLines == nLinesPerPage)	
                                    {
                                        posList.Add(nCompointLen);
                                        nCompointLen = 0;
                                        nCurrentLines = 1;
                                    }
                                    else
                                    {
                                        nCurrentLines ++;
                                    }
                                    a--;
                                    nLetterLen = 0;
                                    chinese_flag = 0;
                                    continue;
                                }
                            }
                            nLetterLen = 0;
                            chinese_flag = 0;
                        }
                        // A full line ends before this byte, and a-- re-reads it as the first
                        // column of the next line.
                        if (nCurrentLineLen == WordsPerLine)
                        {
                            nCurrentLineLen=0 ;// 新的一行
                            if (nCurrentLines == nLinesPerPage)	
                            {
                                posList.Add(nCompointLen);
                                nCompointLen = 0;
                                nCurrentLines = 1;
                            }
                            else
                            {
                                nCurrentLines ++;
                            }
                            a--;
                        }
                        else
                        {
                            nCurrentLineLen ++;
                            nCompointLen++;
                        }
                    }
                }
                else if (byContent[a] >= 128)   // 中文
                {
                    // A double-byte character needs two free columns: with 4 columns and 3 used it
                    // wraps, and a-- re-reads its lead byte; an empty line always accepts it, even
                    // with 1 column.
                    if (nCurrentLineLen > 0 && nCurrentLineLen >= WordsPerLine - 1)
                    {
                        chinese_flag = 0;
                        nCurrentLineLen = 0;
                        if (nCurrentLines == nLinesPerPage)	
                        {
                            posList.Add(nCompointLen);
                            nCompointLen= 0;
                            nCurrentLines = 1;
                        }
                        else
                        {
                            nCurrentLines ++;
                        }
                        a--;
                    }
                    else
                    {
                        chinese_flag = 1;
                        nCurrentLineLen += 2;
                        nCompointLen += 2;
                        // Skips the trail byte, already counted with the lead byte.
                        a++;
                    }
                }
            }
            // Adds the last, partly filled page; with 4 columns and one line per page, four
            // Chinese characters (8 bytes) give pages of 4 and 4.
            if (nCompointLen > 0)
            {
                posList.Add(nCompointLen);
            }
            return posList;
        }
    }
}
