/*
 * Static file helpers built around one root directory. Init must run at startup: it sets RootPath
 * to the executable's folder, which also sets TempPath, and then starts a fresh log through
 * LogSystem under that same temp folder. Most helpers catch their own errors, write the message to
 * the log and return false or an empty string, but CopyFile lets I/O exceptions through.
 * Attributes are reset to Normal before copying or deleting, so read-only files do not block the
 * operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;


namespace Common
{
	public class OMPCommon
	{
		private static string rootPath = string.Empty;
		private static string tempPath = string.Empty;

		public static void Init()
		{
			OMPCommon.RootPath = Path.GetDirectoryName(Application.ExecutablePath);

			LogSystem.Init(RootPath);
			LogSystem.LogBegin();
		}

		public static string RootPath {
			get { return OMPCommon.rootPath; }
			set {
				OMPCommon.rootPath = value;
				// Setting C:\App makes TempPath C:\App\tmpMP\, the same prefix LogSystem.Init puts
				// the log under.
				OMPCommon.tempPath = OMPCommon.rootPath + "\\tmpMP\\";
			}
		}

		#region 文件处理

		/// <summary>
		/// 拷贝文件
		/// </summary>
		/// <param name="source">输入要拷贝的文件名</param>
		/// <param name="dest">输出文件名</param>
		/// <returns></returns>
		public static bool CopyFile(string source, string dest)
		{
			//source文件不存在
			if (!File.Exists(source))
			{
				return false;
			}

			//dest目录不存在
			string pathDest = Path.GetDirectoryName(dest);
			if (!Directory.Exists(pathDest))
			{
				return false;
			}

			File.SetAttributes(source, FileAttributes.Normal);
			// File.Copy runs without overwrite, so an existing dest or any other I/O error throws
			// to the caller, because nothing here catches it.
			File.Copy(source, dest);
			return true;
		}

		public static String TempPath {
			get { return tempPath; }
		}

		public static bool DeleteFile(string fileName)
		{
			if (!File.Exists(fileName))
			{
				return false;
			}

			try
			{
				File.SetAttributes(fileName, FileAttributes.Normal);
				File.Delete(fileName);
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("删除文件失败! ->[" + fileName + "] -<" + ex.Message + ">-");
				return false;
			}

			return true;
		}

		public static bool DeleteFolders(String strPath, bool deleteFilesOnly)
		{

			if (!Directory.Exists(strPath))
			{
				return false;
			}

			//先删除文件
			try
			{
				// The file list is taken up front across all subdirectories, and each file is
				// cleared and deleted before the tree goes. The first failure stops the loop,
				// keeps earlier deletions, logs and returns false.
				List<String> allFiles = new List<string>(Directory.GetFiles(strPath, "*", SearchOption.AllDirectories));
				foreach (String fileName in allFiles)
				{
					File.SetAttributes(fileName, FileAttributes.Normal);
					File.Delete(fileName);
				}

				//directory deleted unless only files are to be deleted
				if (!deleteFilesOnly)
				{
					// With deleteFilesOnly set, the emptied subdirectories are kept.
					Directory.Delete(strPath, true);
				}
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("删除目录失败! ->[" + strPath + "] -<" + ex.Message + ">-");
				return false;
			}

			return true;
		}

		public static bool CreateFileFolder(string strFileName)
		{
			try
			{
				//给个fileName，-如果你给的是一个路径，会出现错误
				string strPath = Path.GetDirectoryName(strFileName);
				// Only the parent of the given file path is created, so for C:\a\b\c.txt that is
				// C:\a\b.
				if (!Directory.Exists(strPath))
				{
					Directory.CreateDirectory(strPath);
				}
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("创建目录失败! ->[" + strFileName + "] -<" + ex.Message + ">-");
				return false;
			}

			return true;
		}

		public static bool CreateFolder(string folderPath)
		{
			try
			{
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("创建目录失败! ->[" + folderPath + "] -<" + ex.Message + ">-");
				return false;
			}

			return true;
		}



		public static bool DeleteFolders(String strPath)
		{
			if (!Directory.Exists(strPath))
			{
				return false;
			}

			try
			{
				//先删除文件
				List<String> allFiles = new List<string>(Directory.GetFiles(strPath, "*", SearchOption.AllDirectories));
				foreach (String fileName in allFiles)
				{
					File.SetAttributes(fileName, FileAttributes.Normal);
					File.Delete(fileName);
				}

				//文件删除完再删除目录
				Directory.Delete(strPath, true);
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("删除目录失败! ->[" + strPath + "] -<" + ex.Message + ">-");
				return false;
			}

			return true;
		}


		//使用的系统库算法
		public static string GetFileMD5(string filename)
		{
			FileStream inputFile = null;
			StringBuilder md5String =new StringBuilder();
			try
			{
				inputFile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				if (null == inputFile)
				{
					return ("error");
				}
				inputFile.Seek(0, SeekOrigin.Begin);
				HashAlgorithm md5 = HashAlgorithm.Create("MD5");
				md5.Initialize();
				int bufferSize = 512;
				int bytesRead = 0;
				byte[] bytes = new byte[bufferSize];
				// Full 512-byte reads go to TransformBlock and the last shorter read goes to
				// TransformFinalBlock. For a 1024-byte file, two full reads are hashed and the
				// third read returns 0, so the final block is empty.
				while ((bytesRead = inputFile.Read(bytes, 0, bufferSize)) == bufferSize)
				{
					md5.TransformBlock(bytes, 0, bytesRead, bytes, 0);
				}
				md5.TransformFinalBlock(bytes, 0, bytesRead);
				
				inputFile.Seek(0, SeekOrigin.Begin);

				// The x2 format gives 32 lowercase hex characters for the 16-byte digest. When an
				// exception was caught above, nothing is appended and the empty string is
				// returned.
				for (int i = 0; i < md5.Hash.Length; i++)
				{
					md5String.Append(md5.Hash[i].ToString("x2"));
				}
			}
			catch (Exception ex)
			{
				LogSystem.LogMessage("GetFileMD5() error:" + ex.ToString());
			}
			finally
			{
				if (inputFile != null)
				{
					inputFile.Close();
				}
			}
			return md5String.ToString();
		}

		public static string ValidatePath(string value)
		{
			// Trailing backslashes are trimmed and exactly one is added back, so C:\a and C:\a\\
			// both become C:\a\. A null value throws here.
			value = value.TrimEnd(new char[] { '\\' });
			value += "\\";
			return value;
		}

		#endregion 文件处理
	}
}
