// Program-wide statics: the language table, the login state and the chosen font.
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace TelroRo
{
    public static class CLangGlobal
    {
        // Language key -> text, filled by FormMain.GetLang from the chosen XML file.
        public static Dictionary<string, string> m_dictLanguage = new Dictionary<string, string>();
    }

    public static class GlobalVar
    {
        public static bool m_bPassPerm = false;
        public static string m_strUserAccount = "";
        public static string m_strUserPWD = "";
        // Text of the share server's packets; file names travel in the PC's code page.
        public static Encoding StringEncoding = Encoding.Default;
    }

    public static class GlobalParam
    {
        public static Font font = new Font(CNCNetwork.Properties.Settings.Default.FontName, CNCNetwork.Properties.Settings.Default.FontSize);
    }
}
