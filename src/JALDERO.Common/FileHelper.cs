/*
 * Static helpers for path parts, reading and writing UTF-8 text, and keeping a path inside a given
 * folder.
 */
using System;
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
            // Missing folders are created first so the write does not fail on a new directory.
            Directory.CreateDirectory(GetFileDir(path));
            // UTF8Encoding(false) writes UTF-8 without a byte order mark; a null content writes an
            // empty file.
            File.WriteAllText(path, content ?? "", string.IsNullOrEmpty(encoding) ? new UTF8Encoding(false) : Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// folder下的完整路径(path可为相对folder的路径或完整路径)；不在folder下时抛出异常
        /// </summary>
        public static string GetPathInFolder(string folder, string path)
        {
            // root always ends in a separator, so "C:\data" does not match "C:\data2\x" as a
            // prefix.
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(root, path));
            // After GetFullPath resolves "..", a path such as "..\other\a.txt" lands outside root
            // and throws. An absolute path given as path replaces root in Combine and is checked
            // the same way.
            if (!fullPath.StartsWith(root, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException(string.Format("{0}不在{1}下", path, folder));
            }
            return fullPath;
        }
    }
}
