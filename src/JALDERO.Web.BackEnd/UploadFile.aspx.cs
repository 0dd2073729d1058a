using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using JALDERO.DBModule;
using JALDERO.Common;
using JALDERO.Bussiness;
using JALDERO.Bussiness.Sys;
using JALDERO.DataImport;

namespace JALDERO.Web.BackEnd
{ 
    public partial class UploadFile : BasePage
    {
        /// <summary>
        /// 不允许上传的文件类型：服务器上可执行的程序与脚本
        /// </summary>
        public static readonly string[] ForbiddenExtensions = new string[] { "exe", "dll", "aspx", "asp", "jar","com","bat","php","jsp","html","htm",
            "ashx", "asmx", "ascx", "asax", "master", "svc", "axd", "rem", "soap", "cshtml", "vbhtml", "config", "asa", "cer", "shtml", "stm", "phtml", "jspx", "cgi", "pl" };

        protected void Page_Load(object sender, EventArgs e)
        {            
            string type =GetStringFromQueryString("action","");
            Guid functionId = GetGuidFromQueryString("function_id");
            string limit = GetStringFromQueryString("limit","");
            string entity = GetStringFromQueryString("entity", "");
            string field = GetStringFromQueryString("field", "");
            string keyValue = GetStringFromQueryString("id","");
            Upload(type,functionId,limit,entity,field,keyValue);
        }

        public void Upload(string type,Guid functionId,string limit,string entity, string field, string keyValue)
        {
            // An empty action writes nothing back. Any other value saves the first posted file,
            // and only "import" also loads that file into a table.
            if (type!="")
            {
                // This is null when nothing was posted. The Count test on the next if must stay
                // first so that FileName is never read from null.
                HttpPostedFile fileData = this.FLContext.Request.Files.Count > 0 ? this.FLContext.Request.Files[0] : null;
                Response.Clear();               

                // A forbidden extension and an empty post both answer "no file".
                if (Request.Files .Count >0 && !Globals .IIFExistExtension(fileData .FileName,ForbiddenExtensions))
                {
                    HttpPostedFile file = Request.Files[0];                   
                    // Only the extension of the client's file name is kept, so t_doc gets
                    // /upload/t_doc/yyyyMMdd/HHmmssfff.txt. The client's name is stored in
                    // source_file_name.
                    string path = "/upload/" + entity + "/" + DateTime.Now.ToString("yyyyMMdd") + "/" + DateTime.Now.ToString("HHmmssfff") + System.IO.Path.GetExtension(file.FileName);
                    string dir = FileHelper.GetFileDir(path);
                    string ext = Globals.GetExtensions(path);
                    string sourceFileName = file.FileName;
                    string saveDir = FileHelper.GetFileDir(FileHelper.GetPathInFolder(Server.MapPath("~/upload/"), Server.MapPath("~" + path)));
                    if (!System.IO.Directory.Exists(saveDir))
                    {
                        System.IO.Directory.CreateDirectory(saveDir);                          
                    }
                    string fullFileName = Server.MapPath("~" + path);
                    file.SaveAs(fullFileName);                                   
                              
                    // From here on, path is the bare file name. The row keeps it in name and the
                    // folder in path.
                    path= FileHelper.GetFileNameNoPath(path);
                    DataTableBaseEntity entityFile = SaveFileData(type, functionId, entity, field, path, dir, ext, sourceFileName, keyValue, fileData.ContentLength);
                    entityFile.EntityJson = Globals.DataRowToJSON( entityFile.DRow );
                    // The row is inserted before the import runs, so an import that throws leaves
                    // the file and its row in place.
                    if (type=="import")
                    {
                        DataImportBase importAction = new DataImportBase();
                        System.Data.DataTable data = importAction.GetExeclTable(fullFileName);
                        importAction.Import(data, entity);
                    }
                    Response.Write( entityFile.EntityJson);
                    // Response.End stops the page, so the JSON row is the whole response.
                    Response.End();
                }
                else {
                    Response.Write("no file");
                    Response.End();   
                }               
            }
       }

        /// <summary>
        /// Inserts one t_sys_files row for the saved file, stamped with the current user and time.
        /// </summary>
        public DataTableBaseEntity SaveFileData(string type, Guid functionId, string entity, string field, 
            string fileName, string filePath, string fileExt, string sourceFileName, string keyValue,int size)
        {
            DataTableBaseEntity entityFile = new DataTableBaseEntity();
            entityFile.TableName = "t_sys_files";
            entityFile.CreateDT();
            entityFile.SetValue("action_code", type);
            entityFile.SetValue("function_id",functionId);
            entityFile.SetValue("entity", entity);
            entityFile.SetValue("field", field);
            entityFile.SetValue("name", fileName);
            entityFile.SetValue("path", filePath);
            entityFile.SetValue("ext", fileExt);
            entityFile.SetValue("size", size);
            entityFile.SetValue("add_user", UserId);
            entityFile.SetValue("add_time", DateTime.Now);
            entityFile.SetValue("source_file_name", sourceFileName);
            entityFile.SetValue("table_key_value", keyValue);
            _bll.entity = entityFile;
            _bll.Insert();    
            return entityFile;  
        }
    }
}
