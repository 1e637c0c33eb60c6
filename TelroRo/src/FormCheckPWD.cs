// Login dialog: the password, and with bAccount also the account, stored in GlobalVar on OK.
using System;
using System.Windows.Forms;

namespace TelroRo
{
    public class FormCheckPWD : Form
    {
        /// <summary>
        /// Stays null unless the account row is built. The OK handler tests it to decide whether to
        /// store an account.
        /// </summary>
        private TextBox textBoxAccount;
        private TextBox textBoxPWD = new TextBox();

        /// <summary>
        /// Password-only form.
        /// </summary>
        public FormCheckPWD() : this(false)
        {
        }

        public FormCheckPWD(bool bAccount)
        {
            // Typed characters show as '*'.
            textBoxPWD.PasswordChar = '*';
            Button btnOK;
            if (bAccount)
            {
                textBoxAccount = new TextBox();
                btnOK = DialogLayout.Build(this, "Login", new string[] { CLangGlobal.m_dictLanguage["24"], "Password:" }, new Control[] { textBoxAccount, textBoxPWD }, true);
            }
            else
                btnOK = DialogLayout.Build(this, "Login", new string[] { "Password:" }, new Control[] { textBoxPWD }, true);
            btnOK.Click += new EventHandler(buttonOK_Click);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Values are stored only on OK. After Cancel, GlobalVar keeps its earlier account and
            // password, so callers should read them only when ShowDialog returned OK.
            if (textBoxAccount != null)
                GlobalVar.m_strUserAccount = textBoxAccount.Text;
            GlobalVar.m_strUserPWD = textBoxPWD.Text;
        }
    }
}
