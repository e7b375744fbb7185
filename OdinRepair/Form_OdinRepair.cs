/*
 * Repairs a client install under OdinRepairGlobal.RootPath by comparing its files against a
 * per-version manifest from a repair server and replacing each file that is missing or whose MD5
 * differs. On load the form reads the server and version-list addresses from OdinRepairConfig.xml
 * and the local version from version.xml, then downloads Description.xml to fill the version list.
 * Pressing repair downloads the chosen version's PFI.odin manifest, parses it into a hashtable of
 * FileVerInfo entries, and starts a worker thread that handles the entries one at a time. For each
 * file to replace, the worker starts a download and blocks on WaitEvent; the download handler, run
 * on the form thread, checks the MD5, copies the file into place, marks the entry done and sets
 * the event. appQuit and WaitEvent together are the stop signal: Error, the cancel button and a
 * failed cross-thread call set both, so the worker leaves its loop.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using ColorProgressBar;

using OdinRepair.Common;
using OdinRepair.Common.Controls;
using OdinRepair.Download;
using OdinRepair.Dialog;

using Common;

namespace OdinRepair
{
    public partial class Form_OdinRepair : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stop signal for the repair thread, read at the top of each loop pass; Error, the cancel
        /// button and a failed RunOnFormThread set it, each time together with WaitEvent so a
        /// thread blocked in WaitOne wakes up and sees it.
        /// </summary>
        private volatile bool appQuit = false;
        /// <summary>
        /// Cleared when repair is pressed and set by the repair thread once no entry is left
        /// unchecked; it ends the RepairVersion loop.
        /// </summary>
        private volatile bool repairDone = false;

        private string localVersion = string.Empty;
        private string repairVersion = string.Empty;

        // 服务器URI
        private string repairServerURI   = string.Empty;
        // 服务器获取版本列表URI
        private string versionListURI    = string.Empty;
        // 保存本地版本列表的目录
        private string versionListLocal  = string.Empty;

        // 当前选中的修复版本的URI
        private string currentRepairVersionURI = string.Empty;

        /// <summary>
        /// Entry the repair thread is currently waiting on; the download handlers on the form
        /// thread read it, which works because the thread stays blocked in WaitOne until a handler
        /// or a stop path sets the event.
        /// </summary>
        private FileVerInfo currIf;
        /// <summary>
        /// Manifest entries keyed by path plus name with forward slashes, each a FileVerInfo whose
        /// checkDone flag marks it handled; filled by RefreshVersionFilesCheckCode and emptied when
        /// another version is selected.
        /// </summary>
        private Hashtable arrayHtblFileInfos = new Hashtable();

        /// <summary>
        /// Shared downloader for the per-file downloads; its events are hooked once in InitCtrls
        /// and lead to downloader_EvnDownloadFinished and downloader_EvnDownloadError.
        /// </summary>
        private WebClientDownload downloader = new WebClientDownload();
        private volatile bool pass = true;
        /// <summary>
        /// Manual-reset handshake between the repair thread and the form thread: reset before each
        /// file, waited on after a download is started, and set by a successful install or by any
        /// stop path.
        /// </summary>
        private ManualResetEvent WaitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Null until the first manifest has loaded; the cancel button raises the stop signal only
        /// once it exists.
        /// </summary>
        private Thread threadRepair = null;

        /// <summary>
        /// Cursor position inside the form at mouse-down, used as the anchor for dragging the
        /// borderless window.
        /// </summary>
        private Point mouseClickPoint;
        private System.ComponentModel.IContainer components;

        public Form_OdinRepair()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Turns off the cross-thread control access check for the whole form; the handlers
            // below still marshal through RunOnFormThread where they test InvokeRequired.
            CheckForIllegalCrossThreadCalls = false;

            OdinRepairGlobal.Init();

            // Keeps the window off-screen and hidden until InitCtrls centres and shows it after
            // the configuration has been read.
            this.Left = -100000;
            this.Hide();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }

        private void button_Cancel_Click(object sender, System.EventArgs e)
        {
            CloseApp();
        }

        /// <summary>
        /// Sizes and centres the form on the primary screen and shows it, hooks the shared
        /// downloader's events and makes sure the temp folder exists; it returns true in every
        /// case. Example: a 1920x1080 screen gives Left (1920-398)/2 = 761 and Top (1080-281)/2 =
        /// 399.
        /// </summary>
        private bool InitCtrls()
        {
            this.Width = 398;
            this.Height = 281;

            this.Left = (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;
            this.Top = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;
            Show();

            downloader.EvnDownloadError += new WebClientDownload.DelegateDownloadError(downloader_EvnDownloadError);
            downloader.EvnDownloadFinished += new WebClientDownload.DelegateDownloadFinished(downloader_EvnDownloadFinished);

            cstButton_Repair.Enabled = false;

            //////////////////////////////////////////////////////////////////////////
            // 创建临时工作目录
            if (!System.IO.Directory.Exists(OdinRepairGlobal.TempPath))
            {
                OdinRepairGlobal.CreateFolder(OdinRepairGlobal.TempPath);
            }

            return true;
        }

        /// <summary>
        /// Completion handler for per-file downloads; iFileID is -1 for the first try and -2 for
        /// the single retry. A matching MD5 copies the temp file over the client file, marks the
        /// entry done, advances the progress bar and releases the waiting repair thread; a missing
        /// file or wrong MD5 starts the retry on the first try, and shows an error and closes on
        /// the retry.
        /// </summary>
        private void downloader_EvnDownloadFinished(int iFileID)
        {
            if (InvokeRequired)
            {
                // Re-enters this method on the form thread and waits for it, so currIf and the
                // controls are only touched there.
                RunOnFormThread(() => downloader_EvnDownloadFinished(iFileID));
                return;
            }

            bool isError = false;

            if (System.IO.File.Exists(currIf.localFileName))
            {
                // 校验文件
                string md5 = OdinRepairGlobal.GetFileMD5(currIf.localFileName);
                if (currIf.md5.CompareTo(md5) != 0)
                {
                    LogSystem.LogMessage("校验码不匹配[PFI:" + currIf.md5 + "][Download:" + md5 + "]");
                    isError = true;
                }
                else
                {
                    // 复制修复文件

                    string strDestFile = OdinRepairGlobal.RootPath + "\\" + currIf.path.Replace('/', '\\') + currIf.name;

                    // The old file is deleted and its folder created first because File.Copy
                    // without the overwrite flag throws when the destination exists.
                    OdinRepairGlobal.DeleteFile(strDestFile);
                    OdinRepairGlobal.CreateFileFolder(strDestFile);
                    try
                    {
                        System.IO.File.Copy(currIf.localFileName, strDestFile);
                    }
                    catch (Exception ex)
                    {
                        Error("Copy file error! [" + currIf.localFileName + "]", ex.ToString());
                    }
                    currIf.checkDone = true;

                    // One step per finished entry; Maximum was set to the manifest's file count.
                    colorProgressBar_Repair.Value += 1;

                    // Set only on success; on the failure paths the repair thread keeps waiting
                    // until the retry ends either here or in Error, which also sets the event.
                    WaitEvent.Set();
                }
            }
            else
            {
                LogSystem.LogMessage("未找到下载文件:" + currIf.localFileName);
                isError = true;
            }

            if (isError)
            {
                // -2 marks the retry, so a second failure for the same file ends the repair
                // instead of retrying again. Trace: a first MD5 mismatch logs and downloads again
                // with -2; a second mismatch reaches this branch and calls Error.
                if (iFileID == -2)
                {
                    LogSystem.LogMessage("download file error again[" + currIf.fileURI + "]");
                    Error("下载失败!", "下载文件失败[" + currIf.fileURI + "] 请检查您的网络!");
                    return;
                }
                LogSystem.LogMessage("下载文件失败[" + currIf.fileURI + "]");
                downloader.DownloadFile(currIf.fileURI, currIf.localFileName, -2);
            }
        }

        /// <summary>
        /// Any error on a per-file download goes to Error, which also stops the repair thread and
        /// closes the form.
        /// </summary>
        private void downloader_EvnDownloadError(int id, string message)
        {
            if (InvokeRequired)
            {
                RunOnFormThread(() => downloader_EvnDownloadError(id, message));
                return;
            }

            Error("下载文件失败!", "下载文件失败 :" + message);
        }

        public void CloseApp()
        {
            Close();
        }

        /// <summary>
        /// Shows a modal error dialog with the title and detail text, then raises the stop signal
        /// and sets WaitEvent so a waiting repair thread exits, and closes the form.
        /// </summary>
        private void Error(string t1, string t2)
        {
            ErrorDialog ed = new ErrorDialog();
            ed.SetErrorMessage(t1, t2, false);
            ed.ShowDialog();

            appQuit = true;
            WaitEvent.Set();
            CloseApp();
        }

        private void SetCurrentStatusText(string strStatusText)
        {
            if (InvokeRequired)
            {
                RunOnFormThread(() => SetCurrentStatusText(strStatusText));
                return;
            }

            label_RepairText.Text = strStatusText;
        }

        /// <summary>
        /// Runs the call on the form's thread and waits for it. Once the form's window is gone (closing
        /// or disposed) the call is dropped, and the repair thread is let go so that it stops.
        /// </summary>
        private void RunOnFormThread(OdinRepairGlobal.Del call)
        {
            try
            {
                // Invoke blocks the calling thread until the delegate has run on the form thread;
                // called from the form thread, it runs the delegate directly.
                Invoke(call);
            }
            catch (InvalidOperationException) when (IsDisposed || !IsHandleCreated)
            {
                appQuit = true;
                WaitEvent.Set();
            }
        }

        private void cstButtonCancel_Click(object sender, System.EventArgs e)
        {
            // Without a repair thread there is nothing to wake, so only the form is closed.
            if (null != threadRepair)
            {
                appQuit = true;
                WaitEvent.Set();
            }
            CloseApp();
        }

        /// <summary>
        /// Locks the version controls for the length of the repair; the repair thread re-enables
        /// them when every entry is done.
        /// </summary>
        private void cstButton_Repair_Click(object sender, System.EventArgs e)
        {
            cstButton_Repair.Enabled = false;

            comboBoxVersions.Enabled = false;
            checkBoxSelectVersionEnable.Enabled = false;

            repairDone = false;

            RepairClient();
        }

        /// <summary>
        /// Starts a repair by fetching the manifest PFI.odin for the selected version into the temp
        /// folder; a version mismatch with the local install is only logged. Each call uses a new
        /// downloader whose events lead to PFI_downloader_EvnDownloadFinished or
        /// PFI_downloader_EvnDownloadError.
        /// </summary>
        private void RepairClient()
        {
            if (localVersion.CompareTo(repairVersion) != 0)
            {
                LogSystem.LogMessage("Warnning ! local version[" + localVersion + "] don't match the repair version[" + repairVersion + "]");
            }

            label_RepairText.Text = "开始修复流星蝴蝶剑Online客户端...";

            // The old manifest is removed first so one left from an earlier repair is not parsed
            // in place of this version's.
            OdinRepairGlobal.DeleteFile(OdinRepairGlobal.TempPath + "PFI.odin");

            OdinRepairGlobal.CreateFolder(OdinRepairGlobal.TempPath);

            WebClientDownload PFI_downloader = new WebClientDownload();
            PFI_downloader.EvnDownloadError += new WebClientDownload.DelegateDownloadError(PFI_downloader_EvnDownloadError);
            PFI_downloader.EvnDownloadFinished += new WebClientDownload.DelegateDownloadFinished(PFI_downloader_EvnDownloadFinished);

            PFI_downloader.DownloadFile(currentRepairVersionURI + "/" + "PFI.odin", OdinRepairGlobal.TempPath + "PFI.odin", -1);
        }

        /// <summary>
        /// Runs on the form thread: parses the manifest, then starts the repair thread. When
        /// parsing fails, Error has already set appQuit, so the new thread leaves its loop on its
        /// first check.
        /// </summary>
        private void PFI_downloader_EvnDownloadFinished(int iFileID)
        {
            if (InvokeRequired)
            {
                RunOnFormThread(() => PFI_downloader_EvnDownloadFinished(iFileID));
                return;
            }

            RefreshVersionFilesCheckCode();

            threadRepair = new Thread(new ThreadStart(RepairVersion));
            threadRepair.Priority = ThreadPriority.Normal;
            threadRepair.Start();
        }

        /// <summary>
        /// Reads the binary manifest as BinaryReader length-prefixed strings: a head string that
        /// must be "PFI", one ignored string, an Int32 file count, then five strings per file
        /// (name, path, MD5, create time, modify time). A read failure such as a truncated file, a
        /// wrong head or a path outside the allowed folders goes to Error.
        /// </summary>
        private void RefreshVersionFilesCheckCode()
        {
            string strDescriptFile = OdinRepairGlobal.TempPath + "\\PFI.odin";

            System.IO.FileStream fs = null;
            System.IO.BinaryReader br = null;
            try
            {
                fs = new System.IO.FileStream(strDescriptFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                br = new System.IO.BinaryReader(fs);
                string flag = br.ReadString();
                if (flag.CompareTo("PFI") == 0)
                {
                    br.ReadString();
                    int nFileCount = br.ReadInt32();

                    // The progress range is one step per manifest entry; each entry in the table
                    // adds one when it is done, whether it was checked, skipped or downloaded.
                    colorProgressBar_Repair.Minimum = 0;
                    colorProgressBar_Repair.Maximum = nFileCount;
                    colorProgressBar_Repair.Value = 0;
                    // Entries of an earlier repair are marked done, so each repair starts afresh.
                    arrayHtblFileInfos.Clear();

                    for (int i = 0; i < nFileCount; i++)
                    {
                        FileVerInfo fi = new FileVerInfo();
                        fi.name = br.ReadString();
                        fi.path = br.ReadString();
                        fi.md5 = br.ReadString();
                        fi.createtime = br.ReadString();
                        fi.modifytime = br.ReadString();

                        fi.path = fi.path.Replace('\\', '/');
                        fi.fileURI = repairServerURI + "/"
                            + repairVersion + "/"
                            + fi.path + fi.name;

                        fi.localFileName = OdinRepairGlobal.TempPath + fi.path.Replace('/', '\\') + fi.name;
                        fi.checkDone = false;

                        string destFile = OdinRepairGlobal.RootPath + "\\" + fi.path.Replace('/', '\\') + fi.name;
                        // Both the install target and the temp copy must resolve inside their base
                        // folders; a path that resolves outside them, for example through "..",
                        // throws and the whole manifest is rejected.
                        if (!IsPathInFolder(OdinRepairGlobal.RootPath, destFile)
                            || !IsPathInFolder(OdinRepairGlobal.TempPath, fi.localFileName))
                        {
                            throw new System.IO.InvalidDataException("Invalid file path in PFI: [" + fi.path + fi.name + "]");
                        }

                        string path = fi.path + fi.name;
                        // A repeated path keeps its first entry; later duplicates are dropped.
                        if (arrayHtblFileInfos[path] == null)
                        {
                            arrayHtblFileInfos.Add(path, fi);
                        }

                    }
                }
                else
                {
                    throw new System.IO.InvalidDataException("Invalid PFI file head: [" + flag + "]");
                }
            }
            catch (Exception ex)
            {
                Error("PFI 文件错误!", ex.Message);
            }
            finally
            {
                // br.Close also closes fs; the separate fs close covers a failure between opening
                // the stream and creating the reader.
                if (br != null)
                {
                    br.Close();
                    br = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks that the file path starts with the base plus
        /// one trailing separator, ignoring case. Example: base C:\Game accepts C:\Game\data\a.pak,
        /// and rejects C:\Game\..\x.dat, which resolves to C:\x.dat, and C:\GameOld\a.pak, which
        /// the added separator keeps from matching. An empty base means the current folder.
        /// </summary>
        private static bool IsPathInFolder(string baseFolder, string filePath)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            baseFull = baseFull.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fileFull = System.IO.Path.GetFullPath(filePath);
            return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Marshals unconditionally to the form thread; it shows the error and closes without
        /// raising appQuit, as the repair thread for this run is only started after the manifest
        /// has loaded.
        /// </summary>
        private void PFI_downloader_EvnDownloadError(int id, string message)
        {
            RunOnFormThread(new OdinRepairGlobal.Del(() =>
                {
                    ErrorDialog ed = new ErrorDialog();
                    ed.SetErrorMessage("下载失败!", message, false);
                    ed.ShowDialog();
                    CloseApp();
                    return;
                }));
        }

        /// <summary>
        /// Startup sequence: make the temp folder, pass the embedded background bitmap to
        /// BitmapRegion.CreateControlRegion, read the two server addresses and the local version,
        /// show the form through InitCtrls, then start downloading Description.xml. A missing
        /// config file or an empty address ends in Error, which closes the form.
        /// </summary>
        private void Form_OdinRepair_Load(object sender, System.EventArgs e)
        {
            //////////////////////////////////////////////////////////////////////////
            // 创建临时工作目录
            if (!System.IO.Directory.Exists(OdinRepairGlobal.TempPath))
            {
                OdinRepairGlobal.CreateFolder(OdinRepairGlobal.TempPath);
            }

            global::Common.BitmapRegion.CreateControlRegion(this, new Bitmap(typeof(Form_OdinRepair), "Images.background.bmp"));


            /////////////////////////////////////////////////////////////////////////
            // 读OdinRepair Config

            string configFile = OdinRepairGlobal.RootPath + "\\OdinRepairConfig.xml";
            if (!System.IO.File.Exists(configFile))
            {
                Error("错误", "读取配置文件失败! [" + configFile + "]\n" + "程序将退出。");
                return;
            }

            IniFile iniLauncher = new IniFile(configFile);

            try
            {
                repairServerURI = iniLauncher.IniReadValue("Repair", "ServerURI");
                versionListURI = iniLauncher.IniReadValue("Repair", "VersionListURI");
            }
            catch (System.Exception ex)
            {
                Error("错误", "Read OdinLauncher config file error! [" + configFile + "] [" + ex.Message + "]");
                return;
            }

            if (string.IsNullOrEmpty(repairServerURI))
            {
                Error("错误", "Error OdinLauncher config file! not find the ServerURI!");
                return;
            }

            if (string.IsNullOrEmpty(versionListURI))
            {
                Error("错误", "Error OdinLauncher config file! not find the VersionListURI!");
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            // 读本地版本号

            string versionFile = OdinRepairGlobal.RootPath + "\\version.xml";
            if (!System.IO.File.Exists(versionFile))
            {
                LogSystem.LogMessage("读取 [" + versionFile + "]");
            }

            IniFile version = new IniFile(versionFile);

            try
            {
                localVersion = version.IniReadValue("ClientVersion", "Version");
                repairVersion = localVersion;
                // Set only on the success path; selecting an entry in the version list sets it as
                // well.
                currentRepairVersionURI = repairServerURI + "/" + localVersion;
            }
            catch (System.Exception ex)
            {
                LogSystem.LogMessage("读取本地版本文件失败! [" + versionFile + "] [" + ex.Message + "]");
                localVersion = "0.0.0.0";
                repairVersion = localVersion;
            }

            InitCtrls();

            versionListLocal = OdinRepairGlobal.TempPath + "\\Description.xml";

            WebClientDownload VersionList_downloader = new WebClientDownload();
            VersionList_downloader.EvnDownloadError += new WebClientDownload.DelegateDownloadError(VersionList_downloader_EvnDownloadError);
            VersionList_downloader.EvnDownloadFinished += new WebClientDownload.DelegateDownloadFinished(VersionList_downloader_EvnDownloadFinished);

            VersionList_downloader.DownloadFile(versionListURI + "/" + "Description.xml", versionListLocal, -1);

            // The version-list handler turns the button off again when no listed version matches
            // the local one.
            cstButton_Repair.Enabled = true;
            colorProgressBar_Repair.Value = 0;
        }

        private void VersionList_downloader_EvnDownloadFinished(int iFileID)
        {
            if (InvokeRequired)
            {
                RunOnFormThread(() => VersionList_downloader_EvnDownloadFinished(iFileID));
                return;
            }

            if (System.IO.File.Exists(versionListLocal))
            {
                comboBoxVersions.Items.Clear();

                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external entities or DTDs that the file
                // references.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(versionListLocal);
                    XmlNode node = doc.DocumentElement.FirstChild;

                    int index = 0;
                    int selectedIndex = -1;
                    while (node != null)
                    {
                        // Only Version elements fill the list, so only they count for the index.
                        if (node.Name.CompareTo("Version") == 0)
                        {
                            // A Version element without an ID attribute makes GetNamedItem return
                            // null, and the resulting exception ends in the error dialog below.
                            string ver = node.Attributes.GetNamedItem("ID").Value;
                            comboBoxVersions.Items.Add(ver);

                            if (ver.CompareTo(localVersion) == 0)
                            {
                                selectedIndex = index;
                            }
                            index++;
                        }

                        node = node.NextSibling;
                    }

                    comboBoxVersions.SelectedIndex = selectedIndex;
                    // -1 means the local version is not on the server list; repair stays off until
                    // the user turns on manual selection and picks a version.
                    if (selectedIndex == -1)
                    {
                        cstButton_Repair.Enabled = false;
                        label_RepairText.ForeColor = Color.Red;
                        label_RepairText.Text = "未能检测到正确的本地版本号!";
                        LogSystem.LogMessage("Error local version! Don't match server version!");
                    }
                }
                catch (Exception ex)
                {
                    Error("读取失败!", "读取版本列表文件失败:" + ex.Message);
                }
            }
        }

        private void VersionList_downloader_EvnDownloadError(int id, string message)
        {
            if (InvokeRequired)
            {
                RunOnFormThread(() => VersionList_downloader_EvnDownloadError(id, message));
                return;
            }

            Error("下载失败!", "下载版本列表文件失败:" + message);
        }

        /// <summary>
        /// Repair thread body. Each pass scans the table for the first entry not yet done, in
        /// Hashtable order rather than manifest order, compares the installed file's MD5 with the
        /// manifest and either marks the entry done or downloads it and blocks until the form
        /// thread has installed it. It ends when no entry is left or appQuit is set.
        /// </summary>
        private void RepairVersion()
        {
            while (!repairDone)
            {
                if (appQuit)
                {
                    break;
                }

                if (arrayHtblFileInfos != null)
                {
                    bool isNeedReDownload = false;

                    string path = string.Empty;
                    currIf = null;

                    IDictionaryEnumerator enumerator = arrayHtblFileInfos.GetEnumerator();
                    FileVerInfo info;
                    while (enumerator.MoveNext())
                    {
                        path = enumerator.Key as string;
                        info = enumerator.Value as FileVerInfo;
                        if (!info.checkDone)
                        {
                            currIf = info;
                            path = path.Replace('/', '\\');
                            break;
                        }
                    }

                    // No unchecked entry is left: report completion, delete the temp folder,
                    // re-enable the controls on the form thread and, when a different version was
                    // repaired, record it in version.xml.
                    if (currIf == null)
                    {
                        SetCurrentStatusText("修复完成!");
                        OdinRepairGlobal.DeleteFolders(OdinRepairGlobal.TempPath);
                        RunOnFormThread(() =>
                        {
                            comboBoxVersions.Enabled = true;
                            checkBoxSelectVersionEnable.Enabled = true;
                            cstButton_Repair.Enabled = true;
                        });


                        if (localVersion.CompareTo(repairVersion) != 0)
                        {
                            string fileName = OdinRepairGlobal.RootPath + "\\version.xml";
                            if (!System.IO.File.Exists(fileName))
                            {
                                System.IO.FileStream tempFile = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                tempFile.Close();
                            }
                            IniFile ini = new IniFile(fileName);
                            ini.IniWriteValue("ClientVersion", "Version", repairVersion);
                        }
                        repairDone = true;
                        break;
                    }

                    // Cleared before each file so a Set left over from the previous download
                    // cannot release the WaitOne below early.
                    WaitEvent.Reset();

                    string localFile = OdinRepairGlobal.RootPath + "\\" + path;
                    // Files with these endings are never compared or downloaded; they fall through
                    // to the else branch and are only counted as done.
                    if (!localFile.ToLower().EndsWith(".upl")
                        //完整性不检查管理工具的文件
                        && !localFile.ToLower().EndsWith("pfi.odin")
                        && !localFile.ToUpper().EndsWith("ODINSYSINFO.INI")
                       )
                    {
                        SetCurrentStatusText("检测文件: " + currIf.name);
                        if (!System.IO.File.Exists(localFile))
                        {
                            isNeedReDownload = true;
                        }
                        else
                        {
                            // 校验文件
                            string md5 = OdinRepairGlobal.GetFileMD5(localFile);
                            // An empty hash from GetFileMD5 is treated like a mismatch and leads
                            // to a download.
                            if (string.IsNullOrEmpty(md5))
                            {
                                isNeedReDownload = true;
                            }
                            else if (md5.CompareTo(currIf.md5) != 0)
                            {
                                isNeedReDownload = true;
                            }
                        }
                    }
                    if (isNeedReDownload)
                    {
                        SetCurrentStatusText("正在修复文件: " + currIf.name);
                        OdinRepairGlobal.reDownloadCount = 0;
                        // The temp target equals currIf.localFileName, which is the file the
                        // completion handler checks and copies.
                        OdinRepairGlobal.CreateFileFolder(OdinRepairGlobal.TempPath + path);
                        downloader.DownloadFile(currIf.fileURI, OdinRepairGlobal.TempPath + path, -1);
                        // Blocks until downloader_EvnDownloadFinished installs the file, or until
                        // Error, the cancel button or a failed RunOnFormThread sets the event
                        // along with appQuit.
                        WaitEvent.WaitOne();
                    }
                    else
                    {
                        // Marshalled because this runs on the repair thread; if the form's window
                        // is gone, RunOnFormThread raises appQuit and the loop ends on its next
                        // pass.
                        RunOnFormThread(() => colorProgressBar_Repair.Value += 1);
                        currIf.checkDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// Manual selection only unlocks the combo box; the current selection and repairVersion
        /// stay as they are.
        /// </summary>
        private void checkBoxSelectVersionEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            if (checkBoxSelectVersionEnable.Checked)
            {
                comboBoxVersions.Enabled = true;
            }
            else
            {
                comboBoxVersions.Enabled = false;
            }
        }

        /// <summary>
        /// A new selection clears the manifest table, so the next repair reloads it for this
        /// version, and points repairVersion and the manifest URI at it. With no selection, only
        /// the repair button is turned off.
        /// </summary>
        private void comboBoxVersions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (comboBoxVersions.SelectedIndex == -1)
            {
                cstButton_Repair.Enabled = false;
            }
            else
            {
                arrayHtblFileInfos.Clear();

                cstButton_Repair.Enabled = true;
                label_RepairText.ForeColor = Color.DarkKhaki;
                label_RepairText.Text = "";
                repairVersion = comboBoxVersions.SelectedItem as string;
                currentRepairVersionURI = repairServerURI + "/" + repairVersion;
            }
        }

        private void Form_OdinRepair_MouseDown(object sender, MouseEventArgs e)
        {
            // 记录鼠标按下时的位置
            mouseClickPoint = e.Location;
        }

        /// <summary>
        /// Moves the window by how far the cursor has moved from its mouse-down point. Example:
        /// pressed at (10, 10) and now at (15, 12), the form moves 5 right and 2 down, which brings
        /// the cursor back to the anchor relative to the form.
        /// </summary>
        private void Form_OdinRepair_MouseMove(object sender, MouseEventArgs e)
        {
            // 按下左键时移动窗口
            if (e.Button == MouseButtons.Left)
            {
                this.Left = this.Left + (e.Location.X - mouseClickPoint.X);
                this.Top = this.Top + (e.Location.Y - mouseClickPoint.Y);
            }
        }


        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container holds the components registered with it, such as the check box created
            // with this.components in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
