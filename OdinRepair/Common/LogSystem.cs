/*
 * Writes a plain-text log to a fixed file under the given root, with one file per run. Init fixes
 * the path and creates its folder, LogBegin wipes any previous file and writes a dated header, and
 * LogMessage appends one line per call. Init must run before the other two, because while the path
 * is still null their file calls throw. Every write opens and closes the file under one shared
 * lock, so lines from several threads never interleave.
 */
using System;
using System.IO;

namespace OdinRepair.Common
{
    public class LogSystem
    {
        /// <summary>
        /// This static lock is shared by LogBegin and LogMessage, because download threads log
        /// through them at the same time.
        /// </summary>
        private static Object staticSyncRoot = new Object();
        private static String logFilePath = null;

        public static Boolean Init(String path)
        {
            // A root of C:\App gives C:\App\repair\Log\OdinRepair.log, which sits inside the
            // repair folder that TempPath names.
            logFilePath = path + @"\repair\Log\OdinRepair.log";
            String folder = System.IO.Path.GetDirectoryName(logFilePath);
            if (!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);
            return true;
        }

        public static void LogBegin()
        {
            lock (staticSyncRoot)
            {
                FileStream logFileStream = null;

                StreamWriter logFileStreamWriter = null;
                try
                {
                    if (System.IO.File.Exists(logFilePath))
                    {
                        // Clearing the attributes first lets a read-only log be deleted.
                        System.IO.File.SetAttributes(logFilePath, FileAttributes.Normal);
                        System.IO.File.Delete(logFilePath);
                    }

                    logFileStream = new FileStream(logFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                    logFileStreamWriter = new StreamWriter(logFileStream);
                    logFileStreamWriter.BaseStream.Seek(0, SeekOrigin.End);

                    logFileStreamWriter.WriteLine("-------------------------------------------------------");
                    logFileStreamWriter.WriteLine("OdinRepair Log System " + DateTime.Now.ToString());
                    logFileStreamWriter.WriteLine("-------------------------------------------------------");
                }
                finally
                {
                    if (logFileStreamWriter != null)
                        logFileStreamWriter.Close();
                    if (logFileStream != null)
                        logFileStream.Close();
                }
            }
        }


        public static void LogMessage(String strError)
        {
            lock (staticSyncRoot)
            {
                FileStream logFileStream = null;
                StreamWriter logFileStreamWriter = null;
                try
                {
                    // Recreates the folder in case it was removed after Init. Not through
                    // OdinRepairGlobal.CreateFileFolder, whose failure is logged here again.
                    Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    // OpenOrCreate keeps the old contents, and without the seek below, new text
                    // would overwrite the file from its start.
                    logFileStream = new FileStream(logFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
                    logFileStreamWriter = new StreamWriter(logFileStream);
                    logFileStreamWriter.BaseStream.Seek(0, SeekOrigin.End);
                    logFileStreamWriter.WriteLine(strError);
                }
                finally
                {
                    // There is no catch, so exceptions from opening or writing reach the caller
                    // after the handles are closed here.
                    if (logFileStreamWriter != null)
                        logFileStreamWriter.Close();
                    if (logFileStream != null)
                        logFileStream.Close();
                }
            }
        }
    }
}
