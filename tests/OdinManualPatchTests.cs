extern alias OMP;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using OMP::OdinManualPatch;
using Xunit;

/// <summary>
/// OdinManualPatch as its users run it: its own folder (here the test host's, which is what
/// Application.ExecutablePath names) holds the patch, and the registry names the game folder.
/// </summary>
public class OdinManualPatchTests : IDisposable
{
    private static readonly string patchDir = Application.StartupPath;
    private static readonly string[] patchFiles = { "OdinPatchConfig.xml", "pi.txt", "OdinPatch.xml", "7z.dll" };
    private readonly string game = Ui.TempDir();
    private readonly string staging = Ui.TempDir();
    private FormMain form;

    static OdinManualPatchTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Ui.TempDir());
    }

    public OdinManualPatchTests()
    {
        Registry.LocalMachine.CreateSubKey(@"SoftWare\OdinGame\Path").SetValue("InstallPath", game);
        Ui.Write(game, "bin/Win32/Odin.exe", "game");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.dll"), Path.Combine(patchDir, "7z.dll"), true);
        Ui.Write(patchDir, "pi.txt", "修复了若干问题");
        using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(patchDir, "OdinPatchConfig.xml"))))
        {
            bw.Write("OPC");
            bw.Write(1024);
            bw.Write(2);
            bw.Write("1.0.0.1-1.0.0.2");
        }
        Ui.CloseDialogs();
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed)
            form.Dispose();
        foreach (string f in patchFiles)
            File.Delete(Path.Combine(patchDir, f));
        foreach (string d in new[] { Path.Combine(patchDir, "tmpMP"), Path.Combine(patchDir, "Decomp"), game, staging })
            if (Directory.Exists(d))
                Directory.Delete(d, true);
    }

    private T Control<T>(string name)
    {
        return Ui.Get<T>(form, name);
    }

    private string Status
    {
        get { return Control<Label>("label_statusText").Text; }
    }

    private void Start(string clientVersion)
    {
        Ui.Write(game, "version.xml", "[ClientVersion]\r\nVersion=" + clientVersion + "\r\n");
        form = new FormMain();
        form.Show();
        Ui.PumpUntil(() => true);
    }

    [Fact]
    public void Start_ShowsTheChangeListAndEnablesConfirmForThePrevVersion()
    {
        Start("1.0.0.1");

        Assert.Equal(game, Control<TextBox>("textBox_GamePath").Text);
        Assert.Equal("修复了若干问题", Control<RichTextBox>("richTextBox_fixText").Text);
        Assert.True(Control<Button>("cstButton_Confirm").Enabled);
        Assert.Equal(2 * 3, Ui.Get<Control>(form, "colorProgressBar_MainProgressBar").GetType().GetProperty("Maximum").GetValue(Ui.Field(form, "colorProgressBar_MainProgressBar")));
        Assert.NotNull(form.Region);
        Assert.Equal(new System.Drawing.Size(398, 451), form.BackgroundImage.Size);
        Assert.True(File.Exists(Path.Combine(patchDir, "tmpMP", "Log", "OdinManualPatch.log")));
    }
}
