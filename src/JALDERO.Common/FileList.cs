/*
 * Lists a directory tree and a folder's files as JSON strings. Directories are sorted by full path
 * and carry their parent path as pid, so the tree can be rebuilt. Files are sorted by name and
 * carry size in bytes and last-write time as text.
 */
using System.IO;
using System.Linq;

namespace JALDERO.Common
{
    public static class FileList
    {
        /// <summary>
        /// root下所有目录：[{id,text,pid}]
        /// </summary>
        public static string GetDirsJson(string root)
        {
            var dirs = Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderBy(p => p);
            // The pid of a top-level directory is root itself, which has no entry of its own in
            // the list.
            return Globals.ToJson(dirs.Select(p => new { id = p, text = Path.GetFileName(p), pid = Path.GetDirectoryName(p) }));
        }

        /// <summary>
        /// path下的文件：[{name,path,size,time}]
        /// </summary>
        public static string GetFilesJson(string path)
        {
            var files = new DirectoryInfo(path).GetFiles().OrderBy(p => p.Name);
            return Globals.ToJson(files.Select(p => new { name = p.Name, path = p.FullName, size = p.Length, time = p.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") }));
        }
    }
}
