// The program editor window FormMain.frmEditor refers to; it tells whether its file is in DNC use.
using System.Windows.Forms;

namespace TelroRo
{
    public class FormEditor : Form
    {
        public bool m_bDNCFile;
        public string m_strCurFilePath;
    }
}
