/*
 * Installs a game patch from a windowed patcher. On load it reads the file count and the
 * "prev-next" version pair from OdinPatchConfig.xml, finds the install directory from the registry
 * or the path box, and keeps Confirm disabled unless the client's version.xml shows the required
 * previous version. Confirm starts a worker thread that runs Install, whose steps must go in
 * order: extract OdinPatch.xml into RootPath\Decomp, check MD5s against PFI.odin, rebuild packages
 * from .ups diff files, copy everything into the install directory, then apply Deletes.odin, write
 * the new version and move the launcher files across. The three counting steps share
 * installFileCount and drive a progress bar whose Maximum is three times the file count. UI
 * updates from the worker go through OnFormThread. AnalyseAppFile and SplitSelf read a patch block
 * appended to the running executable, located by an offset stored in its last 8 bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OdinManualPatch.Controls;
using OdinRepair.Common;
using Common;

namespace OdinManualPatch
{
    /// <summary>
    /// Implements ISevenZipAction so the extractor created in DecompressionPatch can call back into
    /// this form through ExtractFileCount and the CurCompress properties.
    /// </summary>
    public class FormMain : Form, ISevenZipAction
    {
        /// <summary>
        /// GetUpsPackageInfo compares the first float of each .ups file with this value by exact
        /// equality; any other value makes it skip that file.
        /// </summary>
        public static readonly float UPS_FILEVERSION = 1.10f;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_GamePath;
        private System.Windows.Forms.TextBox textBox_GamePath;
        private OdinManualPatch.Controls.CSTButton cstButton_GamePathBrowser;
        private ColorProgressBar.ColorProgressBar colorProgressBar_MainProgressBar;
        private OdinManualPatch.Controls.CSTButton cstButton_Cancel;
        private OdinManualPatch.Controls.CSTButton cstButton_Confirm;
        private System.Windows.Forms.PictureBox pictureBox_Logo;
        private System.Windows.Forms.Label label_statusText;
        private System.Windows.Forms.RichTextBox richTextBox_fixText;
        private System.Windows.Forms.Label label_InstallPercent;

        private float currentCompressProgress;
        private int currentCompressFileCount;
        private int currentExtractFileCount;
        private int downloadSize;
        /// <summary>
        /// Number of files in the patch, read from OdinPatchConfig.xml. It sets the progress bar
        /// Maximum to three times its value and caps how far each of the three counting phases may
        /// move the bar.
        /// </summary>
        private int downloadFileCount;
        /// <summary>
        /// Switches what Confirm does: false starts an install, true launches the game and closes
        /// the form.
        /// </summary>
        private bool InstallPatchSuccessful;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the path box's TextChanged handler that validates the
        /// directory, the three button clicks, and the form mouse handlers that let the borderless
        /// window be dragged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.label_GamePath = new System.Windows.Forms.Label();
            this.textBox_GamePath = new System.Windows.Forms.TextBox();
            this.pictureBox_Logo = new System.Windows.Forms.PictureBox();
            this.label_statusText = new System.Windows.Forms.Label();
            this.richTextBox_fixText = new System.Windows.Forms.RichTextBox();
            this.label_InstallPercent = new System.Windows.Forms.Label();
            this.cstButton_Confirm = new OdinManualPatch.Controls.CSTButton();
            this.cstButton_Cancel = new OdinManualPatch.Controls.CSTButton();
            this.colorProgressBar_MainProgressBar = new ColorProgressBar.ColorProgressBar();
            this.cstButton_GamePathBrowser = new OdinManualPatch.Controls.CSTButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // label_GamePath
            // 
            this.label_GamePath.AutoSize = true;
            this.label_GamePath.BackColor = System.Drawing.Color.Transparent;
            this.label_GamePath.ForeColor = System.Drawing.Color.DarkKhaki;
            this.label_GamePath.Location = new System.Drawing.Point(23, 337);
            this.label_GamePath.Name = "label_GamePath";
            this.label_GamePath.Size = new System.Drawing.Size(59, 12);
            this.label_GamePath.TabIndex = 0;
            this.label_GamePath.Text = "游戏目录:";
            // 
            // textBox_GamePath
            // 
            this.textBox_GamePath.BackColor = System.Drawing.Color.DimGray;
            this.textBox_GamePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox_GamePath.ForeColor = System.Drawing.Color.Wheat;
            this.textBox_GamePath.Location = new System.Drawing.Point(80, 336);
            this.textBox_GamePath.Name = "textBox_GamePath";
            this.textBox_GamePath.Size = new System.Drawing.Size(233, 14);
            this.textBox_GamePath.TabIndex = 1;
            this.textBox_GamePath.TextChanged += new System.EventHandler(this.textBox_GamePath_TextChanged);
            // 
            // pictureBox_Logo
            // 
            this.pictureBox_Logo.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox_Logo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox_Logo.BackgroundImage")));
            this.pictureBox_Logo.Location = new System.Drawing.Point(149, 61);
            this.pictureBox_Logo.Name = "pictureBox_Logo";
            this.pictureBox_Logo.Size = new System.Drawing.Size(101, 37);
            this.pictureBox_Logo.TabIndex = 7;
            this.pictureBox_Logo.TabStop = false;
            // 
            // label_statusText
            // 
            this.label_statusText.AutoSize = true;
            this.label_statusText.BackColor = System.Drawing.Color.Transparent;
            this.label_statusText.ForeColor = System.Drawing.Color.Gold;
            this.label_statusText.Location = new System.Drawing.Point(22, 383);
            this.label_statusText.Name = "label_statusText";
            this.label_statusText.Size = new System.Drawing.Size(0, 12);
            this.label_statusText.TabIndex = 8;
            // 
            // richTextBox_fixText
            // 
            this.richTextBox_fixText.BackColor = System.Drawing.Color.DimGray;
            this.richTextBox_fixText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox_fixText.ForeColor = System.Drawing.Color.Wheat;
            this.richTextBox_fixText.Location = new System.Drawing.Point(25, 104);
            this.richTextBox_fixText.Name = "richTextBox_fixText";
            this.richTextBox_fixText.ReadOnly = true;
            this.richTextBox_fixText.Size = new System.Drawing.Size(352, 221);
            this.richTextBox_fixText.TabIndex = 9;
            this.richTextBox_fixText.Text = "";
            // 
            // label_InstallPercent
            // 
            this.label_InstallPercent.AutoSize = true;
            this.label_InstallPercent.BackColor = System.Drawing.Color.Transparent;
            this.label_InstallPercent.ForeColor = System.Drawing.Color.NavajoWhite;
            this.label_InstallPercent.Location = new System.Drawing.Point(348, 361);
            this.label_InstallPercent.Name = "label_InstallPercent";
            this.label_InstallPercent.Size = new System.Drawing.Size(17, 12);
            this.label_InstallPercent.TabIndex = 10;
            this.label_InstallPercent.Text = "0%";
            // 
            // cstButton_Confirm
            // 
            this.cstButton_Confirm.ButtonImageClick = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Confirm.ButtonImageClick")));
            this.cstButton_Confirm.ButtonImageDisable = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Confirm.ButtonImageDisable")));
            this.cstButton_Confirm.ButtonImageHover = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Confirm.ButtonImageHover")));
            this.cstButton_Confirm.ButtonImageNormal = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Confirm.ButtonImageNormal")));
            this.cstButton_Confirm.ForeColor = System.Drawing.Color.NavajoWhite;
            this.cstButton_Confirm.Frame = 0;
            this.cstButton_Confirm.Location = new System.Drawing.Point(268, 413);
            this.cstButton_Confirm.Name = "cstButton_Confirm";
            this.cstButton_Confirm.Size = new System.Drawing.Size(60, 21);
            this.cstButton_Confirm.TabIndex = 6;
            this.cstButton_Confirm.Text = "确定";
            this.cstButton_Confirm.UseVisualStyleBackColor = true;
            this.cstButton_Confirm.Click += new System.EventHandler(this.cstButton_Confirm_Click);
            // 
            // cstButton_Cancel
            // 
            this.cstButton_Cancel.ButtonImageClick = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Cancel.ButtonImageClick")));
            this.cstButton_Cancel.ButtonImageDisable = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Cancel.ButtonImageDisable")));
            this.cstButton_Cancel.ButtonImageHover = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Cancel.ButtonImageHover")));
            this.cstButton_Cancel.ButtonImageNormal = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Cancel.ButtonImageNormal")));
            this.cstButton_Cancel.ForeColor = System.Drawing.Color.NavajoWhite;
            this.cstButton_Cancel.Frame = 0;
            this.cstButton_Cancel.Location = new System.Drawing.Point(329, 413);
            this.cstButton_Cancel.Name = "cstButton_Cancel";
            this.cstButton_Cancel.Size = new System.Drawing.Size(60, 21);
            this.cstButton_Cancel.TabIndex = 5;
            this.cstButton_Cancel.Text = "取消";
            this.cstButton_Cancel.UseVisualStyleBackColor = true;
            this.cstButton_Cancel.Click += new System.EventHandler(this.cstButton_Cancel_Click);
            // 
            // colorProgressBar_MainProgressBar
            // 
            this.colorProgressBar_MainProgressBar.BackColor = System.Drawing.SystemColors.GrayText;
            this.colorProgressBar_MainProgressBar.BarColor = System.Drawing.Color.LimeGreen;
            this.colorProgressBar_MainProgressBar.BorderColor = System.Drawing.Color.Black;
            this.colorProgressBar_MainProgressBar.FillStyle = ColorProgressBar.ColorProgressBar.FillStyles.Solid;
            this.colorProgressBar_MainProgressBar.Location = new System.Drawing.Point(23, 357);
            this.colorProgressBar_MainProgressBar.Maximum = 100;
            this.colorProgressBar_MainProgressBar.Minimum = 0;
            this.colorProgressBar_MainProgressBar.Name = "colorProgressBar_MainProgressBar";
            this.colorProgressBar_MainProgressBar.Size = new System.Drawing.Size(323, 19);
            this.colorProgressBar_MainProgressBar.Step = 10;
            this.colorProgressBar_MainProgressBar.TabIndex = 3;
            this.colorProgressBar_MainProgressBar.Value = 0;
            // 
            // cstButton_GamePathBrowser
            // 
            this.cstButton_GamePathBrowser.ButtonImageClick = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_GamePathBrowser.ButtonImageClick")));
            this.cstButton_GamePathBrowser.ButtonImageDisable = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_GamePathBrowser.ButtonImageDisable")));
            this.cstButton_GamePathBrowser.ButtonImageHover = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_GamePathBrowser.ButtonImageHover")));
            this.cstButton_GamePathBrowser.ButtonImageNormal = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_GamePathBrowser.ButtonImageNormal")));
            this.cstButton_GamePathBrowser.ForeColor = System.Drawing.Color.Wheat;
            this.cstButton_GamePathBrowser.Frame = 0;
            this.cstButton_GamePathBrowser.Location = new System.Drawing.Point(316, 331);
            this.cstButton_GamePathBrowser.Name = "cstButton_GamePathBrowser";
            this.cstButton_GamePathBrowser.Size = new System.Drawing.Size(61, 25);
            this.cstButton_GamePathBrowser.TabIndex = 2;
            this.cstButton_GamePathBrowser.Text = "...";
            this.cstButton_GamePathBrowser.UseVisualStyleBackColor = true;
            this.cstButton_GamePathBrowser.Click += new System.EventHandler(this.cstButton_GamePathBrowser_Click);
            // 
            // FormMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ClientSize = new System.Drawing.Size(398, 451);
            this.ControlBox = false;
            this.Controls.Add(this.label_InstallPercent);
            this.Controls.Add(this.richTextBox_fixText);
            this.Controls.Add(this.label_statusText);
            this.Controls.Add(this.pictureBox_Logo);
            this.Controls.Add(this.cstButton_Confirm);
            this.Controls.Add(this.cstButton_Cancel);
            this.Controls.Add(this.colorProgressBar_MainProgressBar);
            this.Controls.Add(this.cstButton_GamePathBrowser);
            this.Controls.Add(this.textBox_GamePath);
            this.Controls.Add(this.label_GamePath);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " patchUpdate";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.DoubleClick += new System.EventHandler(this.FormMain_DoubleClick);
            this.Activated += new System.EventHandler(this.FormMain_Activated);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.Move += new System.EventHandler(this.FormMain_Move);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Every assignment counts as one extracted file, whatever value is assigned:
        /// installFileCount goes up by one and the bar moves while the count is within
        /// downloadFileCount.
        /// </summary>
        public int ExtractFileCount
        {
            get
            {
                return this.currentExtractFileCount;
            }
            set
            {
                this.currentExtractFileCount = value;
                installFileCount ++;       
                // The bar Maximum is 3 × downloadFileCount, so this cap keeps extraction in the
                // first third. With 20 files the Maximum is 60, and extraction moves the bar to at
                // most 20 (33%).
                if (installFileCount <= downloadFileCount)
                    this.InstallUpdate(installFileCount);
            }
        }

        public float  CurCompressProgress
        {
            get
            {
                return this.currentCompressProgress;
            }
            set
            {
                this.currentCompressProgress = value;
            }
        }

        public int CurCompressFileCount
        {
            get
            {
                return this.currentCompressFileCount;
            }
            set
            {
                this.currentCompressFileCount = value;
            }
        }

        public string CurCompressFileName
        {
            get
            {
                return this.currentCompressFileName;
            }
            set
            {
                this.currentCompressFileName = value;
            }
        }

        public void ReportResult(int result, string msg)
        {
            
        }

        /// <summary>
        /// Replaced in FormMain_Load by the registry value when one is found, and later by any
        /// existing directory typed or browsed into the path box.
        /// </summary>
        private string installPath="c:\\Program Files\\pelnoza\\流星蝴蝶剑Online";
         
        /// <summary>
        /// Manifest read from PFI.odin by CheckFiles, keyed by path + name. It is cleared at the
        /// start of each check.
        /// </summary>
        private Hashtable patchCheckInfoArray = new Hashtable();
        private Hashtable patchInfoArray = new Hashtable();

        private string patchVersion = string.Empty;
        /// <summary>
        /// Part before '-' of the patch version. CheckVersion requires version.xml to hold exactly
        /// this string.
        /// </summary>
        private string prevVersion = string.Empty;
        /// <summary>
        /// Part after '-' of the patch version. UpdateClientVersion writes it to version.xml once
        /// the files are in place.
        /// </summary>
        private string nextVersion = string.Empty;
        /// <summary>
        /// Set by whichever install step fails. Install shows it in the message box for that step.
        /// </summary>
        private string errorMessage = string.Empty;
        private string currentCompressFileName = string.Empty;

        public FormMain()
        {
            // Turns off the debug check for cross-thread control access. The install thread still
            // routes its UI changes through OnFormThread.
            CheckForIllegalCrossThreadCalls = false;

            InitializeComponent();

            // Clips the window to the shape of the embedded background bitmap. With ControlBox
            // off, the MouseDown and MouseMove handlers are what let the user move the window.
            BitmapRegion.CreateControlRegion(this, new Bitmap(typeof(FormMain), "Images.background.bmp"));//设置无边窗体
        }

        private const string ODIN_REGISTRY_PATH = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// Order matters here: GetDownloadFileSize must run first because it sets prevVersion, and
        /// installPath must be known before CheckVersion compares versions.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            OMPCommon.Init();

            // Also sets the bar Maximum; if the config file is missing, the counts stay 0 and so
            // does the Maximum.
            this.GetDownloadFileSize();

            object name = null;
            string valueDefault = string.Empty; 
            // Registry.GetValue returns null when the key is absent and returns valueDefault when
            // the key exists without the value. In the second case installPath becomes empty and
            // the path box is left blank.
            name = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SoftWare\\OdinGame\\Path", "InstallPath", valueDefault);

            if (name == null)
            {
                // Second lookup under the 32-bit registry view, for when the key was written by a
                // 32-bit installer on 64-bit Windows.
                name = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SoftWare\\wow6432Node\\OdinGame\\Path", "InstallPath", valueDefault);
            }


            if (name != null)
                installPath = Convert.ToString(name);

            if (!string.IsNullOrEmpty(installPath))
            {
                // Setting Text raises textBox_GamePath_TextChanged, which checks the directory and
                // runs CheckVersion before the explicit call below.
                this.textBox_GamePath.Text = installPath;
            }

            settingFile = new IniFile(OMPCommon.RootPath + "\\OdinLauncher.xml");

            GetChangeList();

            this.CheckVersion();

            // The thread is only created here. The first Confirm click starts it.
            threadInstall = new Thread(new System.Threading.ThreadStart(InstallPatch));
            threadInstall.Priority = ThreadPriority.Normal;
        }

        private void GetChangeList()
        {
            // The text file is read with the system's default ANSI code page. If the file is
            // absent, the notes box stays empty.
            string fileName = OMPCommon.ValidatePath(OMPCommon.RootPath) + "pi.txt";
            if (File.Exists(fileName))
            {
                StreamReader sr = new StreamReader(fileName, Encoding.Default);
                this.richTextBox_fixText.Text = sr.ReadToEnd();
                sr.Close();
            }
        }
        /// <summary>
        /// Reads version.xml in the install directory as an INI file. If the client version
        /// differs, it shows the required version and disables Confirm. It never enables Confirm
        /// itself; callers enable it first.
        /// </summary>
        private void CheckVersion()
        {
            #region 提示不是客户端版本时现在不可以安装
            string versionFile = OMPCommon.ValidatePath(installPath) + "version.xml";
            IniFile currentVersion = new IniFile(versionFile);
            string ClientVersion = currentVersion.IniReadValue("ClientVersion", "Version");
            // Needs an exact string match. For a patch "1.2-1.3", version.xml must contain
            // Version=1.2.
            if (ClientVersion.CompareTo(prevVersion) != 0)
            {
                this.label_statusText.ForeColor = Color.Red;
                this.label_statusText.Text = "版本错误 需要" + prevVersion + "版客户端.";
                this.cstButton_Confirm.Enabled = false;
            }
            #endregion
        }

        private void cstButton_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }

        #region 安装补丁

        /// <summary>
        /// Runs on the worker thread. On success it sets InstallPatchSuccessful and re-enables
        /// Confirm, which the click had disabled, so the next click launches the game. On failure
        /// the flag is set to false.
        /// </summary>
        private void InstallPatch()
        {
            OnFormThread(delegate
            {
                this.label_statusText.ForeColor = Color.Gold;
                this.label_statusText.Text = "正在安装请稍后...";
            });

            if (this.Install() == true)
            {
                OnFormThread(delegate
                {
                    this.label_statusText.ForeColor = Color.DarkGreen;
                    this.label_statusText.Text = "补丁安装成功! 可以点击确定按钮启动游戏。";
                    // The flag is set in the same UI-thread call that re-enables Confirm, so any
                    // click that follows already sees true.
                    this.InstallPatchSuccessful = true;

                    this.cstButton_Confirm.Enabled = true;
                });
                return;
            }

            OnFormThread(delegate
            {
                this.label_statusText.ForeColor = Color.DarkRed;
                this.label_statusText.Text = "补丁安装失败!";
                this.InstallPatchSuccessful = false;
            });
        }

        /// <summary>
        /// Runs the call on the form's thread and waits for it. Once the form's window is gone (closing
        /// or disposed) the call is dropped and the install goes on.
        /// </summary>
        private void OnFormThread(MethodInvoker call)
        {
            try
            {
                // Invoke blocks the worker until the delegate has run. The exception filter
                // swallows only the InvalidOperationException raised when the form is disposed or
                // has no handle; any other one still propagates.
                Invoke(call);
            }
            catch (InvalidOperationException) when (IsDisposed || !IsHandleCreated)
            {
            }
        }

        /// <summary>
        /// Unpacks the block appended to the executable. It needs OMPFileHeaderOffset, which
        /// AnalyseAppFile sets, so it must run after it. The patch config goes to TempPath, and
        /// each listed file is streamed out in 2048-byte chunks.
        /// </summary>
        private void SplitSelf()
        {
            string strCurAppPath = Application.ExecutablePath;              //获取自身路径

            FileStream fs = null;
            BinaryReader br = null;

            try
            {
                fs = new FileStream(strCurAppPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                br = new BinaryReader(fs);
                br.BaseStream.Seek(OMPFileHeaderOffset, SeekOrigin.Begin);          //跳到自定义数据段开始位置

                string strHead = string.Empty;
                // BinaryReader defaults to UTF-8, so three ASCII marker bytes come back as three
                // chars.
                strHead += br.ReadChar();
                strHead += br.ReadChar();
                strHead += br.ReadChar();

                // A missing marker only logs and returns; nothing is extracted.
                if (strHead.CompareTo("OMP") != 0)
                {
                    LogSystem.LogMessage("Error! error OMP file format!");
                    return;
                }
                   

                br.ReadInt32();
                this.patchVersion = br.ReadString();
                // "1.2-1.3" splits into prev "1.2" and next "1.3". With no '-', IndexOf returns
                // -1, Substring throws, and the empty catch below ends the method.
                this.prevVersion = patchVersion.Substring(0, patchVersion.IndexOf('-'));
                this.nextVersion = patchVersion.Substring(patchVersion.IndexOf('-') + 1);
                // The fields follow a fixed order: file count, file-list offset, a flag, then pi
                // offset and length, then patch-config offset and length. Each must be read in
                // sequence to reach the next.
                int fileCount = br.ReadInt32();
                long FileListOffset = br.ReadInt64();
                br.ReadBoolean();
                long PiOffset = br.ReadInt64();
                long PiDataLength = br.ReadInt64();
                long PatchOffset = br.ReadInt64();
                long PatchDataLength = br.ReadInt64();


                br.BaseStream.Position = PatchOffset;
                string PatchConfig = OMPCommon.ValidatePath(OMPCommon.TempPath) + "OdinPatchConfig.xml";

                OMPCommon.DeleteFile(PatchConfig);

                FileStream PatchConfigFs = new System.IO.FileStream(PatchConfig, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                BinaryWriter PatchConfigBw = new BinaryWriter(PatchConfigFs);
                byte[] buffer = new byte[PatchDataLength];
                buffer = br.ReadBytes((int)PatchDataLength);
                PatchConfigBw.Write(buffer);
                PatchConfigBw.Close();
                PatchConfigFs.Close();
                
                
                br.BaseStream.Position = FileListOffset;       //跳到文件列表位置
                long curPos = 0;
                long DATA_BUFFER_SIZE = 2048;

                byte[] dataBuffer = new byte[DATA_BUFFER_SIZE];

                for (int i = 0; i < fileCount; i++)
                {
                    string fileName = br.ReadString();                  //读取文件名
                    long FileLength = br.ReadInt64();                  //读取文件长度
                    long FileContentOffset = br.ReadInt64();           //读取文件内容偏移地址
                    curPos = br.BaseStream.Position;            //保存当前遍历的文件指针位置

                    string targetFile =   OMPCommon.TempPath + fileName;//文件存储路径
                    if (fileName.ToUpper().EndsWith(".DLL"))
                    {
                        // DLLs are written beside the patcher in RootPath instead of TempPath.
                        targetFile = OMPCommon.RootPath + "\\" + fileName;
                    }
                         

                    br.BaseStream.Position = FileContentOffset;    // 跳转到文件内容存储的偏移地址

                    OMPCommon.DeleteFile(OMPCommon.TempPath + fileName);

                    FileStream fileCtx = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.Write);
                   
                    // The first chunk is the smaller of the file length and the buffer size. A
                    // 5000-byte file is copied as 2048, 2048 and then 904 bytes.
                    long readSize = (FileLength > DATA_BUFFER_SIZE ? DATA_BUFFER_SIZE : FileLength);


                    long readTotalLength = 0;
                    while (readTotalLength < FileLength)
                    {
                        dataBuffer = br.ReadBytes((int)readSize);
                        fileCtx.Write(dataBuffer, 0, (int)readSize);
                        readTotalLength += readSize;

                        readSize = (FileLength - readTotalLength) > DATA_BUFFER_SIZE ? DATA_BUFFER_SIZE : (FileLength - readTotalLength);
                    }
                    
                    fileCtx.Close();

                    br.BaseStream.Position = curPos;           //回到文件列表的位置，以便读取下一个文件

                }

            }
            catch (Exception e)
            {

            }
            finally
            {
                br.Close();
                fs.Close();
            }
        }


        /// <summary>
        /// Finds the appended block through the Int64 offset in the last 8 bytes of the executable.
        /// It checks for the "OMP" marker, shows the patch version as the window title and, when
        /// the flag is set, extracts pi.txt into TempPath and loads it into the notes box.
        /// </summary>
        private void AnalyseAppFile()
        {
            string strCurAppPath = Application.ExecutablePath;              //获取自身路径

            FileStream fs = null;
            BinaryReader br = null;

            try
            {
                fs = new FileStream(strCurAppPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                br = new BinaryReader(fs);
                // Only the offset itself lives at the end of the file; every other field is read
                // relative to it.
                br.BaseStream.Position = br.BaseStream.Length - 8;

                OMPFileHeaderOffset = br.ReadInt64();
                br.BaseStream.Position = OMPFileHeaderOffset;

                string strHead = string.Empty;
                strHead += br.ReadChar();
                strHead += br.ReadChar();
                strHead += br.ReadChar();

                if (strHead.CompareTo("OMP") == 0)
                {
                    br.ReadInt32();
                    this.patchVersion = br.ReadString();
                    this.Text = patchVersion;
                    this.prevVersion = patchVersion.Substring(0, patchVersion.IndexOf('-'));
                    this.nextVersion = patchVersion.Substring(patchVersion.IndexOf('-') + 1);
                    int fileCount = br.ReadInt32();
                    long FileListOffset = br.ReadInt64();

                    bool isPi = br.ReadBoolean();

                    // The pi offset and length follow only when this flag is true, so they are not
                    // read otherwise.
                    if (isPi == true)
                    {
                        long PiOffset = br.ReadInt64();
                        long PiDataLength = br.ReadInt64();

                        br.BaseStream.Position = PiOffset;
                        string PiFile = OMPCommon.ValidatePath(OMPCommon.TempPath) + "pi.txt";
                        OMPCommon.DeleteFile(PiFile);
                        FileStream PiFs = new System.IO.FileStream(PiFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                        BinaryWriter PiBw = new BinaryWriter(PiFs);
                        byte[] buffer = new byte[PiDataLength];
                        buffer = br.ReadBytes((int)PiDataLength);
                        PiBw.Write(buffer);
                        PiBw.Flush();
                        if (PiBw != null)
                        {
                            PiBw.Close();
                        }
                        if (PiFs != null)
                        {
                            PiFs.Close();
                        }

                        // This reader uses StreamReader's default UTF-8 decoding.
                        StreamReader sr = new StreamReader(PiFile);
                        this.richTextBox_fixText.Text = sr.ReadToEnd();
                        sr.Close();
                    }
                }

                br.Close();
                fs.Close();
            }
            catch (Exception e)
            {

            }
            finally
            {
                br.Close();
                fs.Close();
            }
        }
        #endregion
        #region 安装过程

        /// <summary>
        /// 解压补丁
        /// </summary>
        /// <returns></returns>
        private bool DecompressionPatch()
        {
            LogSystem.LogMessage("正在解压缩升级包文件...");

            string patchfile = Common.OMPCommon.ValidatePath(OMPCommon.RootPath) + "OdinPatch.xml";
            if (File.Exists(patchfile))
            {
                Common.SevenZipHelper sz = new SevenZipHelper(this);
                sz.Extract(patchfile, OMPCommon.RootPath + "\\Decomp\\");
            }
            else
            {
                this.errorMessage = "压缩文件不存在! [" + patchfile + "]";
                return false;
            }

            LogSystem.LogMessage("解压升级包完成.");

            return true;
        }

        /// <summary>
        /// 检查文件正确性.
        /// </summary>
        /// <returns></returns>
        private bool CheckFiles()
        {
            string patchDir = OMPCommon.RootPath + "\\Decomp\\";

            if (!Directory.Exists(patchDir))
            {
                LogSystem.LogMessage("未能找到目录" + patchDir);
                errorMessage = "未能找到目录" + patchDir;
                return false;
            }

            string pfiFile = patchDir + "PFI.odin";
            if (!File.Exists(pfiFile))
            {
                LogSystem.LogMessage("未能找到文件" + pfiFile);
                errorMessage = "未能找到文件" + pfiFile;
                return false;
            }

            FileStream fs = null;
            BinaryReader br = null;

            this.patchCheckInfoArray.Clear();

            try
            {
                fs = new FileStream(pfiFile, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);

                string head = br.ReadString();
                string version = br.ReadString();

                if (head.CompareTo("PFI") == 0 && version.CompareTo("1.0.0.0") == 0)
                {
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        Common.patchCheckInfo pci = new Common.patchCheckInfo();
                        pci.name = br.ReadString();
                        pci.path = br.ReadString();
                        pci.md5 = br.ReadString();
                        pci.timeCreated = br.ReadString();
                        pci.timeLastModify = br.ReadString();
                        // The key is path + name, and only the first entry with a given key is
                        // kept.
                        string key = pci.path + pci.name;
                        if (this.patchCheckInfoArray[key] == null)
                        {
                            this.patchCheckInfoArray.Add(key, pci);
                        }
                    }
                }
                else
                {
                    LogSystem.LogMessage("PFI文件标识或版本错误!");
                    errorMessage = "PFI文件标识或版本错误!";
                    return false;
                }

            }
            catch (Exception e)
            {
                LogSystem.LogMessage("读取PFI文件发生问题: " + e.Message);
                errorMessage = "读取PFI文件发生问题: " + e.Message;
                return false;
            }
            finally
            {
                if (br != null)
                {
                    br.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }
            }


            List<string> list = new List<String>(Directory.GetFiles(patchDir, "*", SearchOption.AllDirectories));

            bool result = true;
            string path = string.Empty;
            foreach(string f in list)
            {
                //文件
                path = f.Substring(patchDir.Length).TrimStart('/').Replace('/', '\\');
                if(path.ToLower().EndsWith("pfi.odin"))
                {//PFI Flag file.
                    continue;
                }
                if(f.ToUpper().EndsWith(".UPK") || f.ToUpper().EndsWith(".UMAP"))
            {
                    // Looks for the .ups by file name only, directly under OdinGame\Content. For
                    // ...\Decomp\OdinGame\Content\Maps\X.umap it checks
                    // Decomp\OdinGame\Content\X.ups; when that exists the package is skipped,
                    // since MergeU3ResFiles rebuilds it later.
                    string upsPath = f.Substring(0, f.LastIndexOf("."));
                    upsPath += ".ups";
                    upsPath = upsPath.Substring(upsPath.LastIndexOf("\\") + 1);
                    upsPath = patchDir + "OdinGame\\Content\\" + upsPath;
                    if(File.Exists(upsPath))
                    {
                        continue; //its a updated upk file. .ups try to read later.
                    }
                }
                if (this.patchCheckInfoArray[path] != null)
                {
            Common.patchCheckInfo pci = (Common.patchCheckInfo)this.patchCheckInfoArray[path];
                    string md5 = OMPCommon.GetFileMD5(f);

                    // Hashes are compared case-insensitively, so a manifest hash in lower case
                    // still matches.
                    if (pci.md5.ToUpper().CompareTo(md5.ToUpper()) != 0)
                    {
                        LogSystem.LogMessage("校验文件时发现错误: " + f + " 校验码不一致!");
                        errorMessage = "校验文件时发现错误: " + f + " 校验码不一致!";
                        result = false;
                    }
                }

                installFileCount++;
                
                // The counter continues from extraction, so with 20 files this phase moves the bar
                // from about 20 up to at most 40.
                if (installFileCount <= downloadFileCount * 2)
                    this.InstallUpdate(installFileCount);
            }

            if (result == false)
            {
                LogSystem.LogMessage("文件校验失败!");
                errorMessage = "文件校验失败!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it forwards itself through
        /// OnFormThread. The value is clamped to Maximum, then shown as a whole percent: with
        /// Maximum 60 and iCount 45 the label reads 75%.
        /// </summary>
        private void InstallUpdate(int iCount)
        {
            if (InvokeRequired)
            {
                OnFormThread(delegate { InstallUpdate(iCount); });
                return;
            }

            if (iCount > colorProgressBar_MainProgressBar.Maximum)
                iCount = colorProgressBar_MainProgressBar.Maximum;

            this.colorProgressBar_MainProgressBar.Value = iCount;
            float fPercent = (((float)colorProgressBar_MainProgressBar.Value / (float)colorProgressBar_MainProgressBar.Maximum) * 100);
            int iSPercent = (int)fPercent;
            this.label_InstallPercent.Text = Convert.ToString(iSPercent) + "%";

        }

        /// <summary>
        /// The config is binary: a header string, Int32 total size, Int32 file count, then the
        /// "prev-next" version string. Read errors are shown in a message box and loading continues
        /// with whatever was already set.
        /// </summary>
        private void GetDownloadFileSize()
        {
            string patchConfig = OMPCommon.ValidatePath(OMPCommon.RootPath) + "OdinPatchConfig.xml";
            if (File.Exists(patchConfig))
            {
                FileStream fs = null;
                BinaryReader br = null;

                try
                {
                    fs = new FileStream(patchConfig, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    string strHead = br.ReadString();
                    int iDownloadSize = br.ReadInt32();
                    int iFileCount = br.ReadInt32();
                    string patchVersion = br.ReadString();
                    this.prevVersion = patchVersion.Substring(0, patchVersion.IndexOf('-'));
                    this.nextVersion = patchVersion.Substring(patchVersion.IndexOf('-') + 1);
                    this.downloadSize = iDownloadSize;
                    this.downloadFileCount = iFileCount;

                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.Message);
                }
                finally
                {
                    if (br != null)
                        br.Close();
                    if (fs != null)
                        fs.Close();
                }
            }

            LogSystem.LogMessage("更新文件总数量: " + Convert.ToString(downloadFileCount));
            LogSystem.LogMessage("更新文件总大小: " + Convert.ToString(downloadSize));

            // Three phases each add up to downloadFileCount to the counter: extraction, checking
            // and replacing.
            this.colorProgressBar_MainProgressBar.Maximum = downloadFileCount * 3;
        }

        //UE3资源合并方式和v1的方式不一样，UE3有自己的下载补丁处理方式，在这里以UPK 处理全部并且发布.
        private bool MergeU3ResFiles()
        {
            string SrcAPath = OMPCommon.RootPath + "\\Decomp";
            if (!Directory.Exists(SrcAPath))
                return false;
           
            string DestDiskPath = OMPCommon.ValidatePath(OMPCommon.RootPath);
            string SrcPath = OMPCommon.ValidatePath(SrcAPath);
            string UpkDir = SrcAPath;

            string UpkLocalCopyDir = OMPCommon.ValidatePath(OMPCommon.ValidatePath(OMPCommon.TempPath) + "UPKCopyDir");

            string[] upss = Directory.GetFiles(UpkDir, "*.ups", System.IO.SearchOption.AllDirectories);
            // No .ups files means nothing to merge, which counts as success.
            if (upss == null || upss.Length == 0)
            {
                LogSystem.LogMessage("MergeU3Res stop don't find ups files!");
                return true;
            }

            if (!(Directory.Exists(DestDiskPath)))
            {
                LogSystem.LogMessage("合并u3资源文件出现问题: [本地upk目录不存在!]");
                errorMessage = "合并u3资源文件出现问题: [本地upk目录不存在!]";
                return false;
            }

            if (!(Directory.Exists(UpkDir)))
            {
                LogSystem.LogMessage("合并u3资源文件出现问题: [ups更新文件目录不存在]");
                errorMessage = "合并u3资源文件出现问题: [ups更新文件目录不存在]";
                return false;
            }

            sPackageInfo curUpk = null;

            try
            {
                // curUpk tracks the package being processed, so the catch below can name it in the
                // message.
                foreach (string upsFile in upss)
                {
                    sPackageInfo pkgInfo = this.GetUpsPackageInfo(upsFile);
                    if (pkgInfo == null) continue;
                    if (pkgInfo.IsDeleted()) continue;
                
                    curUpk = pkgInfo;

                    string upkFile = pkgInfo.strFile;
                    // Example paths for strRelDir "OdinGame\Content\" and strFile "A.upk": the
                    // installed file is installPath\OdinGame\Content\A.upk, the copy goes to
                    // TempPath\UPKCopyDir\OdinGame\Content\A.upk, and the output is
                    // RootPath\Decomp\OdinGame\Content\A.upk.
                    string upkLocalFileName = OMPCommon.ValidatePath(this.installPath) + pkgInfo.strRelDir + pkgInfo.strFile;
                    string upkLocalCopyName = UpkLocalCopyDir + pkgInfo.strRelDir + pkgInfo.strFile;
                    string newUpkFileName = SrcPath + pkgInfo.strRelDir + upkFile;
                    
                    //对本地文件复制一份后再对复制的本地文件进行操作. 使用新的文件名进行操作.
                    if (File.Exists(upkLocalCopyName))
                    {
                        OMPCommon.DeleteFile(upkLocalCopyName);                        
                    }

                    if (!Directory.Exists(UpkLocalCopyDir + pkgInfo.strRelDir))
                    {
                        OMPCommon.CreateFileFolder(upkLocalCopyName);
                    }
                    // From here on, all reads come from the temp copy.
                    OMPCommon.CopyFile(upkLocalFileName, upkLocalCopyName);
                    upkLocalFileName = upkLocalCopyName;

                    OMPCommon.CreateFileFolder(newUpkFileName);                     //用新文件替换之前的文件.

                    long NewFileLength = pkgInfo.nLength;
   
                    // FileMode.Create truncates any file already extracted at the output path.
                    using (FileStream newFs = new FileStream(newUpkFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    using (BinaryWriter newBw = new BinaryWriter(newFs))
                    {
                        FileStream oldFs = null;             //实际使用当前文件目录下的本地源文件来进行写复制操作.
                        // Without an old file, no length is set and no old bytes are copied; only
                        // dirty sections are written.
                        if (File.Exists(upkLocalFileName))
                        {
                             oldFs = new FileStream(upkLocalFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                        else
                        {
                            oldFs = null;
                        } 
                        BinaryReader oldBr = oldFs != null ? new BinaryReader(oldFs) : null;
                       
                        try
                        {
                            if (oldFs != null)
                            {
                                newFs.SetLength(NewFileLength);             //新文件大小规划下按照UPK工具中的文件大小.
                                // Bytes before the dirty range are the same in old and new files.
                                // With iByteBgn 1000, bytes 0 to 999 are copied as they are.
                                if (pkgInfo.dirtyRange.iByteBgn > 0)
                                {
                                    oldBr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                                    byte[] aData = oldBr.ReadBytes(pkgInfo.dirtyRange.iByteBgn);
                                    newBw.Seek( 0, System.IO.SeekOrigin.Begin);
                                    newBw.Write(aData, 0,pkgInfo.dirtyRange.iByteBgn);

                                }
                                // The tail after the dirty range is aligned to the end of each
                                // file. With new length 10000, iByteEnd 8000 and old length 9500,
                                // 2000 bytes are read from old offset 7500 and written at 8000.
                                if (pkgInfo.dirtyRange.iByteEnd > 0 && pkgInfo.dirtyRange.iByteEnd < NewFileLength)
                                {
                                    int dirtyEnd = pkgInfo.dirtyRange.iByteEnd;
                                    int dataLength = (int)NewFileLength - dirtyEnd;
                                    int fileEnd = (int)oldBr.BaseStream.Length - dataLength;
                                    oldBr.BaseStream.Seek(fileEnd, SeekOrigin.Begin);
                                    byte[] aData = oldBr.ReadBytes(dataLength);
                                    newBw.Seek(dirtyEnd, System.IO.SeekOrigin.Begin);
                                    newBw.Write(aData, 0, dataLength);
                                }
                            }
                            #region 状态更新进度.

                            foreach (sUpkObjInfo obj in pkgInfo.aObjs.Values)
                            {
                                foreach (sUpkSubObjInfo sub in obj.aSubObjs.Values)
                                {
                                    if (sub.nOffset >= 0 && sub.nBytes > 0)
                                    {
                                        // A sub-object is rewritten if it carries dirty sections,
                                        // if either range bound is negative, or if its span
                                        // [nOffset, nOffset+nBytes] touches the dirty range.
                                        if (sub.aDirtySects.Count > 0 ||
                                            pkgInfo.dirtyRange.iByteBgn < 0 ||
                                            pkgInfo.dirtyRange.iByteEnd < 0 ||
                                            ((sub.nOffset + sub.nBytes) >= pkgInfo.dirtyRange.iByteBgn &&
                                                    sub.nOffset < pkgInfo.dirtyRange.iByteEnd))
                                        {
                                            if (oldBr != null && sub.nOffsetOld >= 0 && sub.nBytesOld > 0)
                                            {
                                                oldBr.BaseStream.Seek(sub.nOffsetOld, System.IO.SeekOrigin.Begin);
                                                byte[] aData = oldBr.ReadBytes(sub.nBytesOld);
                                                newBw.Seek(sub.nOffset, System.IO.SeekOrigin.Begin);
                                                // Old bytes are copied at most up to the new size.
                                                // With nBytesOld 300 and nBytes 200, only 200 bytes
                                                // are written.
                                                int nLength = sub.nBytesOld;
                                                if (nLength > sub.nBytes)
                                                    nLength = sub.nBytes;
                                                newBw.Write(aData, 0, nLength);
                                            }

                                            // Dirty sections are written after the old bytes, so
                                            // their data wins where the two overlap.
                                            foreach (sSectObjData dat in sub.aDirtySects)
                                            {
                                                newBw.BaseStream.Seek(dat.nOffset, System.IO.SeekOrigin.Begin);
                                                newBw.Write(dat.pData);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        finally
                        {
                            // Closes the old copy even when writing fails; the outer catch then
                            // reports the package.
                            if(oldBr != null)
                                oldBr.Close();
                            if (oldFs != null)
                                oldFs.Close();
                        }

                        newBw.Flush();
                    }
                }
            }
            catch (Exception ee)
            {
                string upkName = curUpk != null ? curUpk.strFile : string.Empty;
                string msg = string.Format("合并u3资源文件{0}出现问题: [{1}]", upkName, ee.Message);
                LogSystem.LogMessage(msg);
                msg = string.Format("安装资源文件'{0}'失败，请运行完整性校验工具确定您的客户端文件是否已遗失或损坏。", upkName);
                MessageBox.Show(msg);
                errorMessage = msg;
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads in fixed order: version float, Int32 flag, name, Int64 new length, dirty begin and
        /// end, relative directory, then the objects with their sub-objects and dirty sections. A
        /// version mismatch returns null. For a deleted package, no objects are read.
        /// </summary>
        private sPackageInfo GetUpsPackageInfo(string strUps)
        {
            FileStream iofobj = new FileStream(strUps, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader ior = new BinaryReader(iofobj);

            float v = ior.ReadSingle();
            if (v != UPS_FILEVERSION)
            {
                LogSystem.LogMessage(string.Format("UPS文件'{0}'版本错误无法读取!", strUps));
                ior.Close();
                iofobj.Close();
                return null;
            }

            int bflag = ior.ReadInt32();
            string strName = ior.ReadString();

            string strTruName = System.IO.Path.GetFileNameWithoutExtension(strUps);

            long nLength = ior.ReadInt64();
            int nDirtyBgn = ior.ReadInt32();
            int nDirtyEnd = ior.ReadInt32();

            string strRelDir = ior.ReadString();

            // The package name passed in is the .ups file's base name followed by the name stored
            // in the file.
            sPackageInfo pk = new sPackageInfo(strTruName + strName, strRelDir);
            pk.nLength = nLength;

            pk.dirtyRange.iByteBgn = nDirtyBgn;
            pk.dirtyRange.iByteEnd = nDirtyEnd;

            //object_count

            int nObjCnt = ior.ReadInt32();
            if (!pk.IsDeleted())
            {
                for (int i = 0; i < nObjCnt; i++)
                {
                    sUpkObjInfo obj = new sUpkObjInfo();
                    obj.strName = ior.ReadString();

                    int flags = ior.ReadInt32();
                    int ClassIndex = ior.ReadInt32();
                    int nSubObjCnt = ior.ReadInt32();
                    // Objects with no sub-objects are never stored in aObjs. Objects and
                    // sub-objects with the same name overwrite earlier ones.
                    if (nSubObjCnt > 0)
                    {
                        for (int j = 0; j < nSubObjCnt; j++)
                        {
                            sUpkSubObjInfo sub = new sUpkSubObjInfo();
                            sub.nVersion = ior.ReadInt32();
                            sub.strName = ior.ReadString();
                            sub.nOffset = ior.ReadInt32();
                            sub.nBytes = ior.ReadInt32();
                            sub.nOffsetOld = ior.ReadInt32();
                            sub.nBytesOld = ior.ReadInt32();
                            //读取子对象数据.
                            if (sub.nBytes > 0)
                            {
                                int nSectCnt = ior.ReadInt32();
                                for (int n = 0; n < nSectCnt; n++)
                                {
                                    sSectObjData dat = new sSectObjData(0);
                                    dat.nOffset = ior.ReadInt32();
                                    int nDataLen = ior.ReadInt32();
                                    if (nDataLen > 0)
                                    {
                                        dat.pData = ior.ReadBytes(nDataLen);
                                    }
                                    sub.aDirtySects.Add(dat);
                                }
                            }
                            obj.aSubObjs[sub.strName] = sub;
                        }
                        pk.aObjs[obj.strName] = obj;
                    }
                }
            }
            ior.Close();
            iofobj.Close();
            return pk;
        }

        /// <summary>
        /// Copies every extracted file except the .ups, Deletes.odin and PFI.odin control files
        /// into installPath, keeping the relative layout. The first failure stops the loop, leaving
        /// files already copied in place.
        /// </summary>
        private bool ReplaceFiles()
        {
            LogSystem.LogMessage("替换文件...");

            string decompDir = OMPCommon.RootPath + "\\Decomp";

            if (Directory.Exists(decompDir))
            {
                List<string> list = new List<String>(Directory.GetFiles(decompDir, "*", SearchOption.AllDirectories));
                foreach (string file in list)
                {
                    try
                    {
                        if (file.EndsWith(".ups") || file.EndsWith("Deletes.odin") || file.EndsWith("PFI.odin")) continue;
                        string path = file.Substring(decompDir.Length);
                        string desFile = this.installPath + "\\" + path;
                        string desDir = Path.GetDirectoryName(desFile);

                        if (!Directory.Exists(desDir))
                        {
                            Directory.CreateDirectory(desDir);
                        }

                        // A directory occupying the target name is removed so the file can be
                        // written there.
                        if (Directory.Exists(desFile))
                        {
                            OMPCommon.DeleteFolders(desFile, false);
                        }

                        if (File.Exists(desFile))
                        {
                            // Clears read-only and similar attributes so the overwrite does not
                            // fail.
                            File.SetAttributes(desFile, FileAttributes.Normal);
                        }

                        File.Copy(file, desFile, true);

                        installFileCount++;

                        // The counter continues from checking, so this phase fills the last third
                        // of the bar.
                        if (installFileCount <= downloadFileCount * 3)
                            this.InstallUpdate(installFileCount);
                    }

                    catch (Exception e)
                    {
                        LogSystem.LogMessage("替换文件发生问题: " + e.Message);
                        MessageBox.Show("安装过程中替换文件发生问题,请重新启动更新器重新安装.");
                        // Writes Succeeded=0 to the launcher's settings file on failure.
                        settingFile.IniWriteValue("ClientUpdate", "Succeeded", "0");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes.odin lists directories, then files, each block led by an Int32 count, all
        /// relative to installPath. After applying it, this writes the new version, removes the
        /// archive, the config and Decomp, and moves the launcher files into the install directory.
        /// It returns false only when Decomp is missing or the list cannot be read.
        /// </summary>
        private bool DeleteVersionFiles()
        {
            LogSystem.LogMessage("删除旧版本文件...");
            string decomDir = OMPCommon.RootPath + "\\Decomp";

            if (!Directory.Exists(decomDir))
                return false;

            //删除操作在文件替换的时候已经直接完成了.这里删除之前记录的需要在该版本删除的文件名
            string deleteFile = decomDir + "\\Deletes.odin";
            if (File.Exists(deleteFile))
            {
                //删除文件

                FileStream fs = null;
                BinaryReader br = null;

                
                

                try
                {
                    fs = new FileStream(deleteFile, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    int dirCount = br.ReadInt32();
                    for (int i = 0; i < dirCount; i++)
                    {
                        string dir = br.ReadString();
                        OMPCommon.DeleteFolders(installPath + "\\" + dir, false);
                    }

                    int fileCount = br.ReadInt32();
                    for (int i = 0; i < fileCount; i++)
                    {
                        string fileName = br.ReadString();
                        OMPCommon.DeleteFile(installPath + "\\" + fileName);
                    }
                }
                catch (Exception e)
                {
                    LogSystem.LogMessage("删除旧版本文件发生问题 !!! " + e.Message);
                    return false;
                }
                finally
                {
                    if (br != null)
                        br.Close();

                    if (fs != null)
                        fs.Close();
                }
                LogSystem.LogMessage("删除旧版本文件完成!");
            }

            // This runs whether or not the list existed.
            OMPCommon.DeleteFile(deleteFile);

            LogSystem.LogMessage("替换文件完成! 开始修改本地版本号...");

            // The version is written only after every file is in place. From then on, CheckVersion
            // expects the next patch's previous version.
            this.UpdateClientVersion();

            LogSystem.LogMessage("修改本地版本号结束!");

            LogSystem.LogMessage("删除临时文件夹: " + decomDir);

            OMPCommon.DeleteFile(OMPCommon.ValidatePath(OMPCommon.RootPath) + "OdinPatch.xml");
            OMPCommon.DeleteFile(OMPCommon.ValidatePath(OMPCommon.RootPath) + "OdinPatchConfig.xml");
            Common.OMPCommon.DeleteFolders(decomDir, false);

            CopyFileToClientVersion("OdinLauncher.exe");
            CopyFileToClientVersion("OdinLauncher.xml");
            CopyFileToClientVersion("Common.dll");
            CopyFileToClientVersion("OdinRepair.exe");
            CopyFileToClientVersion("OdinRepairConfig.xml");
            CopyFileToClientVersion("Detector.exe");

            return true;
        }

        /// <summary>
        /// Moves the file from RootPath into installPath, replacing any existing copy. If both
        /// paths are the same, it does nothing, since the patcher is then running in the install
        /// directory. Errors are only logged.
        /// </summary>
        private void CopyFileToClientVersion(string fileName)
        {
            try
            {
                string patchFile = Common.OMPCommon.ValidatePath(OMPCommon.RootPath) + fileName;
                if (File.Exists(patchFile))
                {
                    string desFile = Common.OMPCommon.ValidatePath(this.installPath) + fileName;

                    // Upper-casing both paths makes the comparison ignore case, as Windows paths
                    // do.
                    if (desFile.ToUpper().CompareTo(patchFile.ToUpper()) == 0)
                    {
                        return;
                    }

                    if (File.Exists(desFile))
                    {
                        OMPCommon.DeleteFile(desFile);
                    }

                    File.SetAttributes(patchFile, FileAttributes.Normal);
                    File.Move(patchFile, desFile);
                }
            }
            catch (System.Exception err)
            {
                LogSystem.LogMessage("CopyFileToClientVersion error :" + err.ToString());
            }

        }

        /// <summary>
        /// Creates an empty version.xml when none exists, so the INI write has a file to update.
        /// For a patch "1.2-1.3", Version becomes 1.3.
        /// </summary>
        private void UpdateClientVersion()
        {
            string versionFile = this.installPath + "\\version.xml";
            if (!File.Exists(versionFile))
            {
                FileStream fileCreate = new FileStream(versionFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                fileCreate.Close();
            }

            IniFile versionFileObj = new IniFile(versionFile);
            versionFileObj.IniWriteValue("ClientVersion", "Version", this.nextVersion);
        }

        /// <summary>
        /// Runs on the worker thread. Each step needs the Decomp contents left by the steps before
        /// it. The first failure shows a message box naming the step and stops.
        /// </summary>
        private bool Install()
        {
            //开始解压缩文件
            if (!DecompressionPatch())
            {
                MessageBox.Show("解压文件错误: " + errorMessage);
                return false;
            }

            //开始对解压缩后的文件进行校验工作
            if (!CheckFiles())
            {
                MessageBox.Show("校验文件错误: " + errorMessage);
                return false;
            }



            if (!MergeU3ResFiles())
            {
                MessageBox.Show("合并UPK资源错误: " + errorMessage);
                return false;
            }

            //开始对文件进行替换
            if (!ReplaceFiles())
            {
                MessageBox.Show("替换文件错误: " + errorMessage);
                return false;
            }


            //开始删除旧的版本文件
            if (!DeleteVersionFiles())
            {
                MessageBox.Show("删除临时文件错误: " + errorMessage);
                return false;
            }

            // Fills the bar even when the phase counts fell short of the Maximum.
            OnFormThread(delegate
            {
                this.colorProgressBar_MainProgressBar.Value = this.colorProgressBar_MainProgressBar.Maximum;
                this.label_InstallPercent.Text = "100%";
            });

            return true;
        }
        #endregion

        /// <summary>
        /// Cursor position in client coordinates at the last mouse press, used for dragging the
        /// window.
        /// </summary>
        private Point mouseClickPoint;

        /// <summary>
        /// Launcher settings file. It is written only when ReplaceFiles fails.
        /// </summary>
        private IniFile settingFile;
        /// <summary>
        /// Shared by extraction, checking and replacing. It is never reset, and each phase caps its
        /// own bar updates at 1×, 2× or 3× downloadFileCount.
        /// </summary>
        private int installFileCount;
        private void FormMain_Move(object sender, EventArgs e)
        {

        }
        
        private void FormMain_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Before a successful install it disables itself and starts the install thread. Afterwards
        /// it starts Detector.exe from the install directory if that file exists, then closes the
        /// form.
        /// </summary>
        private void cstButton_Confirm_Click(object sender, EventArgs e)
        {
            if (!InstallPatchSuccessful)
            {
                this.cstButton_Confirm.Enabled = false;
                // A thread runs only once, so a retry after a failed install needs a new one.
                if (!threadInstall.IsAlive)
                {
                    threadInstall = new Thread(new System.Threading.ThreadStart(InstallPatch));
                    threadInstall.Start();
                }
            }
            else
            {
                if (File.Exists(installPath + "\\Detector.exe"))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.Arguments = string.Empty;
                    psi.UseShellExecute = false;
                    psi.FileName = installPath + "\\Detector.exe";
                    psi.WorkingDirectory = installPath;
                    Process.Start(psi);
                }   
                this.Close();
            }

        }

        /// <summary>
        /// Set by AnalyseAppFile from the last 8 bytes of the executable and used by SplitSelf.
        /// </summary>
        private long OMPFileHeaderOffset;

        private Thread threadInstall;

        /// <summary>
        /// Runs on every edit, including each keystroke. It first clears the status and enables
        /// Confirm, then disables Confirm again if the directory is missing, bin\Win32\Odin.exe is
        /// absent, or the version check fails. A path that does not exist leaves installPath
        /// unchanged.
        /// </summary>
        private void textBox_GamePath_TextChanged(object sender, EventArgs e)
        {
            this.label_statusText.Text = "";
            this.cstButton_Confirm.Enabled = true;

            if (Directory.Exists(textBox_GamePath.Text))
            {
                installPath = textBox_GamePath.Text;
                String gameExe = installPath + "\\bin\\Win32\\Odin.exe";
                if (!File.Exists(gameExe))
                {
                    this.label_statusText.ForeColor = Color.Red;
                    this.label_statusText.Text = "所选安装路径无效(没有找到任何游戏相关文件)请选择正确的游戏目录!";
                    cstButton_Confirm.Enabled = false;
                }
            
                // Runs even when the game executable is missing, and a version error then replaces
                // the invalid-path message.
                CheckVersion();
            }
            else
            {
                this.cstButton_Confirm.Enabled = false;
                this.label_statusText.ForeColor = Color.Red;
                this.label_statusText.Text = "安装路径不存在!";
            }
        }

        private void FormMain_DoubleClick(object sender, EventArgs e)
        {

        }

        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            this.mouseClickPoint = e.Location;
        }

        private void FormMain_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the form by the cursor's offset from the press point. Pressing at (10,10) and
            // moving to (15,12) shifts the form 5 right and 2 down.
            if (e.Button == MouseButtons.Left)
            {
                this.Left = this.Left + (e.Location.X - mouseClickPoint.X);
                this.Top = this.Top + (e.Location.Y - mouseClickPoint.Y);
            }
        }

        private void cstButton_GamePathBrowser_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();            //浏览按钮的选择框

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting Text raises TextChanged, so the chosen folder is validated straight
                // away.
                this.textBox_GamePath.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
