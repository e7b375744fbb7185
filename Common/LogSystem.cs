/*
 * Writes a plain-text log file for the process under a folder derived from a root path. Init must
 * run first, because it sets the shared static path that LogBegin and LogMessage both write to,
 * and that path is null until then. LogBegin replaces any earlier file with a fresh one headed by
 * a banner and timestamp, and LogMessage appends one line per call. Both writers take the same
 * static lock, so calls from threads in this process do not interleave, and each call opens and
 * closes the file itself.
 */
using System;
using System.IO;

namespace Common
{
    public class LogSystem
    {
        private static string logFilePath;
        private static object staticSyncRoot;

        static LogSystem()
        {
            logFilePath = null;
            staticSyncRoot = new object();
        }

        public static bool Init(string path)
        {
            // For root C:\App the log becomes C:\App\tmpMP\Log\OdinManualPatch.log, and its folder
            // is created here so later opens find it.
            logFilePath = path + "\\tmpMP\\Log\\OdinManualPatch.log";
            string folder = Path.GetDirectoryName(logFilePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return true;
        }
        public static void LogBegin()
        {
            lock (staticSyncRoot)
            {
                FileStream fs = null;
                StreamWriter sw = null;
                try
                {
                    if (File.Exists(logFilePath))
                    {
                        //特殊属性文件，不允许删除
                        File.SetAttributes(logFilePath, FileAttributes.Normal);
                        File.Delete(logFilePath);
                    }
                    // No exception is caught here, so a failed delete or open reaches the caller
                    // after the finally block closes whatever was opened.
                    fs = new FileStream(logFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                    sw = new StreamWriter(fs);
                    sw.BaseStream.Seek(0, SeekOrigin.End);
                    sw.WriteLine("-------------------------------------------------------");
                    sw.WriteLine("OdinRepair Log System " + DateTime.Now.ToString());
                    sw.WriteLine("-------------------------------------------------------");
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                    if (fs != null)
                        fs.Close();
                }
            }
        }

        public static void LogMessage(string strError)
        {
            lock (staticSyncRoot)
            {
                FileStream fs = null;
                StreamWriter sw = null;
                try
                {
                    // Not through OMPCommon.CreateFileFolder, whose failure is logged here again.
                    Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    fs = new FileStream(logFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
                    sw = new StreamWriter(fs);
                    sw.BaseStream.Seek(0, SeekOrigin.End);
                    sw.WriteLine(strError);
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                    if (fs != null)
                        fs.Close();
                }
            }
        }
    }
}
