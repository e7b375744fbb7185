/*
 * Plain record of an integer size and file count plus an MD5 string and version description, all
 * set by its single constructor.
 */
namespace Common
{
    public class patchPakInfo
    {
        public int size;
        public int fileCount;
        public string md5;
        public string versionDesc;
        public patchPakInfo(int size, int count, string md5, string versionDesc)
        {
            this.size = size;
            this.fileCount = count;
            this.md5 = md5;
            this.versionDesc = versionDesc;
        }
    }
}
