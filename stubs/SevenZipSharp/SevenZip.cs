// Stand-in for SevenZipSharp (not served here), with only the members that SevenZipHelper uses.
// Extraction is handed on to the served package SharpCompress; compression is not reached by
// either program and throws NotSupportedException.
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace SevenZip
{
    public enum OutArchiveFormat { SevenZip }
    public enum CompressionMethod { Lzma }
    public enum CompressionMode { Create }
    public enum CompressionLevel { High }

    public class SevenZipBase
    {
        public static string LibraryPath { get; private set; }

        /// <summary>
        /// Only stores the path, which this stub never reads; the real SevenZipSharp loads 7z.dll
        /// from it.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    public class IntEventArgs : EventArgs
    {
        public int Value { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone) { PercentDone = percentDone; }
        public byte PercentDone { get; private set; }
    }

    public class FileNameEventArgs : ProgressEventArgs
    {
        public FileNameEventArgs(string fileName, byte percentDone) : base(percentDone) { FileName = fileName; }
        public string FileName { get; private set; }
    }

    public class ArchiveFileInfo
    {
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
    }

    public class FileInfoEventArgs : ProgressEventArgs
    {
        public FileInfoEventArgs(ArchiveFileInfo fileInfo, byte percentDone) : base(percentDone) { FileInfo = fileInfo; }
        public ArchiveFileInfo FileInfo { get; private set; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
    }

    public class SevenZipCompressor : SevenZipBase
    {
        public OutArchiveFormat ArchiveFormat { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public CompressionMode CompressionMode { get; set; }
        public CompressionLevel CompressionLevel { get; set; }
        public long VolumeSize { get; set; }

        public event EventHandler<IntEventArgs> FilesFound;
        public event EventHandler<FileNameEventArgs> FileCompressionStarted;
        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<EventArgs> FileCompressionFinished;

        public void CompressDirectory(string directory, string archiveName)
        {
            throw new NotSupportedException("Compression is not part of this stand-in.");
        }

        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            throw new NotSupportedException("Compression is not part of this stand-in.");
        }
    }

    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly string archiveFileName;

        public SevenZipExtractor(string archiveFullName)
        {
            archiveFileName = archiveFullName;
        }

        /// <summary>
        /// Never raised here, where every existing file is overwritten; the real extractor raises
        /// it for an existing target file so the handler can choose.
        /// </summary>
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileInfoEventArgs> FileExtractionFinished;
        public event EventHandler ExtractionFinished;

        /// <summary>
        /// Creates the folder and extracts every entry with its folders. The programs build paths
        /// with '\', so they are taken as folder separators.
        /// </summary>
        public void ExtractArchive(string directory)
        {
            directory = directory.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(directory);
            using (SevenZipArchive archive = SevenZipArchive.Open(archiveFileName.Replace('\\', Path.DirectorySeparatorChar)))
            {
                var entries = archive.Entries.ToList();
                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    ArchiveFileInfo info = new ArchiveFileInfo { FileName = entry.Key, IsDirectory = entry.IsDirectory };
                    FileExtractionStarted?.Invoke(this, new FileInfoEventArgs(info, (byte)(i * 100 / entries.Count)));
                    if (entry.IsDirectory)
                        Directory.CreateDirectory(Path.Combine(directory, entry.Key));
                    else
                        entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    byte done = (byte)((i + 1) * 100 / entries.Count);
                    Extracting?.Invoke(this, new ProgressEventArgs(done));
                    FileExtractionFinished?.Invoke(this, new FileInfoEventArgs(info, done));
                }
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The archive is open only inside ExtractArchive, so nothing is left to release.</summary>
        public void Dispose()
        {
        }
    }
}
