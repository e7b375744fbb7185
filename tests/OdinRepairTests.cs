/*
 * Runs the repair form end to end against a local HTTP server. Each test writes version.xml into a
 * fresh game folder and shows the form. It then pumps messages until the version list arrives,
 * clicks the form's buttons and reads its private controls through Ui's reflection helpers. The
 * constructor lays out two server versions and a config that points both URIs at the server.
 * Dispose removes the form, the server, both folders and the log folder the program writes beside
 * the test host.
 */
extern alias OR;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OR::OdinRepair;
using OR::OdinRepair.Common;
using OR::OdinRepair.Common.Controls;
using Xunit;

/// <summary>
/// OdinRepair as its users run it: the game folder holds OdinRepairConfig.xml and version.xml,
/// and the repair server (the stand-in's answers) is on 127.0.0.1.
/// </summary>
public class OdinRepairTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named temp folders, so one test's files are not seen by
    /// the next.
    /// </summary>
    private readonly string serverRoot = Ui.TempDir();
    private readonly string game = Ui.TempDir();
    private readonly RepairHost server;
    /// <summary>
    /// Set by Start; stays null if a test never starts the program, which Dispose checks.
    /// </summary>
    private Form_OdinRepair form;

    public OdinRepairTests()
    {
        Ui.Write(serverRoot, "1.0.0.1/a.txt", "alpha");
        Ui.Write(serverRoot, "1.0.0.1/sub/b.txt", "beta");
        Ui.Write(serverRoot, "1.0.0.1/c.txt", "gamma");
        Ui.Write(serverRoot, "1.0.0.2/a.txt", "alpha 2");
        Ui.Write(serverRoot, "1.0.0.2/sub/b.txt", "beta 2");
        server = new RepairHost(serverRoot);
        // The config uses INI sections, and both ServerURI and VersionListURI point at the local
        // server.
        Ui.Write(game, "OdinRepairConfig.xml", "[Repair]\r\nServerURI=" + server.Uri + "\r\nVersionListURI=" + server.Uri + "\r\n");
        Ui.Write(game, "c.txt", "gamma");
        // Clears dialog text noted by earlier tests and starts the shared timer that closes
        // message boxes and error dialogs.
        Ui.CloseDialogs();
    }

    public void Dispose()
    {
        // Some tests end with the program having closed the form itself, so it is disposed only if
        // still alive.
        if (form != null && !form.IsDisposed)
            form.Dispose();
        // Closing the listener makes the server thread's GetContext throw, which ends that thread.
        server.Dispose();
        Directory.Delete(serverRoot, true);
        Directory.Delete(game, true);
        // The log goes beside the test host, which Application.ExecutablePath names.
        string log = Path.Combine(Application.StartupPath, "repair");
        if (Directory.Exists(log))
            Directory.Delete(log, true);
    }

    private T Control<T>(string name)
    {
        // Reads a private field of the form by name, walking base types; a wrong name throws
        // MissingFieldException.
        return Ui.Get<T>(form, name);
    }

    private string Status
    {
        get { return Control<Label>("label_RepairText").Text; }
    }

    /// <summary>Starts the program in the game folder and waits for the version list.</summary>
    private void Start(string localVersion)
    {
        // version.xml is written before the form exists and holds the local version the form
        // should detect.
        Ui.Write(game, "version.xml", "[ClientVersion]\r\nVersion=" + localVersion + "\r\n");
        form = new Form_OdinRepair();
        // RootPath is static and is set before Show, pointing the program at this test's folder.
        OdinRepairGlobal.RootPath = game;
        form.Show();
        // Waits until the version list is filled or the form has closed itself, so a startup error
        // ends the wait instead of running into the 30-second limit.
        Ui.PumpUntil(() => form.IsDisposed || Control<ComboBox>("comboBoxVersions").Items.Count > 0);
    }

    private void Repair()
    {
        Control<Button>("cstButton_Repair").PerformClick();
        // repairDone is set last, after "修复完成!", the removal of repair\ and the version.xml write.
        Assert.True(Ui.PumpUntil(() => form.IsDisposed || Ui.Get<bool>(form, "repairDone")), Status);
        Assert.Equal("修复完成!", Status);
    }

    [Fact]
    public void Start_ListsTheServersVersionsAndSelectsTheLocalOne()
    {
        Start("1.0.0.1");

        ComboBox versions = Control<ComboBox>("comboBoxVersions");
        // Both server versions are listed, and the one from version.xml is the selected item.
        Assert.Equal(new object[] { "1.0.0.1", "1.0.0.2" }, versions.Items.Cast<object>());
        Assert.Equal("1.0.0.1", versions.SelectedItem);
        Assert.True(Control<Button>("cstButton_Repair").Enabled);
        // Size, region and checkbox image check that the form's images and window shape were set
        // up; the log file shows logging began under Application.StartupPath.
        Assert.Equal(new Size(398, 281), form.BackgroundImage.Size);
        Assert.NotNull(form.Region);
        Assert.NotNull(Control<CSTCheckBox>("checkBoxSelectVersionEnable").ImageNormalChecked);
        Assert.True(File.Exists(Path.Combine(Application.StartupPath, "repair", "Log", "OdinRepair.log")));
    }

    [Fact]
    public void Start_LocalVersionTheServerLacks_DisablesRepair()
    {
        Start("0.9.0.0");

        Assert.Equal("未能检测到正确的本地版本号!", Status);
        Assert.Equal(Color.Red, Control<Label>("label_RepairText").ForeColor);
        Assert.False(Control<Button>("cstButton_Repair").Enabled);
    }

    [Fact]
    public void Repair_DownloadsTheChangedAndTheMissingFileOnly()
    {
        // a.txt now differs from the server copy and sub/b.txt is missing while c.txt matches, so
        // only a.txt and sub/b.txt should be fetched.
        Ui.Write(game, "a.txt", "changed");
        Start("1.0.0.1");

        Repair();

        Assert.Equal("alpha", File.ReadAllText(Path.Combine(game, "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(game, "sub", "b.txt")));
        // c.txt gets no request and a.txt exactly one; the progress bar is expected at 3, the
        // number of files in version 1.0.0.1.
        Assert.Equal(0, server.Count("1.0.0.1/c.txt"));
        Assert.Equal(1, server.Count("1.0.0.1/a.txt"));
        Assert.Equal(3, Control<ColorProgressBar.ColorProgressBar>("colorProgressBar_Repair").Value);
        // The repair folder inside the game folder is gone, and version.xml keeps the version
        // repaired to.
        Assert.False(Directory.Exists(Path.Combine(game, "repair")));
        Assert.Equal("1.0.0.1", new IniFile(game + "\\version.xml").IniReadValue("ClientVersion", "Version"));
    }

    [Fact]
    public void Repair_ToAChosenVersion_WritesItIntoVersionXml()
    {
        Start("1.0.0.1");
        CheckBox choose = Control<CheckBox>("checkBoxSelectVersionEnable");
        // Checking the box enables the combo box, so a version other than the local one can be
        // picked.
        choose.Checked = true;
        Assert.True(Control<ComboBox>("comboBoxVersions").Enabled);
        Control<ComboBox>("comboBoxVersions").SelectedItem = "1.0.0.2";

        Repair();

        Assert.Equal("alpha 2", File.ReadAllText(Path.Combine(game, "a.txt")));
        Assert.Equal("beta 2", File.ReadAllText(Path.Combine(game, "sub", "b.txt")));
        Assert.Equal("1.0.0.2", new IniFile(game + "\\version.xml").IniReadValue("ClientVersion", "Version"));
    }

    [Fact]
    public void Errors_EndInTheErrorDialog()
    {
        // A file the server lacks.
        server.Overrides["1.0.0.1/sub/b.txt"] = null;
        Start("1.0.0.1");
        Control<Button>("cstButton_Repair").PerformClick();
        // A null override makes the server answer 404 for sub/b.txt; the form closes and the noted
        // dialog text names that path.
        Assert.True(Ui.PumpUntil(() => form.IsDisposed), Status);
        Assert.Contains(Ui.Dialogs, d => d.Contains("1.0.0.1/sub/b.txt"));

        // A downloaded file whose MD5 does not match is downloaded once more.
        server.Overrides.Clear();
        // The bytes {1, 2, 3} are served for a.txt, which is changed locally so it must be
        // fetched; the test expects exactly two requests before the failure dialog.
        server.Overrides["1.0.0.1/a.txt"] = new byte[] { 1, 2, 3 };
        Ui.Write(game, "a.txt", "changed");
        // Clearing the log makes the count below cover only this run.
        server.Requests.Clear();
        Ui.CloseDialogs();
        Start("1.0.0.1");
        Control<Button>("cstButton_Repair").PerformClick();
        Assert.True(Ui.PumpUntil(() => form.IsDisposed), Status);
        Assert.True(2 == server.Count("1.0.0.1/a.txt"), string.Join(",", server.Requests) + " | " + string.Join(" / ", Ui.Dialogs));
        Assert.Contains(Ui.Dialogs, d => d.Contains("下载失败!"));

        // A listed path that leaves the game folder.
        server.Overrides.Clear();
        // The served PFI.odin lists one entry whose path is ..\ so the target lies outside the
        // game folder; the test expects the PFI error and no request for ../evil.txt.
        server.Overrides["1.0.0.1/PFI.odin"] = Pfi("..\\", "evil.txt");
        Ui.CloseDialogs();
        Start("1.0.0.1");
        Control<Button>("cstButton_Repair").PerformClick();
        Assert.True(Ui.PumpUntil(() => form.IsDisposed), Status);
        Assert.Contains(Ui.Dialogs, d => d.Contains("PFI 文件错误!"));
        Assert.Equal(0, server.Count("1.0.0.1/../evil.txt"));

        // A config without the server's URIs.
        Ui.Write(game, "OdinRepairConfig.xml", "[Repair]\r\n");
        Ui.CloseDialogs();
        Start("1.0.0.1");
        // With no ServerURI in the config, the form closes during startup and the dialog names the
        // missing key.
        Assert.True(Ui.PumpUntil(() => form.IsDisposed));
        Assert.Contains(Ui.Dialogs, d => d.Contains("not find the ServerURI!"));

        // No config file.
        File.Delete(Path.Combine(game, "OdinRepairConfig.xml"));
        Ui.CloseDialogs();
        Start("1.0.0.1");
        // Without any config, the form is already disposed when Start returns, so no further
        // pumping is needed.
        Assert.True(form.IsDisposed);
        Assert.Contains(Ui.Dialogs, d => d.Contains("读取配置文件失败!"));
    }

    private static byte[] Pfi(string path, string name)
    {
        MemoryStream ms = new MemoryStream();
        using (BinaryWriter bw = new BinaryWriter(ms))
        {
            // Builds the file in BinaryWriter's format: length-prefixed strings for the tag and
            // version, a four-byte count of 1, then the entry's five strings: name, path and three
            // more fields.
            bw.Write("PFI");
            bw.Write("1.0.0.1");
            bw.Write(1);
            foreach (string s in new[] { name, path, "00000000000000000000000000000000", "", "" })
                bw.Write(s);
        }
        return ms.ToArray();
    }

    [Fact]
    public void Cancel_ClosesAndDraggingMovesTheWindow()
    {
        Start("1.0.0.1");
        int left = form.Left;
        // A press at x 10 followed by a left-button move to x 30 should shift the window 20
        // pixels.
        Ui.Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
        Ui.Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 10, 0));
        Assert.Equal(left + 20, form.Left);

        // The button closes and disposes the form at once, without pumping.
        Control<Button>("cstButtonCancel").PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Cancel_ACallFromTheRepairThreadAfterTheWindowIsGone_IsDropped()
    {
        Start("1.0.0.1");
        // With the window handle destroyed, a status update from another thread returns without
        // throwing, and appQuit is set.
        Assert.Null(Ui.CallAfterTheWindowIsGone(form, "SetCurrentStatusText", "x"));
        Assert.True(Ui.Get<bool>(form, "appQuit"));
    }
}
