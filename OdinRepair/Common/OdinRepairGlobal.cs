/*
 * Holds the program-wide paths, a shared retry counter and helpers for files and folders. Init
 * takes the root from the executable's folder, which also sets TempPath, and only then starts the
 * log that lives under it. The delete and create helpers catch their own failures, log them and
 * return false, so callers check the Boolean instead of catching. GetFileMD5 does not catch, so
 * its exceptions go to the caller.
 */
using System;
using System.IO;
using System.Text;

using System.Security.Cryptography;
using System.Windows.Forms;

using System.Runtime.InteropServices;

using OdinRepair.Download;

namespace OdinRepair.Common
{
    public class OdinRepairGlobal
    {
        private static String rootPath = string.Empty;
        private static String tempPath = string.Empty;

        /// <summary>
        /// This counter is static and shared by every WebClientDownload, so the retry limit counts
        /// retries for all files together. Download threads change it with Interlocked.
        /// </summary>
        public static volatile int reDownloadCount = 0;

        public delegate void Del();


        public static void Init()
        {
            RootPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            LogSystem.Init(RootPath);
            LogSystem.LogBegin();
        }


        public static string RootPath
        {
            get { return rootPath; }
            set
            {
                rootPath = value;
                // A root of C:\App gives a TempPath of C:\App\repair\ with its trailing backslash,
                // ready for file names to be appended.
                tempPath = rootPath + @"\repair\";
            }
        }

        public static string TempPath { get { return tempPath; } }


        public static Boolean DeleteFile(String fileName)
        {
            // A missing file returns false, the same as a failed delete, so false alone does not
            // tell which one happened.
            if (!System.IO.File.Exists(fileName))
                return false;

            try
            {
                System.IO.File.SetAttributes(fileName, FileAttributes.Normal);
                System.IO.File.Delete(fileName);
            }
            catch (System.Exception err)
            {
                LogSystem.LogMessage("删除文件失败! ->[" + fileName + "] -<" + err.Message + ">-");
                return false;
            }

            return true;
        }




        public static Boolean CreateFileFolder(String strFileName)
        {
            try
            {
                // Takes the parent of a file path, so C:\App\repair\a.dat creates C:\App\repair.
                String folder = Path.GetDirectoryName(strFileName);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            catch (System.Exception err)
            {
                LogSystem.LogMessage("创建目录失败! ->[" + strFileName + "] -<" + err.Message + ">-");
                return false;
            }

            return true;
        }



        /// <summary>
        /// 创建一个目录
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public static Boolean CreateFolder(String folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
            }
            catch (System.Exception err)
            {
                LogSystem.LogMessage("创建目录失败! ->[" + folderPath + "] -<" + err.Message + ">-");
                return false;
            }

            return true;
        }



        //删除文件夹及其内容
        public static Boolean DeleteFolders(String strPath)
        {
            if (!Directory.Exists(strPath))
                return false;

            try
            {
                // Read-only files would make Directory.Delete fail, so each file in the tree has
                // its attributes reset and is deleted before the folders are removed.
                foreach (String file in Directory.GetFiles(strPath, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                Directory.Delete(strPath, true);
            }
            catch (System.Exception err)
            {
                LogSystem.LogMessage("删除目录失败! ->[" + strPath + "] -<" + err.Message + ">-");
                return false;
            }
            return true;
        }



        //计算文件的MD5值
        public static String GetFileMD5(String filename)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Reads the whole file into memory, and a missing or locked file throws to the caller.
            byte[] buffer = File.ReadAllBytes(filename);
            byte[] result = md5.ComputeHash(buffer);
            md5.Dispose();
            // Each byte becomes two uppercase hex digits, so the bytes 0A FF give "0A-FF" and then
            // "0AFF", and an MD5 hash gives 32 characters.
            string fileMd5 = BitConverter.ToString(result).Replace("-", "");
            return fileMd5;
        }
    }



    ///后台校验文件版本时的比较文件信息类
    public class FileVerInfo
    {
        public String path;
        public String name;
        public String md5;

        public String modifytime;
        public String createtime;
        public String fileURI;
        public String localFileName;

        /// <summary>
        /// Volatile, so a flag set on one thread is seen by the others.
        /// </summary>
        public volatile bool checkDone = false;
    }
}
