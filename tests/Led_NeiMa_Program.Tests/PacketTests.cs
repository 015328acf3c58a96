/*
 * Unit tests that build program and refresh packets from a CSoftParameter and compare them with
 * bytes worked out by hand. Every frame is a 20-byte head, a slice of data and a 4-byte tail. The
 * head holds the command byte at offset 7, the frame index at 10, the total data length at 14 and
 * the frame's own data length at 18. The tests cover one default area, a split into 512-byte
 * frames, page splitting for LED type 3, and a refresh that leaves out an empty area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Led_NeiMa_Program;
using Xunit;

namespace Led_NeiMa_Program.Tests
{
    /// <summary>
    /// 内码节目包和刷新包 期望的字节按 CNeiMaDataMethod 的协议推算
    /// </summary>
    public class PacketTests
    {
        #region 辅助
        /// <summary>
        /// 取出各帧的内码数据 (去掉20字节头和4字节尾) 并连起来
        /// </summary>
        private static byte[] Data(List<byte[]> frames)
        {
            // Skips 20 bytes and takes Length - 24 from each frame; concatenating the slices in
            // frame order restores the whole data stream.
            return frames.SelectMany(f => f.Skip(20).Take(f.Length - 24)).ToArray();
        }
        #endregion

        #region 节目包
        [Fact]
        public void ProgramType0OneArea()
        {
            CSoftParameter soft = new CSoftParameter();

            List<byte[]> frames = new CNeiMaDataMethod().GetNeiMaProgramPacket(soft);

            // 0xDA is the program command; 86 appears as both total and frame length because
            // everything fits into one frame, giving 20 + 86 + 4 = 110 bytes.
            byte[] head = { 0x55, 0xAA, 0x00, 0x00, 0x01, 0x01, 0x00, 0xDA, 0x00, 0x00, 0, 0, 0, 0, 86, 0, 0, 0, 86, 0 };
            // 30 bytes of basic parameters, a 25-byte program header and a 31-byte area (26 header
            // bytes plus 5 text bytes) add up to 30 + 25 + 31 = 86.
            byte[] basic = new byte[16].Concat(new byte[] { 32, 0, 16, 0, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
            // 56 is the program length from here on: 25 + 31.
            byte[] program = new byte[] { 0x00, 56, 0, 0, 0, 1, 0, 0, 1 }.Concat(new byte[16]).ToArray();
            // 31 is the area's own length, header and text together.
            byte[] area = { 0x01, 31, 0, 0, 0, 0x0E, 0, 0, 0, 0, 31, 0, 15, 0, 0x01, 0, 0, 1, 10, 5, 0, 16, 5, 0, 0, 0,
                            0xC4, 0xDA, 0xC2, 0xEB, 0x31 };
            byte[] tail = { 0x00, 0x00, 0x0D, 0x0A };
            Assert.Single(frames);
            Assert.Equal(head.Concat(basic).Concat(program).Concat(area).Concat(tail).ToArray(), frames[0]);
        }

        [Fact]
        public void ProgramLongerThan512SplitsIntoFrames()
        {
            CSoftParameter soft = new CSoftParameter();
            soft.listNeiMaArea[0].strText = new string('A', 500);

            List<byte[]> frames = new CNeiMaDataMethod().GetNeiMaProgramPacket(soft);

            // 30 底层参数 + 25 节目头 + 26 区域头 + 500 文字 = 581 = 512 + 69
            Assert.Equal(2, frames.Count);
            // Each frame adds 24 bytes of head and tail to its data slice: 536 and 93.
            Assert.Equal(new[] { 512 + 24, 69 + 24 }, frames.Select(f => f.Length));
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(i, BitConverter.ToInt32(frames[i], 10));
                Assert.Equal(581, BitConverter.ToInt32(frames[i], 14));
                Assert.Equal(frames[i].Length - 24, BitConverter.ToUInt16(frames[i], 18));
            }
            byte[] data = Data(frames);
            // The text starts after 30 + 25 + 26 = 81 header bytes.
            Assert.Equal(new string('A', 500), System.Text.Encoding.ASCII.GetString(data, 81, 500));
        }

        [Fact]
        public void ProgramType3SplitsTextIntoPages()
        {
            CSoftParameter soft = new CSoftParameter();
            soft.m_cLedInfo.nLedType = 3;
            soft.listNeiMaArea[0].strText = "ABCDEFGHIJ";

            byte[] data = Data(new CNeiMaDataMethod().GetNeiMaProgramPacket(soft));

            // 32x16 的区域用16点字: 一行4个字符 一页1行 => 3页 4,4,2
            Assert.Equal(196, data.Length);
            Assert.Equal(196, BitConverter.ToInt32(data, 32));
            // For this type the area starts after 44 + 26 = 70 bytes; its length is 56 header
            // bytes + 3 pages × 20 + 10 text bytes = 126, and 70 + 126 = 196.
            int nArea = 44 + 26;
            Assert.Equal(126, BitConverter.ToInt32(data, nArea + 1));
            // 94 = 126 - 32, the part of the area after its first 32 bytes.
            Assert.Equal(24 + 3 * 20 + 10, BitConverter.ToInt32(data, nArea + 33));
            Assert.Equal(3, BitConverter.ToUInt16(data, nArea + 38));
            // 各页的内码长度 页数在区域的第38字节
            int[] Pages(byte[] byData) => Enumerable.Range(0, BitConverter.ToUInt16(byData, nArea + 38))
                .Select(j => (int)BitConverter.ToUInt16(byData, nArea + 56 + 20 * j + 16)).ToArray();
            Assert.Equal(new[] { 4, 4, 2 }, Pages(data));
            // The 10 text bytes end the data: 196 - 10 = 186.
            Assert.Equal("ABCDEFGHIJ", System.Text.Encoding.ASCII.GetString(data, 186, 10));

            // 区域比一个汉字还窄: 一行放一个汉字 => 2页 2,2
            soft.listNeiMaArea[0].nWidth = 4;
            soft.listNeiMaArea[0].strText = "你好";
            // Runs on a task with a 5-second limit, so a page split that never moves forward fails
            // the test instead of hanging it.
            Task<List<byte[]>> task = Task.Run(() => new CNeiMaDataMethod().GetNeiMaProgramPacket(soft));
            Assert.True(task.Wait(5000));
            data = Data(task.Result);
            Assert.Equal(2, BitConverter.ToUInt16(data, nArea + 38));
            // Each page holds one character of two bytes.
            Assert.Equal(new[] { 2, 2 }, Pages(data));
        }
        #endregion

        #region 刷新包
        [Fact]
        public void RefreshTwoAreasLeavesOutEmptyOne()
        {
            CSoftParameter soft = new CSoftParameter();
            // Three areas with the middle one empty: only areas 0 and 2 show up in the text.
            soft.m_nNeiMaNum = 3;
            soft.listNeiMaArea[0].strText = "你好";
            soft.listNeiMaArea[0].nFontColorIndex = 1;
            soft.listNeiMaArea[0].nStyleIndex = 2;
            soft.listNeiMaArea[1].strText = string.Empty;
            soft.listNeiMaArea[2].strText = "AB";

            List<byte[]> frames = new CNeiMaDataMethod().GetNeiMaRefreshPacket(soft);

            // Colour index 1 and style index 2 turn the two bytes after "%disp0" into ";:", where
            // the default values give ":0" as in area 2 and in the send tests.
            byte[] text = System.Text.Encoding.ASCII.GetBytes("%disp0;:")
                .Concat(new byte[] { 0xC4, 0xE3, 0xBA, 0xC3 })
                .Concat(System.Text.Encoding.ASCII.GetBytes("%disp2:0AB")).ToArray();
            Assert.Single(frames);
            // 0xD9 is the refresh command, against 0xDA for a program.
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x00, 0x00, 0x01, 0x01, 0x00, 0xD9 }, frames[0].Take(8));
            // A refresh carries no basic or program header, so the total length is just the text
            // length.
            Assert.Equal(text.Length, BitConverter.ToInt32(frames[0], 14));
            Assert.Equal(text, Data(frames));
        }
        #endregion
    }
}
