/*
 * Plain record of one file's name, path, MD5 string and created and modified times, all kept as
 * strings. The parameterless constructor leaves every field null.
 */
namespace Common
{
    public class patchCheckInfo
    {
        public string name;
        public string path;
        public string md5;
        public string timeCreated;
        public string timeLastModify;
        public patchCheckInfo(string name, string path, string md5, string timeCreated, string timeLastModify)
        {
            this.name = name;
            this.path = path;
            this.md5 = md5;
            this.timeCreated = timeCreated;
            this.timeLastModify = timeLastModify;
        }
        public patchCheckInfo() { }
    }
}
