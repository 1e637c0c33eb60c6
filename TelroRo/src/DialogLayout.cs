// Builds the small code-made dialogs: one row per label and input, then the buttons.
using System.Windows.Forms;

namespace TelroRo
{
    /// <summary>
    /// The dialogs in these files call Build from their constructors, so the layout exists before
    /// the dialog is shown.
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// Row i shows strLabels[i] beside inputs[i] (null: the label alone). The returned OK
        /// button closes with DialogResult.OK; bCancel adds Cancel. Sizes follow GlobalParam.font.
        /// </summary>
        public static Button Build(Form frm, string strTitle, string[] strLabels, Control[] inputs, bool bCancel)
        {
            // The table sizes itself to its content. Column 0 holds the labels, column 1 the
            // inputs, and the row after the last label holds the buttons.
            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.Padding = new Padding(8);
            for (int i = 0; i < strLabels.Length; i++)
            {
                Label label = new Label();
                label.Text = strLabels[i];
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                table.Controls.Add(label, 0, i);
                // A null input leaves column 1 of that row empty. inputs must be at least as long
                // as strLabels, or the indexing throws.
                if (inputs[i] != null)
                {
                    inputs[i].Width = 240;
                    table.Controls.Add(inputs[i], 1, i);
                }
            }
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            // With right-to-left flow the first button added sits rightmost, so Cancel ends at the
            // right edge and OK to its left.
            panel.FlowDirection = FlowDirection.RightToLeft;
            panel.Dock = DockStyle.Fill;
            if (bCancel)
                frm.CancelButton = AddButton(panel, "Cancel", DialogResult.Cancel);
            Button btnOK = AddButton(panel, CLangGlobal.m_dictLanguage["50"], DialogResult.OK);
            // Enter clicks OK. Because the button carries DialogResult.OK, a modal dialog closes
            // after the caller's Click handlers have run, so they can still read the inputs.
            frm.AcceptButton = btnOK;
            // The button row is the one right after the last label row and spans both columns.
            table.Controls.Add(panel, 0, strLabels.Length);
            table.SetColumnSpan(panel, 2);
            frm.Controls.Add(table);
            frm.Text = strTitle;
            // The font is set after the controls are added, so every child that sets no font of
            // its own picks it up and auto-sizes to it.
            frm.Font = GlobalParam.font;
            frm.AutoSize = true;
            // GrowAndShrink makes the form fit the table exactly. Together with FixedDialog, the
            // user cannot resize it.
            frm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            frm.MaximizeBox = false;
            frm.MinimizeBox = false;
            frm.ShowInTaskbar = false;
            frm.StartPosition = FormStartPosition.CenterParent;
            return btnOK;
        }

        private static Button AddButton(FlowLayoutPanel panel, string strText, DialogResult result)
        {
            Button btn = new Button();
            btn.Text = strText;
            btn.AutoSize = true;
            // A button's DialogResult closes a modal form with that result when the button is
            // clicked.
            btn.DialogResult = result;
            panel.Controls.Add(btn);
            return btn;
        }
    }
}
