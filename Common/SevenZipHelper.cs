/*
 * Wraps the SevenZipSharp compressor and extractor so that a host implementing ISevenZipAction can
 * pack a directory or a file into an LZMA 7z archive, or unpack an archive, while being fed the
 * current file name, a progress fraction and file counts. The constructor needs 7z.dll beside the
 * executable and throws if it is missing, then attaches compressor events to handlers that copy
 * progress into the host. Compress reports its outcome through ReportResult, or a message box when
 * there is no host, and a busy flag makes an overlapping call return false. Extract creates a new
 * extractor on every call and resets the host's file count afterward.
 */
using System;
using SevenZip;
using System.IO;
using System.Windows.Forms;

namespace Common
{
    // 压缩解压缩类
    class SevenZipHelper
    {
        // 压缩句柄
        SevenZipCompressor SZComper;

        // 解压句柄
        SevenZipExtractor SZExtor;

        // host Action
        ISevenZipAction HostAction;

        // 是否正在压缩
        bool IsCompressing;

        /// <summary>
        /// act may be null; every handler checks HostAction before touching it, and Compress falls
        /// back to a message box.
        /// </summary>
        public SevenZipHelper(ISevenZipAction act)
        {
            HostAction = act;

            // 设置dll库
            string sz7Path = Application.StartupPath + @"\7z.dll";
            if (!File.Exists(sz7Path))
            {
                LogSystem.LogMessage("未能找到所需dll文件！" + sz7Path);
                throw new FileNotFoundException("未能找到所需dll文件！", sz7Path);
            }
            SevenZipBase.SetLibraryPath(sz7Path);

            // 创建压缩句柄
            SZComper = new SevenZipCompressor();
            SZComper.ArchiveFormat = OutArchiveFormat.SevenZip;
            SZComper.CompressionMethod = CompressionMethod.Lzma;
            SZComper.CompressionMode = CompressionMode.Create;
            SZComper.CompressionLevel = CompressionLevel.High;
            SZComper.VolumeSize = 0;

            // The compressor and its handlers are set up once here, so every Compress call reuses
            // the same settings and subscriptions.
            SZComper.FilesFound += OnFilesFound;
            SZComper.FileCompressionStarted += OnFileCompressionStarted;
            SZComper.Compressing += OnCompressing;
            SZComper.FileCompressionFinished += OnFileCompressionFinished;
        }

        #region 压缩相关

        /// <summary>
        /// 压缩指定目录的所有文件
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public bool CompressDir(string srcDir, string destFile)
        {
            return Compress(srcDir, destFile, true);            
        }

        /// <summary>
        /// 压缩指定的文件
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public bool CompressFile(string srcFile, string destFile)
        {
            return Compress(srcFile, destFile, false);     
        }

        /// <summary>
        /// Returns false only when a compression is already running; otherwise it returns true even
        /// when compression threw, because the outcome reaches the host as ReportResult(0, null) on
        /// success or ReportResult(1, message) on failure.
        /// </summary>
        bool Compress(string srcFile, string destFile, bool isDir)
        {
            if (IsCompressing)
            {
                return false;
            }
            else
            {
                string errmsg = "";
                try
                {
                    IsCompressing = true;
                    if (isDir)
                    {
                        SZComper.CompressDirectory(srcFile, destFile);
                    }
                    else
                    {
                        // CompressFiles takes the archive path first and the source file after it,
                        // the reverse of CompressDirectory's argument order.
                        SZComper.CompressFiles(destFile, srcFile);
                    }
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                }
                finally
                {
                    // Clearing the flag in finally keeps one failed compression from making all
                    // later calls return false.
                    IsCompressing = false;
                }

                // 回调
                if (errmsg.Length == 0)
                {
                    if (HostAction != null)
                    {
                        HostAction.ReportResult(0, null);
                    }
                }
                else
                {
                    if (HostAction == null)
                    {
                        MessageBox.Show(errmsg);
                    }
                    else
                    {
                        HostAction.ReportResult(1, errmsg);
                    }
                }

                return true;
            }
        }

        #endregion

        #region 解压相关

        /// <summary>
        /// An exception from ExtractArchive reaches the caller after the extractor is disposed, and
        /// the file count reset below is skipped.
        /// </summary>
        public void Extract(string archiveFile, string targetDir)
        {
            SZExtor = new SevenZipExtractor(archiveFile);

            SZExtor.FileExists += new EventHandler<FileOverwriteEventArgs>(SZExtor_FileExists);
            SZExtor.FileExtractionStarted += new EventHandler<FileInfoEventArgs>(SZExtor_FileExtractionStarted);
            SZExtor.Extracting += new EventHandler<ProgressEventArgs>(SZExtor_Extracting);
            SZExtor.FileExtractionFinished += new EventHandler<FileInfoEventArgs>(SZExtor_FileExtractionFinished);
            SZExtor.ExtractionFinished += new EventHandler(SZExtor_ExtractionFinished);

            try
            {
                SZExtor.ExtractArchive(targetDir);
            }
            finally
            {
                SZExtor.Dispose();
            }
            SZExtor = null;

            if (HostAction != null)
            {
                // Because the count is zeroed here, the host must read ExtractFileCount during
                // extraction; once Extract returns it is 0.
                HostAction.ExtractFileCount = 0;
            }
        }

        void SZExtor_FileExists(object sender, FileOverwriteEventArgs e)
        {
        }

        void SZExtor_FileExtractionStarted(object sender, FileInfoEventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressFileName = e.FileInfo.FileName;
                // PercentDone is divided by 100 so the host gets a fraction, e.g. 45 becomes 0.45.
                HostAction.CurCompressProgress = e.PercentDone / 100f;
            }
        }

        void SZExtor_Extracting(object sender, ProgressEventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressProgress = e.PercentDone / 100f;
            }
        }

        void SZExtor_FileExtractionFinished(object sender, FileInfoEventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressProgress = 1;
                // Directory entries raise this event too, but only files are counted.
                if (false == e.FileInfo.IsDirectory)
                {
                    HostAction.ExtractFileCount++;
                }
            }
        }

        void SZExtor_ExtractionFinished(object sender, EventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressProgress = 1;
            }
        }
        #endregion

        // 压缩进度代理
        void OnCompressing(object sender, ProgressEventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressProgress = e.PercentDone / 100f;
            }
        }

        // 添加文件代理
        void OnFilesFound(object sender, IntEventArgs e)
        {
            if (HostAction != null)
            {
                // The number of files found is passed through unchanged as the total for this
                // compression.
                HostAction.CurCompressFileCount = e.Value;
            }
        }

        /// <summary>
        /// 开始压缩代理
        /// </summary>        
        void OnFileCompressionStarted(object sender, FileNameEventArgs e)
        {
            if (HostAction != null)
            {
                HostAction.CurCompressFileName = e.FileName;
                HostAction.CurCompressProgress = e.PercentDone / 100f;
            }
        }

        /// <summary>
        /// 结束压缩代理
        /// </summary>
        void OnFileCompressionFinished(object sender, EventArgs e)
        {
            if (HostAction != null)
            {
                // Progress is set to 1 at each file's end, so the host sees completion even if the
                // last progress event reported less.
                HostAction.CurCompressProgress = 1;
            }
        }
    }
}
