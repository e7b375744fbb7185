// Stand-in for the repair server that OdinRepair talks to (the real one can't be had). It serves,
// over HTTP on 127.0.0.1, a folder with one sub-folder per version, each a copy of the game files
// of that version:
//   GET /Description.xml          the version list: <Version ID="..."/> per version folder
//   GET /<version>/PFI.odin       the version's file list, computed from its files on request
//   GET /<version>/<path><name>   the file itself; 404 for what the folder doesn't hold
// Usage: RepairServer <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RepairServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + args[1] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    byte[] body = Answer(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                    if (body == null)
                        context.Response.StatusCode = 404;
                    else
                        context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>The bytes for a request path, or null where the folder holds nothing for it.</summary>
        public static byte[] Answer(string root, string request)
        {
            if (request == "Description.xml")
                return Description(root);
            string file = Path.GetFullPath(Path.Combine(root, request.Replace('\\', '/')));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar))
                return null;
            if (File.Exists(file))
                return File.ReadAllBytes(file);
            string version = Path.GetDirectoryName(file);
            if (Path.GetFileName(file) == "PFI.odin" && Path.GetDirectoryName(version) == root && Directory.Exists(version))
                return Pfi(version);
            return null;
        }

        private static byte[] Description(string root)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Description>\n");
            string[] versions = Directory.GetDirectories(root);
            Array.Sort(versions, StringComparer.Ordinal);
            foreach (string dir in versions)
                xml.Append("  <Version ID=\"").Append(System.Security.SecurityElement.Escape(Path.GetFileName(dir))).Append("\" />\n");
            xml.Append("</Description>\n");
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        private static byte[] Pfi(string versionDir)
        {
            string[] files = Directory.GetFiles(versionDir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(ms))
            using (MD5 md5 = MD5.Create())
            {
                bw.Write("PFI");
                bw.Write(Path.GetFileName(versionDir));
                bw.Write(files.Length);
                foreach (string file in files)
                {
                    string folder = Path.GetDirectoryName(file).Substring(versionDir.Length).TrimStart(Path.DirectorySeparatorChar);
                    bw.Write(Path.GetFileName(file));
                    bw.Write(folder.Length == 0 ? "" : folder.Replace(Path.DirectorySeparatorChar, '\\') + "\\");
                    bw.Write(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", ""));
                    bw.Write(File.GetCreationTime(file).ToString("yyyy-MM-dd HH:mm:ss"));
                    bw.Write(File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
            return ms.ToArray();
        }
    }
}
