// Dialog asking for a controller's IP address; cncIPAddress stays "" when cancelled.
using System;
using System.Windows.Forms;

namespace TelroRo
{
    public class FormInputIPAddress : Form
    {
        /// <summary>
        /// Stays "" unless OK is clicked.
        /// </summary>
        public string cncIPAddress = "";
        private TextBox textBoxIP = new TextBox();

        public FormInputIPAddress()
        {
            Button btnOK = DialogLayout.Build(this, CLangGlobal.m_dictLanguage["97"], new string[] { "IP address:" }, new Control[] { textBoxIP }, true);
            btnOK.Click += new EventHandler(buttonOK_Click);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Only surrounding spaces are removed; the text is not checked as an address here.
            cncIPAddress = textBoxIP.Text.Trim();
        }
    }
}
