// Advanced settings dialog: share server port, shared folder and controller port.
using System;
using System.Windows.Forms;
using CNCNetwork.Properties;

namespace TelroRo
{
    public class FormAdvance : Form
    {
        /// <summary>
        /// Field initializers run before the constructor, so the port boxes already hold the saved
        /// values when Build lays them out.
        /// </summary>
        private NumericUpDown numSharePort = NewPort(Settings.Default.SharePort);
        private TextBox textBoxSharedRoot = new TextBox();
        private NumericUpDown numCNCPort = NewPort(Settings.Default.CNCPort);

        public FormAdvance()
        {
            textBoxSharedRoot.Text = Settings.Default.SharedRoot;
            Button btnOK = DialogLayout.Build(this, CLangGlobal.m_dictLanguage["81"], new string[] { "Share port:", "Shared folder (N:\\):", "CNC port:" }, new Control[] { numSharePort, textBoxSharedRoot, numCNCPort }, true);
            btnOK.Click += new EventHandler(buttonOK_Click);
        }

        private static NumericUpDown NewPort(int nValue)
        {
            NumericUpDown num = new NumericUpDown();
            // Minimum and Maximum are set before Value because the default Maximum is 100, and
            // setting a port such as 8080 first would throw ArgumentOutOfRangeException. A saved
            // value outside 1–65535 still throws here.
            num.Minimum = 1;
            num.Maximum = 65535;
            num.Value = nValue;
            return num;
        }

        /// <summary>
        /// Runs only on OK, before the dialog closes; Cancel leaves the settings untouched. All
        /// three values are written, then saved together.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            Settings.Default.SharePort = (int)numSharePort.Value;
            Settings.Default.SharedRoot = textBoxSharedRoot.Text;
            Settings.Default.CNCPort = (int)numCNCPort.Value;
            Settings.Default.Save();
        }
    }
}
