/*
 * Loads a file for an editor page. It gets the path from the query string and exposes the file's
 * name, its directory with a trailing backslash, and its content.
 */
using System;
using System.Linq;
using JALDERO.Common;
using JALDERO.Bussiness;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule.Sys;

// ReSharper disable once CheckNamespace
namespace JALDERO.Web.BackEnd
{
    /// <summary>
    /// FileEditor 文件编辑器
    /// </summary>
	public class  FileEditor : BasePage
        
    {
        #region 属性

        string _fileContent;
        string _fileName;
        string _filePath;
        public string FileContent { get { return _fileContent; } set { _fileContent = value; } }
        public string FileName { get { return _fileName; } set { _fileName = value; } }
        public string FilePath { get { return _filePath; } set { _filePath = value; } }
       #endregion


        #region 方法

        protected void Page_Load(object sender, EventArgs e)
        {
            var path = GetStringFromQueryString("path", "");
            // A path whose first two characters contain ':' (like "C:\a.txt") is used as is.
            // Anything else, such as "~/a.txt", goes through Server.MapPath. The Length > 1 test
            // keeps Substring(0, 2) from throwing on a one-character path.
            path = path.Length > 1 && path.Substring(0, 2).Contains(':') ? path : Server.MapPath(path);
            FileName = FileHelper.GetFileNameNoPath(path);
            FilePath = FileHelper.GetFileDir(path) + "\\";
            FileContent =  FileHelper.GetFileContent(path);
        }


        #endregion
    }
}
