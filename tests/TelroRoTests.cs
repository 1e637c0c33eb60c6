// TelroRo's window as Program.Main runs it (on Xvfb): start, language and font, local files, About and Advanced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CNCNetwork.Properties;
using TelroRo;
using Xunit;

/// <summary>
/// Each test starts its own FormMain through the base helpers, reaches its private fields and
/// handlers by reflection, and puts back in finally any files or settings it changed.
/// </summary>
public class TelroRoTests : TelroRoFormTest
{
    /// <summary>
    /// Used to build the expected trailing separator on folder paths, so the same checks hold for
    /// '/' or '\'.
    /// </summary>
    private static readonly char Sep = Path.DirectorySeparatorChar;

    /// <summary>
    /// Answers the next modal dialogs in turn (a test can't click them).
    /// </summary>
    private static new void OnDialogs(params Action<Form>[] steps)
    {
        // Dialogs already answered. The timer answers the first open modal form not yet in this
        // set, and no OK is pressed for it: each step sets its own DialogResult or closes the
        // form.
        HashSet<Form> done = new HashSet<Form>();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            // A dialog answered on an earlier tick may still be in OpenForms, and the set keeps it
            // from taking a second step.
            Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !done.Contains(f));
            if (dlg != null)
            {
                done.Add(dlg);
                // After the Add, Count - 1 is this dialog's step index. For example, the second
                // new dialog gets steps[1].
                steps[done.Count - 1](dlg);
            }
            // One call can cover dialogs from several handler calls. The timer stays running until
            // as many dialogs as steps have been answered.
            if (done.Count == steps.Length)
                timer.Stop();
        };
        timer.Start();
    }

    /// <summary>
    /// Setting DialogResult on a modal form closes it with that result.
    /// </summary>
    private static Action<Form> Answer(DialogResult result)
    {
        return f => f.DialogResult = result;
    }

    /// <summary>
    /// The cast means this step must fall on a FormRename dialog. The name is set and OK closes the
    /// dialog.
    /// </summary>
    private static Action<Form> Rename(string name)
    {
        return f =>
        {
            ((FormRename)f).SetFileName(name);
            f.DialogResult = DialogResult.OK;
        };
    }

    /// <summary>
    /// Clears the previous selection so the handler sees only this item. First throws if the name
    /// is not listed.
    /// </summary>
    private static void Select(ListView list, string name)
    {
        list.SelectedItems.Clear();
        list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
    }

    [Fact]
    public void StartLabelsFromLanguageAndCloseStopsWorkers()
    {
        FormMain form = Start();
        TabControl tabs = Get<TabControl>(form, "tabControl1");
        Assert.Equal(new[] { "Files", "Settings", "Language", "Functions", "About" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
        Assert.Equal("Rename", Get<Button>(form, "buttonrRenameLocal").Text);
        // The starting folder is the Personal folder with exactly one trailing separator.
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(Sep) + Sep, Get<string>(form, "m_strCurDir"));
        Assert.Equal("..", Names(Get<ListView>(form, "listView1"))[0]);

        form.Close();
        // Waits up to 60 × 50 ms, about 3 s, for the worker to report its stop. DoEvents lets the
        // close run meanwhile.
        for (int i = 0; i < 60 && !Get<bool>(form, "m_bbackgroundWorkerStatusStop"); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.True(Get<bool>(form, "m_bbackgroundWorkerStatusStop"));
        Assert.True(Get<bool>(form, "m_bShareFileThreadStop"));
    }

    [Fact]
    public void LanguageAndFontApplyIsSavedAndKeptOnRestart()
    {
        // The first line of this file holds the chosen language index, checked below as "1".
        string txt = Path.Combine(m_lang, "Languages.txt");
        // Saved so that finally can put back the font, which applying persists.
        string fontName = Settings.Default.FontName;
        int fontSize = Settings.Default.FontSize;
        FormMain form = Start();
        try
        {
            Get<ComboBox>(form, "comboBoxLanguage").SelectedIndex = 1;
            Get<ComboBox>(form, "comboBoxFontSize").Text = "12";
            Call(form, "buttonLangApply_Click", null, EventArgs.Empty);
            Assert.Equal("檔案管理", Get<TabControl>(form, "tabControl1").TabPages[0].Text);
            Assert.Equal(12f, Get<Button>(form, "buttonLangApply").Font.Size);
            Assert.Equal("1", File.ReadAllLines(txt)[0]);
            form.Close();

            // A new form shows that both the language and the font size were stored.
            form = Start();
            Assert.Equal("檔案管理", Get<TabControl>(form, "tabControl1").TabPages[0].Text);
            Assert.Equal(12f, Get<Label>(form, "labelFontSize").Font.Size);
        }
        finally
        {
            form.Close();
            Settings.Default.FontName = fontName;
            Settings.Default.FontSize = fontSize;
            // Saved again so later tests start from the earlier font.
            Settings.Default.Save();
        }
    }

    [Fact]
    public void LocalFilesOpenRenameDeleteAndSort()
    {
        // A fresh folder, so the listing holds only the files and folders made here.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "local" + Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(dir, "a.nc"), "O1");
        File.WriteAllText(Path.Combine(dir, "b.txt"), "G00 X0");
        File.WriteAllText(Path.Combine(dir, "c.dat"), new string('x', 100));
        Directory.CreateDirectory(Path.Combine(dir, "d1"));
        Directory.CreateDirectory(Path.Combine(dir, "d2"));
        FormMain form = Start();
        ListView list = Get<ListView>(form, "listView1");
        try
        {
            // Enter opens the selected folder.
            form.GetType().GetField("m_strCurDir", Any).SetValue(form, Path.GetTempPath().TrimEnd(Sep) + Sep);
            // Relists the temp folder so it has an item for the new folder.
            Call(form, "RefreshLocal", null, EventArgs.Empty);
            Select(list, Path.GetFileName(dir));
            Call(form, "listView1_KeyDown", list, new KeyEventArgs(Keys.Enter));
            // Sorted here because this check is about contents, not the list's order.
            Assert.Equal(new[] { "..", "a.nc", "b.txt", "c.dat", "d1", "d2" }, Names(list).OrderBy(n => n, StringComparer.Ordinal));

            // An existing name is refused with a message; a new one renames, for a file and a folder.
            Select(list, "b.txt");
            // Three dialogs over two clicks. The first rename names an existing file, the message
            // box that follows gets OK, and the second click's rename gets a free name.
            OnDialogs(Rename("a.nc"), Answer(DialogResult.OK), Rename("e.txt"));
            Call(form, "buttonRenameLocal_Click", null, EventArgs.Empty);
            // The refused rename leaves b.txt in place.
            Assert.True(File.Exists(Path.Combine(dir, "b.txt")));
            Select(list, "b.txt");
            Call(form, "buttonRenameLocal_Click", null, EventArgs.Empty);
            Assert.True(File.Exists(Path.Combine(dir, "e.txt")));
            Select(list, "d1");
            OnDialogs(Rename("d2"), Answer(DialogResult.OK), Rename("d3"));
            Call(form, "buttonRenameLocal_Click", null, EventArgs.Empty);
            Assert.True(Directory.Exists(Path.Combine(dir, "d1")));
            Select(list, "d1");
            Call(form, "buttonRenameLocal_Click", null, EventArgs.Empty);
            Assert.True(Directory.Exists(Path.Combine(dir, "d3")));

            // Delete asks first: No keeps the file, Yes deletes it.
            Select(list, "a.nc");
            // One answer for each of the two delete clicks below, in order.
            OnDialogs(Answer(DialogResult.No), Answer(DialogResult.Yes));
            Call(form, "buttonDeleteLocal_Click", null, EventArgs.Empty);
            Assert.True(File.Exists(Path.Combine(dir, "a.nc")));
            Call(form, "buttonDeleteLocal_Click", null, EventArgs.Empty);
            Assert.False(File.Exists(Path.Combine(dir, "a.nc")));
            Assert.DoesNotContain("a.nc", Names(list));

            // A column click sorts by that column, the next one the other way.
            Call(form, "listView1_ColumnClick", list, new ColumnClickEventArgs(1));
            // After the delete, five items are left: .., c.dat, e.txt, d2, d3. Skip(3) below takes
            // the last two.
            Assert.Equal(new[] { "c.dat", "e.txt" }, Names(list).Take(2));
            Call(form, "listView1_ColumnClick", list, new ColumnClickEventArgs(1));
            Assert.Equal(new[] { "e.txt", "c.dat" }, Names(list).Skip(3));
        }
        finally
        {
            form.Close();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AboutReturnsToFilesAndAdvancedReachesTheProgram()
    {
        // Kept so that finally can restore the share port and root that the Advanced dialog
        // changes.
        int port = Settings.Default.SharePort;
        object root = Settings.Default["SharedRoot"];
        // A new user: the stored settings are removed, so the font is still at its default.
        Settings.Default.Save();
        // Deletes only the user.config files under LocalApplicationData that name this Settings
        // type, so Reload gives the defaults.
        foreach (string config in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "user.config", SearchOption.AllDirectories))
            if (File.ReadAllText(config).Contains(typeof(Settings).FullName))
                File.Delete(config);
        Settings.Default.Reload();
        FormMain form = Start();
        // The default font name, which must survive the restart.
        string font = Get<ComboBox>(form, "comboBoxFontName").Text;
        try
        {
            Type shown = null;
            // Selecting tab 4 brings up a modal dialog. The step records its type and closes it.
            OnDialogs(f => { shown = f.GetType(); f.Close(); });
            Get<TabControl>(form, "tabControl1").SelectedIndex = 4;
            Assert.Equal(typeof(FormAbout), shown);
            // After the dialog, the handler switches back to the first tab.
            Assert.Equal(0, Get<TabControl>(form, "tabControl1").SelectedIndex);

            OnDialogs(f =>
            {
                // The Advanced dialog's fields are filled, then its AcceptButton commits them.
                Get<NumericUpDown>(f, "numSharePort").Value = 16001;
                Get<TextBox>(f, "textBoxSharedRoot").Text = Path.GetTempPath();
                ((Button)f.AcceptButton).PerformClick();
            });
            Call(form, "buttonAdvance_Click", null, EventArgs.Empty);
            form.Close();

            // A restart reads the stored settings; the font setting is kept as it was.
            Settings.Default.Reload();
            form = Start();
            // The port stored through the dialog becomes m_thisPort after a restart.
            Assert.Equal(16001, Get<int>(form, "m_thisPort"));
            Assert.Equal(Path.GetTempPath(), Get<TextBox>(form, "textBoxSharedRoot").Text);
            Assert.Equal(font, Get<ComboBox>(form, "comboBoxFontName").Text);
        }
        finally
        {
            form.Close();
            Settings.Default.SharePort = port;
            Settings.Default["SharedRoot"] = root;
            // Saves the restored port and root so other tests use them.
            Settings.Default.Save();
        }
    }
}
