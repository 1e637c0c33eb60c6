// TelroRo's controller jobs against the controller stand-in (on Xvfb): controller files, controller state, permission check.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TelroRo;
using Xunit;

public class TelroRoControllerTests : TelroRoFormTest
{
    // An IsBseries model number (0x100100B2) and the rest of the R_CNCINFO reply.
    private const string BSERIES = "R_CNCINFO B2000110" + "00000000000000000000000000000000";

    private static bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return done();
    }

    private static Action<Form> Type(string field, string text)
    {
        return f => Get<TextBox>(f, field).Text = text;
    }

    // Enter on an item of listView2.
    private static void Open(FormMain form, string name)
    {
        ListView list = Get<ListView>(form, "listView2");
        list.SelectedItems.Clear();
        list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
        Call(form, "listView2_KeyDown", list, new KeyEventArgs(Keys.Enter));
    }

    // Enter remote IP, then Enter on the controller's item; dialogs: the ones that brings up.
    private static void OpenHost(FormMain form, string ip, params Action<Form>[] dialogs)
    {
        OnDialogs(new[] { Type("textBoxIP", ip) }.Concat(dialogs).ToArray());
        Call(form, "btnEnterIPAddress_Click", null, EventArgs.Empty);
        Open(form, " \\" + ip);
    }

    /// <summary>
    /// Right-click on the list: the menu Mono shows (and waits on) is closed, its items returned.
    /// </summary>
    private static Menu.MenuItemCollection RightClick(FormMain form)
    {
        ContextMenu menu = Get<ContextMenu>(form, "m_popupMenu");
        form.BeginInvoke((MethodInvoker)delegate { Get<Control>(menu, "Wnd").Hide(); });
        Call(form, "listView2_MouseUp", null, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
        return menu.MenuItems;
    }

    [Fact]
    public void ControllerFilesOpenRefreshNewFolderAndSort()
    {
        using (CncTestHost host = new CncTestHost())
        {
            Directory.CreateDirectory(Path.Combine(host.Root, "NC", "SUB"));
            File.WriteAllText(Path.Combine(host.Root, "NC", "O1.NC"), "O1");
            FormMain form = Start();
            ListView list = Get<ListView>(form, "listView2");
            try
            {
                // An empty IP changes nothing; an IP adds its item, and Enter opens it.
                OnDialogs(f => { });
                Call(form, "btnEnterIPAddress_Click", null, EventArgs.Empty);
                Assert.Empty(list.Items);
                OpenHost(form, host.Address);
                Assert.Equal(host.Address + ":6000", Get<string>(form, "m_strRemoteIPPort"));
                Assert.Equal(new[] { "..", "NC" }, Names(list));
                Open(form, "NC");
                Assert.Equal(new[] { "..", "O1.NC", "SUB" }, Names(list));
                Assert.Equal("2", list.Items[1].SubItems[1].Text);

                // Refresh (the menu's, then the button) relists; New Folder (depth 2-3) makes it, a
                // second time it is refused.
                File.WriteAllText(Path.Combine(host.Root, "NC", "O2.NC"), "");
                RightClick(form)[0].PerformClick();
                Assert.Contains("O2.NC", Names(list));
                File.WriteAllText(Path.Combine(host.Root, "NC", "O3.NC"), "");
                Get<Button>(form, "buttonRemoteRefresh").PerformClick();
                Assert.Contains("O3.NC", Names(list));
                string[] shown = { null };
                OnDialogs(Type("textBoxName", "JOBS"));
                RightClick(form)[1].PerformClick();
                Assert.True(Directory.Exists(Path.Combine(host.Root, "NC", "JOBS")));
                Assert.Contains("JOBS", Names(list));
                OnDialogs(Type("textBoxName", "JOBS"), Message(shown));
                RightClick(form)[1].PerformClick();
                Assert.Equal(CLangGlobal.m_dictLanguage["70"], shown[0]);

                // Column clicks sort one way, then the other.
                Call(form, "listView2_ColumnClick", list, new ColumnClickEventArgs(0));
                Assert.Equal("SUB", Names(list)[0]);
                Call(form, "listView2_ColumnClick", list, new ColumnClickEventArgs(0));
                Assert.Equal("..", Names(list)[0]);
                Open(form, "SUB");
                Assert.Single(RightClick(form));
            }
            finally
            {
                form.Close();
            }
        }
    }

    [Fact]
    public void ControllerStateFollowsRunningReconnectsAndStopsOnClose()
    {
        using (CncTestHost running = new CncTestHost("", "--running", "1"))
        using (CncTestHost idle = new CncTestHost())
        {
            FormMain form = Start();
            TextBox msg = Get<TextBox>(form, "textBoxCNCMsg");
            OpenHost(form, running.Address);
            Assert.True(WaitFor(() => msg.Visible));
            Assert.Equal(CLangGlobal.m_dictLanguage["74"], msg.Text);
            OpenHost(form, idle.Address);
            Assert.True(WaitFor(() => !msg.Visible));

            // Another local IP: the poll connects again from it.
            int n = Regex.Matches(idle.Log, "R_SYS_ENCODING").Count;
            Get<ComboBox>(form, "cmb_LocalIP").Text = "127.0.0.2";
            Assert.True(WaitFor(() => Regex.Matches(idle.Log, "R_SYS_ENCODING").Count == n + 1));

            form.Close();
            Assert.True(WaitFor(() => Get<bool>(form, "m_bbackgroundWorkerStatusStop")));
        }
    }

    [Fact]
    public void PermissionCheckGatesOpeningTheController()
    {
        using (CncTestHost refused = new CncTestHost(BSERIES + "\nUNLOCK_CONNECT_USRPERM ERR -32"))
        using (CncTestHost oi = new CncTestHost("CHKCNCPERM 01\nCHKUSERPERM 00\nCHKMachinePERM 00"))
        using (CncTestHost granted = new CncTestHost(BSERIES + "\nUNLOCK_CONNECT_USRPERM 00000000"))
        {
            GlobalVar.m_strUserAccount = "op";
            GlobalVar.m_strUserPWD = "1234";
            FormMain form = Start();
            string[] shown = { null };
            try
            {
                // B series: the stored account twice over levels 1, 2, 16, then the dialog's account; refused.
                OpenHost(form, refused.Address, f => { Type("textBoxAccount", "mi")(f); Type("textBoxPWD", "5678")(f); }, Message(shown));
                Assert.Equal(9, Regex.Matches(refused.Log, "UNLOCK_CONNECT_USRPERM").Count);
                Assert.Equal(CLangGlobal.m_dictLanguage["103"], shown[0]);
                Assert.Equal("", Get<string>(form, "m_strCurRemoteDir"));

                // Other models: the controller asks for a login; the password is refused at OP and MI.
                OpenHost(form, oi.Address, Type("textBoxPWD", "5678"), Message(shown));
                Assert.Contains("CHKUSERPERM total=0 id=0 data=35363738", oi.Log);
                Assert.Contains("CHKMachinePERM", oi.Log);
                Assert.Equal(CLangGlobal.m_dictLanguage["95"], shown[0]);
                Assert.Equal("", Get<string>(form, "m_strCurRemoteDir"));
                Assert.DoesNotContain("LIST", refused.Log + oi.Log);

                // The stored account unlocks: the controller opens without a dialog.
                OpenHost(form, granted.Address);
                Assert.Equal(new[] { ".." }, Names(Get<ListView>(form, "listView2")));
                Assert.True(GlobalVar.m_bPassPerm);
            }
            finally
            {
                form.Close();
                GlobalVar.m_bPassPerm = false;
                GlobalVar.m_strUserAccount = GlobalVar.m_strUserPWD = "";
            }
        }
    }
}
