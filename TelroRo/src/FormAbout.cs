// About dialog: program name and version.
using System.Reflection;
using System.Windows.Forms;

namespace TelroRo
{
    public class FormAbout : Form
    {
        public FormAbout()
        {
            AssemblyName name = typeof(FormAbout).Assembly.GetName();
            // Both rows are label-only because the Control array holds two nulls. There is no
            // Cancel button, so OK closes the dialog.
            DialogLayout.Build(this, CLangGlobal.m_dictLanguage["4"], new string[] { name.Name, "Version " + name.Version }, new Control[2], false);
        }
    }
}
