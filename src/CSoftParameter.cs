/*
 * Bundles everything the packet builder reads: screen info, connection settings, 32 preallocated
 * areas, how many of them are in use, the device index and a network port. Defaults use one area,
 * device index 1 and port 10000.
 */
using System.Collections.Generic;

namespace Led_NeiMa_Program
{
    public class CSoftParameter
    {
        public CLedInfo m_cLedInfo;
        public CLedComunication m_cLedComunication;
        public List<CNeiMaArea> listNeiMaArea;
        public int m_nNeiMaNum;
        public int m_nLedIndex;
        public bool m_isDefalutPort;
        public int m_nNetPort;

        public CSoftParameter()
        {
            m_cLedInfo          =   new CLedInfo();
            m_cLedComunication  =   new CLedComunication();

            listNeiMaArea = new List<CNeiMaArea>();
            for (int i = 0; i < 32; i++)
            {
                CNeiMaArea _area = new CNeiMaArea();
                listNeiMaArea.Add(_area);
            }

            m_nNeiMaNum = 1;
            m_nLedIndex = 1;

            m_isDefalutPort = true;
            m_nNetPort = 10000;

        }


    }
}
