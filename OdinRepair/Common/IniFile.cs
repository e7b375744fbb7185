/*
 * Thin wrapper over the Win32 private-profile API that reads and writes key=value entries under
 * [section] headers in the file named by Path. Each call goes straight to the file with no
 * caching, so the next read sees a write, and changing Path redirects later calls.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace OdinRepair.Common
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    // ini configuration

    public class IniFile
    {
        public string Path;      //ini的全路径名
        // 声明写INI文件的API函数  
        [DllImport("Kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        // 声明读INI文件的API函数  
        [DllImport("Kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="path">INI文件名</param>
        public IniFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// 在指定的section中增加key，value的信息
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void IniWriteValue(string section, string key, string value)
        {
            // The API creates the file, section or key as needed and rewrites only that entry,
            // leaving the text of other sections as it was.
            WritePrivateProfileString(section, key, value, this.Path);
        }
        /// <summary>
        /// 在指定的section中读取信息
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string IniReadValue(string section, string key)
        {
            // The 255-character buffer caps a value: a longer value comes back cut to 254
            // characters, because the API keeps room for the terminating null.
            StringBuilder temp = new StringBuilder(255);
            // Section and key match without regard to case, and a missing section or key yields
            // the "" default, so a missing key and an empty value look the same.
            GetPrivateProfileString(section, key, "", temp, 255, this.Path);
            return temp.ToString();

        }
    }
}
