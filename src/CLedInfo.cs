/*
 * Holds the screen settings the packet builder reads: type, colour type, grey level, size in
 * pixels and save type; the defaults describe a 32 by 16 screen.
 */
namespace Led_NeiMa_Program
{
    public class CLedInfo
    {
        public int nLedType;
        public int nColorType;
        public int nGrayLevel;
        public int nLedWidth;
        public int nLedHeight;
        // 保存类型 1==临时区域保存  2==掉电保存
        public int nSaveType;
        public CLedInfo()
        {
            nLedType = 0;
            nColorType = 0;
            nGrayLevel = 0;
            nLedWidth = 32;
            nLedHeight = 16;
            nSaveType = 0;
        }
    }
}
