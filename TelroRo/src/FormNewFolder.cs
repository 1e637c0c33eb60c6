// Dialog asking for the name of a new remote folder.
using System;
using System.Windows.Forms;

namespace TelroRo
{
    public class FormNewFolder : Form
    {
        public string m_strName = "";
        private TextBox textBoxName = new TextBox();

        public FormNewFolder()
        {
            Button btnOK = DialogLayout.Build(this, CLangGlobal.m_dictLanguage["65"], new string[] { "Folder name:" }, new Control[] { textBoxName }, true);
            btnOK.Click += new EventHandler(buttonOK_Click);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The name is copied only when OK is clicked, so if the dialog closes any other way,
            // m_strName keeps the empty string it starts with.
            m_strName = textBoxName.Text;
        }
    }
}
