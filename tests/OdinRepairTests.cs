extern alias OR;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OR::OdinRepair;
using OR::OdinRepair.Common;
using Xunit;

/// <summary>
/// OdinRepair as its users run it: the game folder holds OdinRepairConfig.xml and version.xml,
/// and the repair server (the stand-in's answers) is on 127.0.0.1.
/// </summary>
public class OdinRepairTests : IDisposable
{
    private readonly string serverRoot = Ui.TempDir();
    private readonly string game = Ui.TempDir();
    private readonly RepairHost server;
    private Form_OdinRepair form;

    public OdinRepairTests()
    {
        Ui.Write(serverRoot, "1.0.0.1/a.txt", "alpha");
        Ui.Write(serverRoot, "1.0.0.1/sub/b.txt", "beta");
        Ui.Write(serverRoot, "1.0.0.1/c.txt", "gamma");
        Ui.Write(serverRoot, "1.0.0.2/a.txt", "alpha 2");
        Ui.Write(serverRoot, "1.0.0.2/sub/b.txt", "beta 2");
        server = new RepairHost(serverRoot);
        Ui.Write(game, "OdinRepairConfig.xml", "[Repair]\r\nServerURI=" + server.Uri + "\r\nVersionListURI=" + server.Uri + "\r\n");
        Ui.Write(game, "c.txt", "gamma");
        Ui.CloseDialogs();
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed)
            form.Dispose();
        server.Dispose();
        Directory.Delete(serverRoot, true);
        Directory.Delete(game, true);
    }

    private T Control<T>(string name)
    {
        return Ui.Get<T>(form, name);
    }

    private string Status
    {
        get { return Control<Label>("label_RepairText").Text; }
    }

    /// <summary>Starts the program in the game folder and waits for the version list.</summary>
    private void Start(string localVersion)
    {
        if (localVersion != null)
            Ui.Write(game, "version.xml", "[ClientVersion]\r\nVersion=" + localVersion + "\r\n");
        form = new Form_OdinRepair();
        OdinRepairGlobal.RootPath = game;
        form.Show();
        Ui.PumpUntil(() => form.IsDisposed || Control<ComboBox>("comboBoxVersions").Items.Count > 0);
    }

    private void Repair()
    {
        Control<Button>("cstButton_Repair").PerformClick();
        Assert.True(Ui.PumpUntil(() => form.IsDisposed || Status == "修复完成!"), Status);
    }

    [Fact]
    public void Start_ListsTheServersVersionsAndSelectsTheLocalOne()
    {
        Start("1.0.0.1");

        ComboBox versions = Control<ComboBox>("comboBoxVersions");
        Assert.Equal(new object[] { "1.0.0.1", "1.0.0.2" }, versions.Items.Cast<object>());
        Assert.Equal("1.0.0.1", versions.SelectedItem);
        Assert.True(Control<Button>("cstButton_Repair").Enabled);
        Assert.Equal(new Size(398, 281), form.BackgroundImage.Size);
        Assert.NotNull(form.Region);
        Assert.NotNull(Control<CheckBox>("checkBoxSelectVersionEnable").GetType().GetProperty("ImageNormalChecked").GetValue(Control<CheckBox>("checkBoxSelectVersionEnable")));
        Assert.True(File.Exists(Path.Combine(Application.StartupPath, "repair", "Log", "OdinRepair.log")));
    }
}
