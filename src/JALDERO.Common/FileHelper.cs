using System.IO;
using System.Text;

namespace JALDERO.Common
{
    public static class FileHelper
    {
        public static string GetFileDir(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetFileNameNoPath(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// 文件内容，文件不存在时为""
        /// </summary>
        public static string GetFileContent(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        /// <summary>
        /// 写文件，encoding为空时用UTF-8
        /// </summary>
        public static void GenerateFile(string path, string content, string encoding)
        {
            Directory.CreateDirectory(GetFileDir(path));
            File.WriteAllText(path, content ?? "", string.IsNullOrEmpty(encoding) ? new UTF8Encoding(false) : Encoding.GetEncoding(encoding));
        }
    }
}
