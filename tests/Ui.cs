using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The programs keep their state in statics (root folders, logs), and the dialog closer is shared.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the programs' forms on the test's thread: pumps their messages, reads their private
/// controls, and closes every modal dialog they open (noting its text), as a user would.
/// </summary>
static class Ui
{
    public static readonly List<string> Dialogs = new List<string>();
    private static readonly HashSet<Form> closing = new HashSet<Form>();
    private static System.Threading.Timer closer;

    public static void CloseDialogs()
    {
        lock (Dialogs)
        {
            Dialogs.Clear();
            if (closer == null)
                closer = new System.Threading.Timer(_ => Sweep(), null, 200, 200);
        }
    }

    private static void Sweep()
    {
        try
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                bool messageBox = f.GetType().Name == "MessageBoxForm";
                if (!(messageBox || f.GetType().Name == "ErrorDialog") || !f.IsHandleCreated || !f.Visible)
                    continue;
                lock (Dialogs)
                {
                    if (!closing.Add(f))
                        continue;
                    Dialogs.Add(messageBox ? (string)Field(f, "msgbox_text")
                        : string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                }
                f.BeginInvoke(new MethodInvoker(f.Close));
            }
        }
        catch (InvalidOperationException)
        {
            // The list of open forms changed while it was read; the next sweep reads it again.
        }
    }

    public static bool PumpUntil(Func<bool> done, int milliseconds = 30000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
                return false;
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Application.DoEvents();
        return true;
    }

    public static object Field(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (f != null)
                return f.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    public static T Get<T>(object o, string name)
    {
        return (T)Field(o, name);
    }

    public static void Raise(Control c, string onEvent, EventArgs e)
    {
        typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "odin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Write(string dir, string relative, string text)
    {
        string file = Path.Combine(dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        return file;
    }

    /// <summary>
    /// Destroys the form's window without disposing it, as closing the form does first, then calls
    /// its private method from another thread, as a worker does; returns what the call threw.
    /// </summary>
    public static Exception CallAfterTheWindowIsGone(Form form, string method, params object[] args)
    {
        typeof(Control).GetMethod("DestroyHandle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        Exception thrown = null;
        Thread worker = new Thread(() =>
        {
            try { form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args); }
            catch (Exception e) { thrown = e; }
        });
        worker.Start();
        worker.Join();
        return thrown;
    }
}
