/*
 * Drives FormMain end to end. Each test writes a patch config, a change list and 7z.dll beside the
 * executable, registers a temporary game folder under HKLM, opens the form and reads its controls
 * by name. The install tests build the patch as a real 7z archive named OdinPatch.xml, holding the
 * new files plus a PFI.odin list of name, folder and MD5, then click 确定 and check the game folder
 * and the status text. Dispose removes what the program and the tests left in the executable's
 * folder, which every test shares.
 */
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
    /// <summary>
    /// The program looks for its patch files in its own folder, so they are written here rather
    /// than to a temp folder; patchFiles lists what Dispose deletes again.
    /// </summary>
    private static readonly string patchDir = Application.StartupPath;
    private static readonly string[] patchFiles = { "OdinPatchConfig.xml", "pi.txt", "OdinPatch.xml", "7z.dll" };
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets fresh game and staging folders.
    /// </summary>
    private readonly string game = Ui.TempDir();
    private readonly string staging = Ui.TempDir();
    private FormMain form;

    static OdinManualPatchTests()
    {
        // Mono keeps the registry in files under MONO_REGISTRY_PATH; setting it once, before any
        // Registry call, keeps each test's HKLM key out of the machine's registry.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Ui.TempDir());
    }

    public OdinManualPatchTests()
    {
        // The form finds the game folder through this value, as the first test's check of
        // textBox_GamePath shows.
        Registry.LocalMachine.CreateSubKey(@"SoftWare\OdinGame\Path").SetValue("InstallPath", game);
        // With this file the folder passes as a game install; the folder in the GameFolder test
        // holds only version.xml and is rejected.
        Ui.Write(game, "bin/Win32/Odin.exe", "game");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.dll"), Path.Combine(patchDir, "7z.dll"), true);
        Ui.Write(patchDir, "pi.txt", "修复了若干问题");
        // Patch config: the "OPC" tag, a number, then a count that the progress bar triples (2
        // gives a maximum of 6), then the from-to version range the client must match.
        using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(patchDir, "OdinPatchConfig.xml"))))
        {
            bw.Write("OPC");
            bw.Write(1024);
            bw.Write(2);
            bw.Write("1.0.0.1-1.0.0.2");
        }
        Ui.CloseDialogs();
    }

    /// <summary>
    /// Without this cleanup, the patch files and the tmpMP and Decomp folders the program makes in
    /// the shared executable folder would leak into the next test.
    /// </summary>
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
        // version.xml has to exist before the form is built, because the form checks its Version
        // against the config's range when it starts.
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
        Assert.Equal(2 * 3, Control<ColorProgressBar.ColorProgressBar>("colorProgressBar_MainProgressBar").Maximum);
        Assert.NotNull(form.Region);
        Assert.Equal(new System.Drawing.Size(398, 451), form.BackgroundImage.Size);
        Assert.True(File.Exists(Path.Combine(patchDir, "tmpMP", "Log", "OdinManualPatch.log")));

        // A button squeezed to nothing still rebuilds its frames (Mono reports a failure there
        // as a thread exception).
        Exception thrown = null;
        System.Threading.ThreadExceptionEventHandler note = (s, e) => thrown = e.Exception;
        Application.ThreadException += note;
        Control<Button>("cstButton_Confirm").Width = 0;
        // The handler is removed before the assertion, so a failure here leaves no global hook
        // behind for later tests.
        Application.ThreadException -= note;
        Assert.Null(thrown);
    }

    [Fact]
    public void Log_FolderThatCannotBeMade_ThrowsItsError()
    {
        // Directory.Delete needs tmpMP/Log to exist, and Init is relied on to create it; a plain
        // file then takes the folder's name, so making the folder again fails and LogMessage must
        // let the IOException out.
        OMP::Common.OMPCommon.Init();
        string logDir = Path.Combine(patchDir, "tmpMP", "Log");
        Directory.Delete(logDir, true);
        File.WriteAllText(logDir, "");

        Assert.Throws<IOException>(() => OMP::Common.LogSystem.LogMessage("x"));
    }

    [Fact]
    public void Start_WrongClientVersion_ShowsTheVersionErrorAndDisablesConfirm()
    {
        Start("1.0.0.0");

        Assert.Equal("版本错误 需要1.0.0.1版客户端.", Status);
        Assert.False(Control<Button>("cstButton_Confirm").Enabled);
    }

    [Fact]
    public void GameFolder_MissingOrWithoutTheGame_ShowsItsRedText()
    {
        Start("1.0.0.1");
        TextBox path = Control<TextBox>("textBox_GamePath");

        // Each assignment to Text is asserted at once, with no pumping in between, so the path
        // check runs synchronously on the change.
        path.Text = Path.Combine(game, "missing");
        Assert.Equal("安装路径不存在!", Status);
        Assert.False(Control<Button>("cstButton_Confirm").Enabled);

        string other = Path.Combine(staging, "other");
        Ui.Write(other, "version.xml", "[ClientVersion]\r\nVersion=1.0.0.1\r\n");
        path.Text = other;
        Assert.StartsWith("所选安装路径无效", Status);
        Assert.Equal(System.Drawing.Color.Red, Control<Label>("label_statusText").ForeColor);

        path.Text = game;
        // Back on the real folder, the status clears to empty and 确定 is enabled again.
        Assert.Equal("", Status);
        Assert.True(Control<Button>("cstButton_Confirm").Enabled);
    }

    /// <summary>Packs the staging folder, with a PFI.odin of the given entries, as OdinPatch.xml.</summary>
    private void Pack(params string[][] pfi)
    {
        // PFI.odin layout: "PFI", a version string and the entry count, then five strings per
        // entry: file name, folder with a trailing backslash or empty, uppercase MD5, and two date
        // fields left empty here.
        using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(staging, "PFI.odin"))))
        {
            bw.Write("PFI");
            bw.Write("1.0.0.0");
            bw.Write(pfi.Length);
            foreach (string[] entry in pfi)
                foreach (string s in new[] { entry[0], entry[1], entry[2], "", "" })
                    bw.Write(s);
        }
        // 7z must be on PATH; archiving "." from staging stores every staged file under its
        // relative path in OdinPatch.xml, which is a 7z archive despite its name.
        Process zip = Process.Start(new ProcessStartInfo("7z", "a -t7z \"" + Path.Combine(patchDir, "OdinPatch.xml") + "\" .")
        {
            WorkingDirectory = staging,
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // Reading the redirected output to the end before WaitForExit keeps a full pipe from
        // blocking 7z.
        zip.StandardOutput.ReadToEnd();
        zip.WaitForExit();
        Assert.Equal(0, zip.ExitCode);
    }

    private static string Md5(string text)
    {
        // BitConverter joins the byte pairs with dashes, so dropping them leaves 32 uppercase hex
        // digits, the form written into PFI.odin.
        using (MD5 md5 = MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "");
    }

    private void Install()
    {
        Control<Button>("cstButton_Confirm").PerformClick();
        // The awaited prefix 补丁安装 begins both the success and the failure status, so each caller
        // asserts which one it got; the current status is the message if the prefix never appears.
        Assert.True(Ui.PumpUntil(() => Status.StartsWith("补丁安装")), Status);
    }

    [Fact]
    public void Install_ReplacesAddsAndDeletesFiles_ThenConfirmStartsTheDetector()
    {
        Ui.Write(game, "a.txt", "old");
        Ui.Write(game, "olddir/x.txt", "old");
        Ui.Write(game, "old.txt", "old");
        // Detector.exe is a shell script here; since it writes to a relative path, the
        // detector.ran check below passes only if it is started with the game folder as its
        // working directory.
        File.WriteAllText(Path.Combine(game, "Detector.exe"), "#!/bin/sh\necho started > detector.ran\n");
        Process.Start("chmod", "+x \"" + Path.Combine(game, "Detector.exe") + "\"").WaitForExit();
        Ui.Write(staging, "a.txt", "new a");
        Ui.Write(staging, "data/new.txt", "new file");
        // Lists olddir and old.txt, each after a count of one; both must be gone from the game
        // folder after the install.
        using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(staging, "Deletes.odin"))))
        {
            bw.Write(1);
            bw.Write("olddir");
            bw.Write(1);
            bw.Write("old.txt");
        }
        Pack(new[] { "a.txt", "", Md5("new a") }, new[] { "new.txt", "data\\", Md5("new file") });
        Start("1.0.0.1");

        Install();

        Assert.Equal("补丁安装成功! 可以点击确定按钮启动游戏。", Status);
        Assert.Equal("100%", Control<Label>("label_InstallPercent").Text);
        Assert.Equal("new a", File.ReadAllText(Path.Combine(game, "a.txt")));
        Assert.Equal("new file", File.ReadAllText(Path.Combine(game, "data", "new.txt")));
        Assert.False(Directory.Exists(Path.Combine(game, "olddir")));
        Assert.False(File.Exists(Path.Combine(game, "old.txt")));
        // A successful install writes the target version into version.xml and removes Decomp and
        // both patch files.
        Assert.Contains("Version=1.0.0.2", File.ReadAllText(Path.Combine(game, "version.xml")));
        Assert.False(Directory.Exists(Path.Combine(patchDir, "Decomp")));
        Assert.False(File.Exists(Path.Combine(patchDir, "OdinPatch.xml")));
        Assert.False(File.Exists(Path.Combine(patchDir, "OdinPatchConfig.xml")));

        Control<Button>("cstButton_Confirm").PerformClick();
        // Confirm after success closes the form and starts Detector.exe.
        Assert.True(form.IsDisposed);
        Assert.True(Ui.PumpUntil(() => File.Exists(Path.Combine(game, "detector.ran")), 10000));
    }

    [Fact]
    public void Install_MergesAUpsUpdateIntoTheGamesPackage()
    {
        byte[] old = Enumerable.Range(0, 36).Select(i => (byte)i).ToArray();
        Directory.CreateDirectory(Path.Combine(game, "OdinGame", "Content"));
        File.WriteAllBytes(Path.Combine(game, "OdinGame", "Content", "Pkg.upk"), old);
        byte[] dirty = Enumerable.Range(200, 16).Select(i => (byte)i).ToArray();
        Directory.CreateDirectory(Path.Combine(staging, "OdinGame", "Content"));
        using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(staging, "OdinGame", "Content", "Pkg.ups"))))
        {
            bw.Write(1.10f);
            bw.Write(0);
            bw.Write(".upk");
            bw.Write(40L);         // new length
            bw.Write(8);           // dirty range 8..32: the clean head and tail come from the old file
            bw.Write(32);
            bw.Write("OdinGame\\Content\\");
            bw.Write(1);           // objects
            bw.Write("Obj");
            bw.Write(0);
            bw.Write(0);
            bw.Write(2);           // sub-objects
            foreach (int[] sub in new[] { new[] { 8, 8, 16, 8 }, new[] { 16, 16, -1, 0 } })
            {
                bw.Write(1);
                bw.Write("Sub" + sub[0]);
                foreach (int v in sub)
                    bw.Write(v);   // offset, bytes, old offset, old bytes
                bw.Write(sub[2] < 0 ? 1 : 0);
                if (sub[2] < 0)
                {
                    bw.Write(16);
                    bw.Write(dirty.Length);
                    bw.Write(dirty);
                }
            }
        }
        // Pack() lists no PFI entries, so the .ups file travels in the archive with no MD5 to
        // check.
        Pack();
        Start("1.0.0.1");

        Install();

        Assert.Equal("补丁安装成功! 可以点击确定按钮启动游戏。", Status);
        // Worked layout: the old file holds bytes 0..35 and the new length is 40. The head
        // new[0..8) is old[0..8); Sub8 copies old[16..24) into new[8..16); Sub16 has no old source
        // (-1) and takes the 16 dirty bytes for new[16..32); the 8-byte tail new[32..40) comes
        // from the end of the old file, old[28..36).
        byte[] expected = old.Take(8).Concat(old.Skip(16).Take(8)).Concat(dirty).Concat(old.Skip(28)).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(Path.Combine(game, "OdinGame", "Content", "Pkg.upk")));
    }

    [Fact]
    public void Install_FailsOnAnMd5MismatchOrWithoutThePatch()
    {
        Ui.Write(game, "a.txt", "old");
        Ui.Write(staging, "a.txt", "new a");
        Pack(new[] { "a.txt", "", Md5("something else") });
        Start("1.0.0.1");

        Install();

        Assert.Equal("补丁安装失败!", Status);
        Assert.Contains(Ui.Dialogs, d => d.StartsWith("校验文件错误: "));
        // After the MD5 mismatch, the game file and the recorded version are left untouched.
        Assert.Equal("old", File.ReadAllText(Path.Combine(game, "a.txt")));
        Assert.Contains("Version=1.0.0.1", File.ReadAllText(Path.Combine(game, "version.xml")));

        // Retyping the folder enables 确定 again for a second try.
        File.Delete(Path.Combine(patchDir, "OdinPatch.xml"));
        Ui.CloseDialogs();
        Control<TextBox>("textBox_GamePath").Text = "";
        Control<TextBox>("textBox_GamePath").Text = game;

        Install();

        Assert.Equal("补丁安装失败!", Status);
        // With the archive gone, the second try fails at extraction instead.
        Assert.Contains(Ui.Dialogs, d => d.StartsWith("解压文件错误: "));
    }

    [Fact]
    public void Cancel_ClosesAndDraggingMovesTheWindow()
    {
        Start("1.0.0.1");
        int top = form.Top;
        // A left-button drag from y 10 to y 25 moves the window down by the mouse's 15 pixels of
        // travel.
        Ui.Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
        Ui.Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 10, 25, 0));
        Assert.Equal(top + 15, form.Top);

        Control<Button>("cstButton_Cancel").PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Cancel_ACallFromTheInstallThreadAfterTheWindowIsGone_IsDropped()
    {
        Start("1.0.0.1");
        // An InstallUpdate call from the install thread that arrives after the window is gone is
        // expected to give null rather than throw.
        Assert.Null(Ui.CallAfterTheWindowIsGone(form, "InstallUpdate", 1));
    }
}
