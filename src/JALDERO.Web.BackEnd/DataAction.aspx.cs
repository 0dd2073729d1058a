/*
 * Serves back-end data requests from a single page load, choosing the work by the "action" query
 * value. The actions are: running stored procedures, printing a procedure's text, running and
 * logging SQL scripts, generating form HTML, importing an uploaded spreadsheet, loading script
 * files into a table, and issuing sequence strings. Each branch reads its own request values,
 * calls the shared _bll business object and writes its result straight to the response. The two
 * procedure helpers both split a comma-separated parameter string. RunPrc replies with the row
 * count and the first cell, while RunPrc2 replies with the whole result table as JSON.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using JALDERO.Bussiness;
using JALDERO.DBModule;
using JALDERO.DataImport;
using JALDERO.CodeGenerator;
using JALDERO.Common;
using JALDERO.DAL;
using System.Text;

namespace JALDERO.Web.BackEnd
{
    /// <summary>
    /// Keeps no state of its own; it relies on GetStringFromQueryString, _bll, User and UserId from
    /// its base classes.
    /// </summary>
    public class DataAction : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both values default to empty, so a request without an action reaches the default
            // branch and writes nothing.
            string action = GetStringFromQueryString("action","");
            string entity = GetStringFromQueryString("entity","");

            switch (action)
            {
                // entity picks the runner: "proc" replies with a count and the first cell, "proc2"
                // with the full table, and any other value writes nothing.
                case "runProc":
                    if (entity == "proc")
                    {
                        string procName = GetStringFromQueryString("procName","");
                        string parameters = GetStringFromQueryString("parameters", "");
                        // The Request indexer also searches form, cookie and server values, so a
                        // posted list is found. It can still be null, which RunPrc treats as no
                        // parameters.
                        if (parameters == "")
                        {
                            parameters = Request["parameters"];
                        }
                        RunPrc(procName, parameters);                        
                    }   
                    if (entity == "proc2")
                    {
                        string procName = GetStringFromQueryString("procName", "");
                        string parameters = GetStringFromQueryString("parameters", "");
                        RunPrc2(procName, parameters);
                    }


                    break;
                case "runSpHelp":
                    // sp_helptext returns the object's definition as rows of text. Quotes in the
                    // name are doubled so it stays one literal, e.g. a'b becomes 'a''b'.
                    System.Data.DataTable dataTable = _bll.GetDataBySqlComm("sp_helptext '" + GetStringFromQueryString("object", "").Replace("'", "''") + "'");
                    if (dataTable != null)
                    {
                        StringBuilder spText = new StringBuilder("");
                        // Rows are joined with AppendLine, so each row ends with a line break. A
                        // null table writes nothing.
                        foreach (DataRow row in dataTable.Rows)
                        { 
                            spText.AppendLine(row.ItemArray[0].ToString());
                        }
                        Response.Write(spText.ToString());
                    }
                    break;
                case "runSqlScript":
                    // Both values go through the Request indexer, so a long script can arrive in
                    // the posted form body.
                    string sqlScript = Request["sqlScript"];
                    string name = Request["name"];
                    // An empty script or a missing User returns from the whole Page_Load with no
                    // output.
                    if (string.IsNullOrEmpty(sqlScript)) {
                        return;
                    }
                    if (User == null) { 
                        return; 
                    }               
                   
                    try
                    {
                        // The script runs first and is logged only if it succeeds. If it throws,
                        // no row is inserted and the message is written as JSON-like text.
                        int count= _bll.RunSqlCommand(sqlScript);

                        // Builds one t_sys_db_object_script row with a new id, the name, the
                        // script text, the user and the current time. _bll.entity must be set
                        // before Insert.
                        DataTableBaseEntity entity_script = new DataTableBaseEntity();
                        entity_script.TableName = "t_sys_db_object_script";
                        entity_script.CreateDT();
                        entity_script.SetValue("id",Guid.NewGuid());
                        entity_script.SetValue("name",name);
                        entity_script.SetValue("script", sqlScript);
                        entity_script.SetValue("add_user", UserId);
                        entity_script.SetValue("add_time", DateTime.Now);
                        _bll.entity = entity_script;
                        _bll.Insert();

                        Response.Write( count.ToString());
                    }
                    catch (Exception ex)
                    {
                        Response.Write("{msg:'error," + HttpUtility.JavaScriptStringEncode(ex.Message) + "'}");
                    }
                    break;
                case "genHTML":
                    string entityName = GetStringFromQueryString("table", "");
                    // Generator.GeneratorUI builds HTML for the named table, with the second
                    // argument passed empty.
                    string html= Generator.GeneratorUI(entityName, "");
                    Response.Write(html );
                    break;
                case "CommonDataImport": //导入数据
                    string importEntity = GetStringFromQueryString("table", "");
                    string path = GetStringFromQueryString("file", "");
                    // The requested file name is resolved under the site's Upload folder through
                    // FileHelper.GetPathInFolder.
                    string fullPath = FileHelper.GetPathInFolder(Server.MapPath("/") + "Upload/", path);

                    DataImportBase importer = new DataImportBase();
                    // Reading the spreadsheet happens outside the try, so a read failure is not
                    // wrapped in ErrorException.
                    System.Data.DataTable data = importer.GetExeclTable(fullPath);
                    try
                    {
                        importer.Import(data, importEntity);
                        Response.Write("importSucess");
                    }
                    catch (Exception ex)
                    {
                        // Import failures are rethrown as ErrorException carrying the current user
                        // instead of being written to the response.
                        throw new ErrorException(ex, User);
                    }
                    break;              
                case "initScript": //加载JS到数据库
                    // Each run inserts one new Set_Script row with a new key for every file in
                    // /Scripts/AppJs/, whether or not earlier runs stored the same file.
                    string[] paths = System.IO.Directory.GetFiles(Server.MapPath("/Scripts/AppJs/"));
                    foreach (string fileJs in paths)
                    {
                        DataTableBaseEntity entity_Script = new DataTableBaseEntity();
                        entity_Script.TableName = "Set_Script";
                        entity_Script.CreateDT();
                        // The key column is found with EntityExtend.getKey and filled with a new
                        // Guid. FunctionID is left null and EntityName empty.
                        entity_Script.DRow[EntityExtend.getKey(entity_Script)] = Guid.NewGuid();
                        entity_Script.DRow["FunctionID"] = DBNull.Value;
                        entity_Script.DRow["EntityName"] = "";
                        // FileName keeps the site path, e.g. /Scripts/AppJs/a.js, while FilePath
                        // holds only a.js.
                        entity_Script.DRow["FileName"] = "/Scripts/AppJs/" + FileHelper.GetFileNameNoPath(fileJs);
                        entity_Script.DRow["FilePath"] = FileHelper.GetFileNameNoPath(fileJs);
                        entity_Script.DRow["add_user"] = UserId;
                        entity_Script.DRow["add_time"] = DateTime.Now;
                        entity_Script.DRow["ScriptText"] = FileHelper.GetFileContent(fileJs);
                        // TableKeyField is taken from GetKey before _bll receives the entity for
                        // Insert.
                        entity_Script.TableKeyField = entity_Script.GetKey()[0];
                        _bll.entity = entity_Script;
                        _bll.Insert();
                    }
                    break;
                case "getSequence":
                    string para = this.GetStringFromQueryString("para", "");
                    // The parts are passed to IDMaker.GetSequenceStr, with missing ones as empty
                    // strings; e.g. "ORD,2" calls GetSequenceStr("ORD","2","",""). An empty para
                    // still gives one empty part, and more than four parts leave result empty.
                    string[] paras= para.Split(',');
                    string result = "";
                    if (paras.Length == 1) {
                        result = IDMaker.GetSequenceStr(paras[0],"","","");
                    }
                    if (paras.Length == 2)
                    {
                        result = IDMaker.GetSequenceStr(paras[0],paras[1], "", "");
                    }
                    if (paras.Length == 3)
                    {
                        result = IDMaker.GetSequenceStr(paras[0], paras[1], paras[2], "");
                    }
                    if (paras.Length == 4)
                    {
                        result = IDMaker.GetSequenceStr(paras[0], paras[1], paras[2], paras[3]);
                    }
                    Response.Write(result);
                    // Response.End stops the request here, so the break below is not reached in
                    // normal flow.
                    Response.End();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Calls _bll.RunProcedure with each comma-separated piece as a string argument, so "a,b"
        /// gives two arguments. It writes stuats 1 with the row count, adding returnValue from the
        /// first column of the first row when rows exist. Any exception gives stuats 0 with the
        /// message.
        /// </summary>
        private void RunPrc(string procName, string parameters){   
                   
            // Null or empty parameters become an empty array rather than one empty string.
            object[] paras = string.IsNullOrEmpty(parameters) ? new object[0] : parameters.Split(',');
            try
            {               
                    IResultSet rs = _bll.RunProcedure(procName, paras);
                string result = "";
                    if (rs.Rows > 0) {
                        // GetRow(0) is cast to object[] and its first element is turned into text.
                        result= ((object[])rs.GetRow(0))[0].ToString();
                    }
                    if (rs.Rows == 0)
                    {
                        Response.Write("{stuats:1,msg:'" + rs.Rows.ToString() + "'}");
                    }
                    else { 
                        Response.Write("{stuats:1,msg:'" + rs.Rows.ToString() + "',returnValue:'" + result + "'}");                    
                    }
            }
            catch (Exception ex)
            {
                Response.Write("{stuats:0,msg:'" + ex.Message + "'}");                
            }    
        }

        /// <summary>
        /// Builds an exec statement instead of calling RunProcedure. procName goes through
        /// DbSql.QuoteName, and each parameter becomes a quoted literal with quotes doubled, so
        /// "a,b'c" gives 'a','b''c'. The result table is written as JSON, and errors are reported
        /// as in RunPrc.
        /// </summary>
        private void RunPrc2(string procName, string parameters)
        {

            object[] paras = string.IsNullOrEmpty(parameters) ? new object[0] : parameters.Split(',');
            try
            {
                string para = string.Empty;

                foreach (object p in paras)
                {
                    // The first literal has no leading comma; each later one is prefixed with one.
                    if (para.Length == 0)
                    {
                        para = para + "'" + p.ToString().Replace("'", "''") + "'";
                    }
                    else
                    {
                        para = para + ",'" + p.ToString().Replace("'", "''") + "'";
                    }
                }
                System.Data.DataTable dt = _bll.GetDataBySqlComm(string.Format("exec {0} {1}", DbSql.QuoteName(procName), para));
                string json = Globals.DataTableToJSON(dt);
                Response.Write(json);
            }
            catch (Exception ex)
            {
                Response.Write("{stuats:0,msg:'" + ex.Message + "'}");
            }
        }
    }
}
