// Base of the TelroRo window tests: Language beside the test host for each test, and reflection helpers.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelroRo;

public abstract class TelroRoFormTest : IDisposable
{
    protected const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
    // The program reads Language beside its exe (Application.StartupPath), here the test host's folder.
    protected readonly string m_lang = Path.Combine(Application.StartupPath, "Language");

    protected TelroRoFormTest()
    {
        Directory.CreateDirectory(m_lang);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language")))
            File.Copy(file, Path.Combine(m_lang, Path.GetFileName(file)), true);
    }

    public virtual void Dispose()
    {
        Directory.Delete(m_lang, true);
    }

    protected static T Get<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, Any).GetValue(o);
    }

    protected static void Call(object o, string name, params object[] args)
    {
        o.GetType().GetMethod(name, Any).Invoke(o, args);
    }

    protected static FormMain Start()
    {
        FormMain form = new FormMain();
        form.Show();
        Application.DoEvents();
        return form;
    }

    /// <summary>
    /// Answers the next modal dialogs in turn: each step fills its dialog; then OK is pressed.
    /// </summary>
    protected static void OnDialogs(params Action<Form>[] steps)
    {
        int done = 0;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 50;
        Form last = null;
        timer.Tick += delegate
        {
            Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (dlg == null || dlg == last)
                return;
            last = dlg;
            steps[done++](dlg);
            if (dlg.AcceptButton != null)
                ((Button)dlg.AcceptButton).PerformClick();
            else
                dlg.DialogResult = DialogResult.OK;
            if (done == steps.Length)
                timer.Stop();
        };
        timer.Start();
    }

    protected static Action<Form> Message(string[] shown)
    {
        return f => shown[0] = Get<string>(f, "msgbox_text");
    }

    protected static string[] Names(ListView list)
    {
        return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }
}
