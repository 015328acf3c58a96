/*
 * Describes one text area: position, size, indexes into the packet builder's font size, colour and
 * style tables, speed, pause time and the text to show.
 */
namespace Led_NeiMa_Program
{
    public class CNeiMaArea
    {
        public int nX;
        public int nY;
        public int nWidth;
        public int nHeight;
        public int nFontSizeIndex;
        public int nFontColorIndex;
        public int nStyleIndex;
        public int nSpeed;
        public int nPasueTime;
        public string strText;
        public CNeiMaArea()
        {
            nX = 0;
            nY = 0;
            nWidth = 32;
            nHeight = 16;
            nFontSizeIndex = 0;
            nFontColorIndex = 0;
            nStyleIndex = 0;
            nSpeed = 10;
            nPasueTime = 5;
            strText = "内码1";
        }
        /// <summary>
        /// Numbers the default text by position, so index 0 gives the same text as the
        /// parameterless constructor and index 2 ends in 3.
        /// </summary>
        public CNeiMaArea(int nIndex)
        {
            nX = 0;
            nY = 0;
            nWidth = 32;
            nHeight = 16;
            nFontSizeIndex = 0;
            nFontColorIndex = 0;
            nStyleIndex = 0;
            nSpeed = 10;
            nPasueTime = 5;
            strText = "内码"+(nIndex+1).ToString();
        }
    }
}
