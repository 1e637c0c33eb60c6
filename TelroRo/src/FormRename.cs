// Dialog asking for the new name of a file or folder.
using System.Windows.Forms;

namespace TelroRo
{
    public class FormRename : Form
    {
        private TextBox textBoxName = new TextBox();

        public FormRename()
        {
            DialogLayout.Build(this, CLangGlobal.m_dictLanguage["13"], new string[] { "New name:" }, new Control[] { textBoxName }, true);
        }

        public void SetFileName(string strName)
        {
            textBoxName.Text = strName;
        }

        public string GetFileName()
        {
            return textBoxName.Text;
        }
    }
}
