/*
 * Builds a configurable list page for an entity name: the grid columns, the query form and the
 * edit window settings all come from configuration rows in the database. OnLoad reads the
 * t_set_datagrid column rows and the t_set_entity row, then continues the base page load. The
 * page's properties turn the shared column list into grid column markup, query inputs, CSS widths,
 * field lists and per-column data-source script variables. Each builder loads the column list
 * itself while it is still null, so whichever runs first decides which rows fill the shared cache.
 * Toolbar strings and opertionItems are only stored here; getItem renders opertionItems by area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using JALDERO.Common;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule.Sys;
using JALDERO.DBModule;
using JALDERO.Bussiness;
using System.IO;
using JALDERO.DAL;
using JALDERO.CodeGenerator;

namespace JALDERO.Web.BackEnd
{
    public class ListPage : JALDERO.Web.BackEnd.BasePage
    {
        #region 
      /// <summary>
      /// Set in OnLoad from the entity row's query_html. It is a separate field from Query_Html,
      /// which is what GeneratorQueryItem checks.
      /// </summary>
      public  String  _query_html;
        string _edit_self_script;
        string _list_self_script;
        /// <summary>
        /// Edit window size from the entity row. Without such a row it stays 0, and EditWindowWidth
        /// and EditWindowHeight then report 600 and 450.
        /// </summary>
        public int _width;
        public int _height;
        /// <summary>
        /// Column configuration rows shared by every builder below. OnLoad fills it by function id
        /// and falls back to the entity name only when that lookup returns null. Builders reload it
        /// only while it is still null, and the reload in CreateDataGridColumns also excludes rows
        /// whose is_visiable is 'N'.
        /// </summary>
        public IList<t_set_datagrid> list;
        /// <summary>
        /// Condition, Order, MasterPara and ForeignKey read the query string on every access and
        /// default to an empty string. MasterEntityName defaults to DatDepartment.
        /// </summary>
        public string  Condition
        {
            get {
                return GetStringFromQueryString("condition", "");
            }
        }
        /// <summary>
        /// Resolves the key field name for EntityName on every read. When reflection yields a
        /// BaseEntity for that name, that instance supplies the key. Otherwise a
        /// DataTableBaseEntity is pointed at the table of that name and asked for its key field.
        /// </summary>
        public override string  EntityId
        {
	        get 
	        { 
		       BaseEntity entity= Reflection.CreateEntitysInstance(this.EntityName) as BaseEntity; 
               if (entity!=null)
               {
                   return entity.GetTableKeyField();
               }
               else
               {
                   DataTableBaseEntity  dynentity=new DataTableBaseEntity();
                   dynentity.TableName=this.EntityName;
                   dynentity.TableKeyField=dynentity.GetTableKeyField();
                   return dynentity.TableKeyField;
               }
	        }
        }
        public string Order
        {
            get {
                return GetStringFromQueryString("order", "");
            }
        }
        public string MasterEntityName
        {
            get {
                return GetStringFromQueryString("masterentity", "DatDepartment");
            }
        }
        public string MasterPara
        {
           get {
                return GetStringFromQueryString("masterPara", "");
            }
        }

        private string _detail_entity_name;
        public string DetailEntityName
        {
            get{
                return _detail_entity_name;
            }
            set{
                _detail_entity_name = value;
            }
        }
        public string ForeignKey
        {
            get {
                return GetStringFromQueryString("ForeignKey", "");
                
            }
           
        }
        /// <summary>
        /// 表格显示列
        /// </summary>
        public string DataFields
        {
                // DataFields returns column markup from CreateDataGridColumns and DataColums
                // returns the quoted name list from GetColums; both are recomputed on every read.
                get { return CreateDataGridColumns();}
        }
        /// <summary>
        /// 表格显示列
        /// </summary>
        public string DataColums
        {
                get { return GetColums();}
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and turns
        /// null into an empty string; for example O'Hara becomes O''Hara.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
      /// <summary>
      /// Loads all configuration before calling base.OnLoad, so anything run from the base load
      /// already sees list, EditPage, the window size and the scripts.
      /// </summary>
      protected override void OnLoad(EventArgs e)
      {
          t_set_datagrid _datagrid = new t_set_datagrid();
          BaseBussnies _gridBLL = new BaseBussnies(_datagrid);
          list = _gridBLL.GetEntitys<t_set_datagrid>("function_id='" + FunctionID + "'");
          // Only a null result triggers the entity-name lookup; an empty list from the function
          // lookup is kept as it is.
          if (list == null)
          {
              list = _gridBLL.GetEntitys<t_set_datagrid>("entity='" + SqlText(EntityName) + "'");
          }
          IList<t_set_entity> entitys_list = _gridBLL.GetEntitys<t_set_entity>("table_name='" + SqlText(EntityName) + "'");
          // Only the first matching entity row is used. Without one, the size, EditPage and script
          // fields keep their current values.
          t_set_entity entity = entitys_list != null ? entitys_list.FirstOrDefault() : null;
          if (entity != null)
          {
              _width = entity.edit_page_width;
              _height = entity.edit_page_height;
              this.EditPage = entity.edit_page;
              _list_self_script = entity.list_self_script;
              _edit_self_script = entity.edit_self_script;
              _query_html = entity.query_html;

          }
          
            
          base.OnLoad(e);
      }
        string _query_html_text;
        /// <summary>
        /// Cache for GeneratorQueryItem: once it holds non-empty markup, that method returns it
        /// without reading files or column rows.
        /// </summary>
        public string Query_Html
        {
            get { return _query_html_text; }
            set { _query_html_text = value; }
        }
    

        public string Edit_self_script
        {
            get { return _edit_self_script; }
            set { _edit_self_script = value; }
        }

        public string List_self_script
        {
            get { return _list_self_script; }
            set { _list_self_script = value; }
        }
       

        /// <summary>
        /// Returns the per-entity toolbar template from /extendpage/template/toolbar, or an empty
        /// string when the file is missing or empty. The file is read on every access;
        /// SqlToolBarHtml does the same for the _sql variant.
        /// </summary>
        public string ToolBarHtml
        {
            get
            {
               if(System.IO.File.Exists(Server.MapPath(string.Format("/extendpage/template/toolbar/{0}.html",EntityName))))
               {
                 string filename= Server.MapPath(string.Format("/extendpage/template/toolbar/{0}.html", EntityName));

                 string html = JALDERO.Common.FileHelper.GetFileContent(filename);
                 if (string.IsNullOrEmpty(html) == false)
                    return html;
               }  
               return "";
            }
        }
        public string SqlToolBarHtml
        {
            get
            {
                if (System.IO.File.Exists(Server.MapPath(string.Format("/extendpage/template/toolbar/{0}_sql.html", EntityName))))
                {
                    string filename = Server.MapPath(string.Format("/extendpage/template/toolbar/{0}_sql.html", EntityName));

                    string html = JALDERO.Common.FileHelper.GetFileContent(filename);
                    if (string.IsNullOrEmpty(html) == false)
                        return html;
                }
                return "";
            }
        }
        public string QueryHtml
        {
            get {
                // Regenerated through the overridable GeneratorQueryItem on every read.
                return GeneratorQueryItem();
            }
        }
        /// <summary>
        /// Produces the query form in three tiers. A non-empty Query_Html is returned first. Next
        /// comes a non-empty /extendpage/query/{EntityName}.html file, which is cached into
        /// Query_Html. Only then is markup built from the column rows.
        /// </summary>
        public virtual string GeneratorQueryItem()
        {
        
            if (!string.IsNullOrEmpty(this.Query_Html))
                return Query_Html;
            string cfile = Server.MapPath(string.Format("/extendpage/query/{0}.html",  EntityName));
            if (System.IO.File.Exists(cfile))
            {
                Query_Html = FileHelper.GetFileContent(cfile);
                if (!string.IsNullOrEmpty(this.Query_Html))
                    return Query_Html;
            }
            if (list == null)
            {
                // _bll comes from the base page; rows loaded here are not filtered.
                list = _bll.GetEntitys<t_set_datagrid>("entity='" + SqlText(EntityName) + "'");
            }
            if (list == null)
                return "";

            StringBuilder _r = new StringBuilder("");
            // div1 holds one input and div2 a pair for a range; {0} becomes the column name in the
            // query_item_ id.
            string div1 = "<div class=\"col1\" id=\"query_item_{0}\"><table class=\"query_table\"><tr><td class=\"label\">{1}</td><td class=\"exp\">{2}</td><td>{3}</td></tr></table></div>";
            string div2 = "<div class=\"col2\" id=\"query_item_{0}\"><table class=\"query_table\"><tr><td class=\"label\">{1}</td><td class=\"exp\">{2}</td><td>{3}</td><td>{4}</td></tr></table></div>";
            var querylist = from p in this.list orderby p.sort select p;

            foreach (t_set_datagrid grid in querylist)
            {
                // Rows flagged N for custom query or visibility are left out; any other value,
                // null included, keeps the row.
                if (grid.is_define_query == "N")
                    continue;
                if (grid.is_visiable == "N")
                    continue;
               
                // Date types always get a from/to pair, int types only when is_between is Y, and
                // every other type a single input. For example, an int column amount with
                // is_between Y yields inputs named amount and amount_1.
                if (grid.data_type.ToLower().Contains("date"))
                { _r.AppendLine(string.Format(div2, grid.name, grid.caption, GetExp(grid), CovertCtrl(grid, 1), CovertCtrl(grid, 0))); }
                    else if (grid.data_type.ToLower().Contains("int"))
                    {
                        if (grid.is_between == "Y")
                        {
                            _r.AppendLine(string.Format(div2, grid.name, grid.caption,  GetExp(grid), CovertCtrl(grid, 1), CovertCtrl(grid, 0)));
                        }
                        else
                        {
                            _r.AppendLine(string.Format(div1, grid.name, grid.caption,  GetExp(grid), CovertCtrl(grid, 1)));
                        }
                    }
                    else
                    { _r.AppendLine(string.Format(div1, grid.name, grid.caption, GetExp(grid), CovertCtrl(grid, 1))); }
                
            }


           return  _r.ToString();
        }


        /// <summary>
        /// Chooses the operator list by type. Types containing char, such as varchar, get contains,
        /// equals, not contains and not equals. Every other type gets equals, greater, less and
        /// between. This check is case-sensitive, unlike the type checks elsewhere in this class.
        /// </summary>
        public virtual string GetExp(t_set_datagrid entity)
        {
            string r = "";
            if (entity.data_type.Contains("char"))
            { r = "<select><option value=\"like\">包含</option><option value=\"=\">等于</option><option value=\" not like\">不包含</option> <option value=\"<>\">不等于</option> </select>"; }
            else
            { r = "<select><option value=\"=\">等于</option><option value=\">\">大于</option><option value=\"<\">小于</option><option value=\"between\">在..之间</option></select>"; }
            return r;
        }

        /// <summary>
        /// 比较对象根据系统中的字段类型获取控件
        /// </summary>
        /// <returns></returns>
        public virtual string CovertCtrl(t_set_datagrid entity, int index = 1)
        {
            if (index == 1)
            {
                // A uniqueidentifier becomes a combobox only for column type combobox or
                // treeselect; other column types fall through to the final textbox.
                if (entity.data_type.ToLower() == "uniqueidentifier")
                {
                    if (entity.column_type == "combobox")
                    {   
                        return string.Format("<input name=\"{0}\" class=\"mini-combobox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                    }
                    else if (entity.column_type == "treeselect")
                    {
                        return string.Format("<input name=\"{0}\" class=\"mini-combobox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                    }
                }
                else if (entity.data_type.ToLower().Contains("int"))
                {   if(entity.column_type=="checkboxcolumn")
                {

                    return string.Format("<input name=\"{0}\" class=\"mini-checkbox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                }
                return string.Format("<input name=\"{0}\" class=\"mini-textbox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                }
               
                else if (entity.data_type.ToLower().Contains("date"))
                {
                    return string.Format("<input name=\"{0}\" class=\"mini-datepicker\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                };
            }
            else
            {
                if (entity.data_type.ToLower() == "uniqueidentifier")
                {
                    if (entity.column_type == "combobox")
                    {

                        return string.Format("<input name=\"{0}_1\" class=\"mini-combobox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                    }
                    else if (entity.column_type == "treeselect")
                    {
                        return string.Format("<input name=\"{0}_1\" class=\"mini-combobox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                    }
                }
                else if (entity.data_type.ToLower().Contains("int"))
                {

                    if (entity.column_type == "checkboxcolumn")
                    {

                        return string.Format("<input name=\"{0}_1\" class=\"mini-checkbox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                    }
                    return string.Format("<input name=\"{0}_1\" class=\"mini-textbox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                }

                else if (entity.data_type.ToLower().Contains("date"))
                {
                    return string.Format("<input name=\"{0}_1\" class=\"mini-datepicker\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);
                };
            }
            // Reached by unmatched types and unmatched uniqueidentifier column types from both
            // branches, so this textbox never carries the _1 suffix, even when index is not 1.
            return string.Format("<input name=\"{0}\" class=\"mini-textbox\" style=\"width:100%;\" data=\"{0}_data\" />", entity.name);

        }
         public bool  CheckFunctionRight()
        {
		      if(FunctionID==null || FunctionID==Guid.Empty)
                return true;
            else
              return true;
                  
            
        }
        /// <summary>
        /// The getter never reports less than 600, and the setter accepts only values above 600.
        /// For example, a stored 500 reads back as 600 and setting 550 is ignored. EditWindowHeight
        /// works the same way with 450.
        /// </summary>
        public int EditWindowWidth
        {
            get {
                if(_width<600)
                {
                    return 600;
                }
                else
                return _width;
                 }
            set
            {
                if (_width != value && value > 600)
                {
                    _width = value;
                }
            }
        }
        public bool AllowEdit
        {
            get
            {
                // True only when the allowedit query-string value is exactly the lowercase text
                // true; a missing or any other value gives false.
                return GetStringFromQueryString("allowedit", "flase") == "true";
            }
        }
        public int EditWindowHeight
        {
            get {
                if (_height < 450)
                {
                    return 450;
                }
                else
                    return _height;
            }
            set
            {
                if (_height != value && value > 450)
                {
                    _height = value;
                }
            }
        }
        string _edit_page;
        public string EditPage
        {
            get {
                return _edit_page;
            }
            set
            {
                _edit_page = value;
            }
        }
       
        public string DataTableCss
        {
            get { return GetColumsCss(); }
        }
        /// <summary>
        /// 快速查询字段
        /// </summary>
       public String QuciklyQueryFields
        {
            get { return GetDataQueryFields(); }
        }
        /// <summary>
        /// 高级查询字段
        /// </summary>
       public string DataQueryFields
       {
           get { return GetDataQueryFields (); }
       }
       /// <summary>
       /// Joins, in list order, the names of rows with is_query Y into a comma-separated string
       /// without a trailing comma. For example, rows code and name give code,name, and no such
       /// rows give an empty string.
       /// </summary>
       public virtual String  GetDataQueryFields()
       {
           if (list == null)
           {
               t_set_datagrid _datagrid = new t_set_datagrid();
               BaseBussnies<t_set_datagrid > _gridBLL = new BaseBussnies<t_set_datagrid>(_datagrid);
               list = _gridBLL.GetEntityListByCondition<t_set_datagrid >(" entity='" + SqlText(EntityName) + "'");
           }
           if (list == null)
               return "";

          var  array = from  e in list where (e.is_query=="Y") select e;
           string r="";
           foreach (t_set_datagrid item in array)
           {
               r += item.name + ",";
           }
           return r == string.Empty ? "" : r.Remove(r.Length - 1, 1);
       }
        /// <summary>
        /// 获取所有数据表定义信息
        /// </summary>
        /// <returns></returns>
      public virtual String  CreateDataGridColumns()
        {
            if (list == null)
            {
                t_set_datagrid _datagrid = new t_set_datagrid();
                BaseBussnies<t_set_datagrid> _gridBLL = new BaseBussnies<t_set_datagrid>(_datagrid);
                list = _gridBLL.GetEntityListByCondition<t_set_datagrid>(" entity='" + SqlText(EntityName) + "' and is_visiable<>'N'");
            }
            // The column template and the null-list result below form a key/label/width object
            // literal, not the div markup built further down.
            string _column = "key:'{0}',label:'{1}',width:{2},{3}";
            if (list == null)
                return "{" + string.Format(_column,"Not Data", "Not Data", 400,"formatter:\"\"")  + "},";

            StringBuilder _filelds = new StringBuilder("");
            var array =list.Where(p=>p.is_visiable=="Y").OrderBy(p => p.sort).ToList();
            int r = 0;
            string _header = "";
            foreach (var item in array)
            {
                r++;
                // A new header value starts a group; a null or empty header resets _header but
                // writes no group.
                if (_header != item.header)
                {
                    _header = item.header;
                    if (!string.IsNullOrEmpty(_header))
                    {

                        var subarray = array.Where(p => p.header == _header);
                        _filelds.Append(string.Format("<div header=\"{0}\"><div property=\"columns\">", _header));
                        foreach (var subitem in subarray)
                        {
                            // In a group, a row without column_type gets an inline editor only
                            // when AllowEdit is true, with a data attribute only when both
                            // data_source_type and data_source are set. A typed row always gets an
                            // editor whose class is the editor setting or, failing that,
                            // column_type without the word column; for example checkboxcolumn
                            // gives mini-checkbox.
                            if (string.IsNullOrEmpty(subitem.column_type))
                            {
                                if (AllowEdit)
                                {
                                    _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\" headerAlign=\"center\" allowSort=\"true\" renderer=\"{5}\">{2}<input property=\"editor\" class=\"mini-{4}\" style=\"width:100%;\" {3} /></div>\n", subitem.name, subitem.width, subitem.caption, !(string.IsNullOrEmpty(subitem.data_source_type) || string.IsNullOrEmpty(subitem.data_source)) ? string.Format(" data=\"{0}_data\"", subitem.name) : "", string.IsNullOrEmpty(subitem.editor) ? "textbox" : subitem.editor, subitem.data_formatter));

                                }
                                else
                                {
                                    _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\" headerAlign=\"center\" allowSort=\"true\"  renderer=\"{3}\" >{2}</div>\n", subitem.name, subitem.width, subitem.caption, subitem.data_formatter));
                                }
                            }
                            else
                            {
                                _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\" headerAlign=\"center\" allowSort=\"true\" type=\"{3}\"  renderer=\"{5}\" >{2}<input property=\"editor\" class=\"mini-{4}\" style=\"width:100%;\" data=\"{0}_data\" /></div>\n", subitem.name, subitem.width, subitem.caption, subitem.column_type, string.IsNullOrEmpty(subitem.editor) ? subitem.column_type.Replace("column", "") : subitem.editor, subitem.data_formatter));

                            }

                        }
                        _filelds.Append("</div></div>\n");
                    }
                }
              // A row whose header matches the current non-empty group was already written inside
              // that group and is skipped. The ungrouped branches below write no renderer
              // attribute, and the typed one takes its editor class from column_type alone.
              if( _header == item.header & !string.IsNullOrEmpty(_header))
                {
                    
                }
              else if (string.IsNullOrEmpty(item.column_type))
              {
                  if (AllowEdit)
                  {
                      _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\" headerAlign=\"center\" allowSort=\"true\">{2}<input property=\"editor\" class=\"mini-{4}\" style=\"width:100%;\" {3} /></div>\n", item.name, item.width, item.caption, !(string.IsNullOrEmpty(item.data_source_type) || string.IsNullOrEmpty(item.data_source)) ? string.Format(" data=\"{0}_data\"", item.name) : "", string.IsNullOrEmpty(item.editor) ? "textbox" : item.editor));
                  }
                  else
                  {
                      _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\"  headerAlign=\"center\" allowSort=\"true\">{2}</div>\n", item.name, item.width, item.caption));
                  }
              }
                else
              {
                  _filelds.Append(string.Format("<div field=\"{0}\" width=\"{1}\" headerAlign=\"center\" allowSort=\"true\" type=\"{3}\">{2} <input property=\"editor\" class=\"mini-{4}\" style=\"width:100%;\" data=\"{0}_data\" /></div>\n", item.name, item.width, item.caption, item.column_type, item.column_type.Replace("column", "")));

              }
            }
            // Drops the final newline.
            if (_filelds.Length > 0)
                _filelds.Remove(_filelds.Length - 1, 1);
            return _filelds.ToString();
        }
           public string ColumnDataSource
      {
          get { return GetColumnDataSource(); }
      }
       /// <summary>
       /// Writes one var {name}_data=...; line per row that has both a data source type and a data
       /// source; the data attributes in the grid and query markup refer to these variables. It
       /// returns an empty string while list is still null, so it relies on OnLoad or another
       /// builder having loaded the rows.
       /// </summary>
       public virtual  string GetColumnDataSource()
      {
          if (list == null)
          {
              return "";
          }
          else
          {
             var data_list =  list.Where(p => !string.IsNullOrEmpty(p.data_source_type) && !string.IsNullOrEmpty(p.data_source));

             if (data_list != null && data_list.Count() > 0)
             {
                 StringBuilder _data = new StringBuilder("");
                 foreach (var data in data_list)
                 {
                     var script = "var {0}={1};";
                     string dataJson = "";
                     // sql runs the stored statement and converts the result to JSON, json uses
                     // the text as it is, and dic reads id/text pairs from
                     // v_data_base_dictionary_detail by code. fix and unknown types yield no data
                     // and the row is skipped. For example, a row status with type json and source
                     // [1,2] yields var status_data=[1,2];
                     switch (data.data_source_type.ToLower())
                     {
                         case "sql":
                             System.Data.DataTable dt=  _bll.GetDataBySqlComm(data.data_source);
                             dataJson = Globals.DataTableToJSON(  dt);
                             break;
                         case "json":
                             dataJson = data.data_source;
                             break;
                             //基础字典
                         case "dic":
                             System.Data.DataTable dd = _bll.GetDataBySqlComm("select id,value as [text] from v_data_base_dictionary_detail\r\nwhere code='" + SqlText(data.data_source) + "'");
                             dataJson = Globals.DataTableToJSON(dd);
                             break;
                             //固定字典
                         case "fix":
                             break;
                         default:
                             break;
                     }

                     if (dataJson == "")
                         continue;
                     _data.AppendLine(string.Format(script, data.name + "_data", dataJson));
                     
                 }
                 return _data.ToString();
             }
             return "";
          }
      }
        /// <summary>
        /// 获取所有数据表定义信息
        /// </summary>
        /// <returns></returns>
        public virtual String GetDetailDataFields()
        {
            if (list == null)
            {
                t_set_datagrid _datagrid = new t_set_datagrid();
                BaseBussnies _gridBLL = new BaseBussnies(_datagrid);
                list = _gridBLL.GetEntitys<t_set_datagrid>("entity='" + SqlText(EntityName) + "'");
            }
            string _column = "key:'{0}',label:'{1}',width:{2},{3}";
            if (list == null)
                return "{" + string.Format(_column, "Not Data", "Not Data", 400, "formatter:\"\"") + "},";

            StringBuilder _filelds = new StringBuilder("");
            var array = list.Where(p => p.is_visiable == "Y").OrderBy(p => p.sort).ToList();
            int r = 0;
            foreach (var item in array)
            {
                r++;
                _filelds.Append("{" + string.Format(_column, item.name, item.caption, item.width > 0 ? item.width : 200, string.IsNullOrEmpty(item.data_formatter) ? "sortable:true,resizeable:true,editor: new YAHOO.widget.TextareaCellEditor()" : "formatter:" + item.data_formatter + ",sortable:true,resizeable:true,editor: new YAHOO.widget.TextareaCellEditor()") + "},");
                if (r == 1)
                    _filelds.Append("{" + string.Format(_column, "calsaVio_Selected", "", 10, "formatter:\"checkbox\"") + "},");
            }
            if (_filelds.Length > 0)
                _filelds.Remove(_filelds.Length - 1, 1);
            return _filelds.ToString();
        }
       /// <summary>
       /// Lists every row name in sort order as quoted, comma-separated items with
       /// calsaVio_Selected after the first, such as 'a','calsaVio_Selected','b'. Unlike the grid
       /// builders, it does not filter on visibility.
       /// </summary>
       public virtual String  GetColums()
      {

          if (list == null)
          {
              t_set_datagrid _datagrid = new t_set_datagrid();
              BaseBussnies _gridBLL = new BaseBussnies(_datagrid);
              list = _gridBLL.GetEntitys<t_set_datagrid>("entity='" + SqlText(EntityName) + "'");
          }


          if (list == null)
              return "";

          StringBuilder _filelds = new StringBuilder("");
          var array = from p in list orderby p.sort select p;
          int r = 0;
          foreach (var item in array)
          {
              {
                  _filelds.Append("'"+item.name + "',");
                  if (r==0)
                  {
                      _filelds.Append("'calsaVio_Selected',");
                      r = 1;
                  }
              }

          }
          _filelds.Remove(_filelds.Length - 1, 1);
          return _filelds.ToString();
      }
        /// <summary>
        /// Looks up the t_sys_function row for FunctionID on every read. When found, it also sets
        /// the page Title before returning the function name.
        /// </summary>
        public string PageTitle
        {
            get
            {
                t_sys_function entity = _bll.GetEntityByCondition<t_sys_function>(" function_id = '" + FunctionID + "'");
                if (entity == null)
                    return "";
                else
                {this.Page.Title = entity.name;
                return entity.name; }
            }
        }
        /// <summary>
        /// 设置列的显示宽度
        /// </summary>
        /// <returns></returns>
        public virtual String  GetColumsCss()
      {
          if (list == null)
          {
              t_set_datagrid _datagrid = new t_set_datagrid();
              BaseBussnies _gridBLL = new BaseBussnies(_datagrid);
              list = _gridBLL.GetEntitys<t_set_datagrid>("entity='" + SqlText(EntityName) + "'");
          }
            // $ and @ are written where the CSS braces go, so the {0} and {1} placeholders are the
            // only braces during substitution; they are turned back into braces at the end.
            string _css_column=".yui-skin-sam .yui-dt-col-{0}$width:{1}@\n";;
          if (list == null)
              return string.Format(_css_column, "Not Data",400 ).Replace("$","{").Replace("@","}");

          StringBuilder _css = new StringBuilder("");
          var array=list.OrderBy(p=>p.sort);
          int r=0;
         
          foreach (var item in array)
          {
              r++;
              // Count enumerates the ordered sequence again on each pass to detect the last row.
              if(r==System.Linq.Enumerable.Count(array)){
                   _css.Append(_css_column.Replace("{0}",item.name ).Replace("{1}","100%"));
              }
              else{
                _css.Append(_css_column.Replace("{0}",item.name ).Replace("{1}",item.width<200?"200px":item.width.ToString()+"px"));
              }
          }
            // Removes the final newline.
            _css.Remove(_css.Length-1,1);
            return _css.ToString().Replace("$","{").Replace("@","}");
        }
        #endregion
      /// <summary>
      /// 工具条菜单
      /// </summary>
      string _btnitems;
      /// <summary>
      /// Toolbar markup holders like this one and the BtnItems_Group properties below are only
      /// stored and returned by this class, which never assigns them itself.
      /// </summary>
      public string BtnItems
      {
          get
          {
              return _btnitems;
          }
          set
          {
              _btnitems = value;
          }
      }
      /// <summary>
      /// 工具条菜单
      /// </summary>
      string _left_btnitems;
      public string Left_BtnItems
      {
          get
          {
              return _left_btnitems;
          }
          set
          {
              _left_btnitems = value;
          }
      }
        /// <summary>
        /// 工具条菜单
        /// </summary>
        string _btnitems_group1;
        public string BtnItems_Group1
        {
            get
            {
                return _btnitems_group1;
            }
            set
            {
                _btnitems_group1 = value;
            }
        }
        /// <summary>
        /// 工具条菜单
        /// </summary>
        string _btnitems_group2;
        public string BtnItems_Group2
        {
            get
            {
                return _btnitems_group2;
            }
            set
            {
                _btnitems_group2 = value;
            }
        }
        /// <summary>
        /// 工具条菜单
        /// </summary>
        string _btnitems_group3;
        public string BtnItems_Group3
        {
            get
            {
                return _btnitems_group3;
            }
            set
            {
                _btnitems_group3 = value;
            }
        }
         /// <summary>
        /// 工具条菜单
        /// </summary>
        string _btnitems_group4;
        public string BtnItems_Group4
        {
            get
            {
                return _btnitems_group4;
            }
            set
            {
                _btnitems_group4 = value;
            }
        }
      /// <summary>
      /// 工具栏事件绑定
      /// </summary>
      string _btnevents;
      /// <summary>
      /// BtnEvents and InitBtnEvents are plain script holders in the same way, never assigned
      /// within this class.
      /// </summary>
      public string BtnEvents
      {
          get
          {
              return _btnevents;
          }
          set
          {
              _btnevents = value;
          }
      }
      string _initbtnevents;
      public string InitBtnEvents
      {
          get
          {
              return _initbtnevents;
          }
          set
          {
              _initbtnevents = value;
          }
      }
      /// <summary>
      /// Empty here; derived pages can override it to fill the toolbar properties or opertionItems.
      /// </summary>
      public virtual void SetButtons()
      {

      }
      /// <summary>
      /// Items rendered by getItem and selected by their area value; the list starts empty.
      /// </summary>
      public IList<OpertionItems> opertionItems = new List<OpertionItems>();

      /// <summary>
      /// Reads the current user's default saved query (IsDefault Y) for this function on every
      /// access and returns its Condition. The result is an empty string when the lookup returns
      /// null or finds nothing; when several match, the first returned wins.
      /// </summary>
      public string DefineCondition
      {
          get
          {
              BaseBussnies bll = new BaseBussnies();
              var array = bll.GetEntitys<QuerySolution>("add_user='"+UserId+"' and FunctionID='"+FunctionID+"' and IsDefault='Y'");
              if(array!=null)
              {  
                  var entity= array.FirstOrDefault(); 
                  if(entity==null)
                      return "";
                      else
                  return entity.Condition;
              }
              return "";
              
          }
      }
      /// <summary>
      /// Concatenates the item markup of every opertionItems entry whose area equals the argument,
      /// keeping list order; an area with no entries gives an empty string.
      /// </summary>
      public string getItem(string area)
        {
            var myitems = opertionItems.Where(p => p.area == area).ToList();
            StringBuilder _itemHtml = new StringBuilder("");
            if (myitems == null)
                return "";
            foreach (OpertionItems item in myitems)
            {
                _itemHtml.Append(item.item);
            }
            return _itemHtml.ToString();
        }

    }
}
