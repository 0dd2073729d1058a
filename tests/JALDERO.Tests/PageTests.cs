/*
 * Renders the site's generated pages (custom edit forms, the file editor, the SQL manager, chart
 * reports and both data grids) and checks their HTML and inline script. Each test seeds its own
 * tables and setting rows through the admin client's SQL endpoint before it fetches a page. Form
 * and Grid build those seeds: a master table with a detail table and a custom form, or a function
 * with buttons, columns, a dictionary, a query solution and a toolbar template. Table names come
 * from SiteFixture.Table, so seeds from different tests do not collide in the shared database.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace JALDERO.Tests
{
    [Collection("site")]
    public class PageTests
    {
        readonly SiteFixture _site;
        readonly HttpClient _client;

        public PageTests(SiteFixture site)
        {
            _site = site;
            // xUnit builds a new instance for every test, so each test gets its own freshly
            // logged-in admin client.
            _client = site.Client();
        }

        /// <summary>
        /// The SQL goes through string.Format, so literal braces in it must be doubled, as in the
        /// JSON that Form writes.
        /// </summary>
        void Exec(string sql, params object[] args)
        {
            SiteFixture.Exec(_client, string.Format(sql, args));
        }

        /// <summary>
        /// A master table with a detail table and the custom form that names it.
        /// </summary>
        string Form(out string detail)
        {
            var master = SiteFixture.Table(_client, 0);
            detail = master + "_d";
            // The detail rows point at master rows through master_id, which is the link the edit
            // page uses to fill each detail list.
            Exec("create table {0} (id uniqueidentifier not null primary key, master_id uniqueidentifier not null references {1} (id), name nvarchar(20) null)", detail, master);
            // detail_json is a JSON array whose DetailsTableName names the detail table.
            // web_form_content is the markup the page puts inside its form div.
            Exec("insert into t_sys_custom_define_form (id, code, master_table, detail_json, web_form_content) values (newid(), 'f', '{0}', '[{{\"DetailsTableName\":\"{1}\"}}]', '<input class=\"mini-textbox\" name=\"code\" />')", master, detail);
            // edit_self_script is copied into the edit page verbatim, and the tests look for it
            // there.
            Exec("insert into t_set_entity (id, table_name, edit_self_script) values (newid(), '{0}', 'var editSelf = 1;')", master);
            return master;
        }

        [Fact]
        public void DefineEditFormShowsTheFormWithANewInstance()
        {
            string detail;
            var master = Form(out detail);
            var page = SiteFixture.Get(_client, "DefineEditForm.aspx?entity=" + master);
            Assert.Contains("<div id=\"form\"><input class=\"mini-textbox\" name=\"code\" /></div>", page);
            // The backreference \1 requires the detail template's master_id to equal the new GUID
            // given to the instance, and the instance's code and qty to be empty strings.
            Assert.Matches("var instance=\\{\"id\":\"([0-9a-f-]{36})\",\"code\":\"\",\"qty\":\"\"\\};var " + detail + "=\\{\"id\":\"\",\"master_id\":\"\\1\",\"name\":\"\"\\};", page);
            Assert.Contains("var _" + detail + "List=[];", page);
            Assert.Contains("var editSelf = 1;", page);
        }

        [Fact]
        public void DefineEditFormShowsARowWithItsDetailRows()
        {
            string detail;
            var master = Form(out detail);
            var id = Guid.NewGuid();
            Exec("insert into {0} (id, code, qty) values ('{1}', 'M1', 3)", master, id);
            // The detail row's master_id is the master row's id, so the page must list it under
            // the master.
            Exec("insert into {0} (id, master_id, name) values ('{1}', '{2}', 'd1')", detail, Guid.Empty, id);
            var page = SiteFixture.Get(_client, "DefineEditForm.aspx?ui=easyui&entity=" + master + "&id=" + id);
            // With ui=easyui the stored mini-textbox class comes out as easyui-textbox.
            Assert.Contains("<input class=\"easyui-textbox\" name=\"code\" />", page);
            Assert.Contains("var action = \"update\";", page);
            // qty is rendered as the JSON number 3 and not as a string.
            Assert.Contains("var instance={\"id\":\"" + id + "\",\"code\":\"M1\",\"qty\":3};", page);
            Assert.Contains("var _" + detail + "List=[{\"id\":\"" + Guid.Empty + "\",\"master_id\":\"" + id + "\",\"name\":\"d1\"}];", page);
            // This second table has an int key and no custom form. Its id 5 must come out unquoted
            // in the instance.
            Exec("create table {0}_i (id int not null primary key, code nvarchar(20) null)", master);
            Exec("insert into {0}_i (id, code) values (5, 'five')", master);
            Assert.Contains("var instance={\"id\":5,\"code\":\"five\"};", SiteFixture.Get(_client, "DefineEditForm.aspx?entity=" + master + "_i&id=5"));
        }

        [Fact]
        public void DefineEditFormWithoutAFormShowsTheTemplateFile()
        {
            var table = SiteFixture.Table(_client, 0);
            // The template goes into the copied site, which Dispose deletes, so the repository's
            // site folder is never written.
            var folder = Path.Combine(_site.SiteDir, "extendpage", "template", "html");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, table + ".html"), "<b>template</b>");
            // No custom form names this table, so the page falls back to the template file named
            // after the table.
            Assert.Contains("<div id=\"form\"><b>template</b></div>", SiteFixture.Get(_client, "DefineEditForm.aspx?entity=" + table));
        }

        [Fact]
        public void FileEditorShowsAFile()
        {
            // The path is taken from the site root, and the page shows the file's name, its folder
            // on disk and its text.
            var page = SiteFixture.Get(_client, "FileEditor.aspx?path=/App_Data/schema.sql");
            Assert.Contains("<div id=\"fileName\">schema.sql</div>", page);
            Assert.Contains("<div id=\"filePath\">" + Path.Combine(_site.SiteDir, "App_Data"), page);
            Assert.Contains("create procedure sp_InitDataListTemplate", page);
        }

        [Fact]
        public void SqlManagerShowsTheScriptOfAnObject()
        {
            // objectType V with a view name makes the page show that view's script.
            var page = SiteFixture.Get(_client, "SqlManager.aspx?objectType=V&objectName=v_user_function_operation");
            Assert.Contains("<div id=\"objectName\">v_user_function_operation</div>", page);
            Assert.Contains("from t_sys_user_function uf join t_sys_function_operation o", page);
        }

        [Fact]
        public void ChartReportShowsAnInputPerParameter()
        {
            var id = Guid.NewGuid();
            // Code and id get the same GUID, and the page is looked up by that value as its code.
            Exec("insert into t_sys_chart_report_setting (id, code, data_source) values ('{0}', '{0}', 'select 1')", id);
            Exec("insert into t_sys_chart_report_parameter (id, chart_id, name, caption, defalut_value) values (newid(), '{0}', '@begin', '开始', '2020-01-01')", id);
            // The parameter name '@begin' becomes the input id and name "begin", and its caption
            // and default value are shown around and in the input.
            Assert.Contains("按<span>开始查询统计&nbsp;</span><input id=\"begin\" name=\"begin\" value=\"2020-01-01\" type=\"text\"/>", SiteFixture.Get(_client, "chart_report.aspx?code=" + id));
        }

        /// <summary>
        /// A function over a new table with the buttons del and add, inserted out of their sort order (the user user_id may use add), its columns and settings.
        /// </summary>
        string Grid(Guid function, Guid user)
        {
            var table = SiteFixture.Table(_client, 0);
            Exec("insert into t_sys_function (function_id, name) values ('{0}', '订单')", function);
            // add is inserted first with sort 2 and del second with sort 1, so a toolbar that
            // shows del before add has been sorted by sort and not by insertion order.
            Exec("insert into t_sys_function_operation (id, function_id, name, caption, action, iconcss, place, sort) values (newid(), '{0}', 'add', '新增', 'add', 'icon-add', 'top', 2)", function);
            Exec("insert into t_sys_function_operation (id, function_id, name, caption, action, iconcss, place, sort) values (newid(), '{0}', 'del', '删除', 'del()', 'icon-del', 'top', 1)", function);
            // bar_items lists only add, so this user may use add but not del.
            Exec("insert into t_sys_user_function (id, user_id, function_id, bar_items) values (newid(), '{0}', '{1}', 'add')", user, function);
            // The three columns each take their values from a different data source type: sql,
            // json and dic. qty and id share the header 明细, which groups them under one heading.
            Exec("insert into t_set_datagrid (id, function_id, entity, name, caption, width, sort, data_type, is_visiable, is_query, data_source_type, data_source) values (newid(), '{0}', '{1}', 'code', '编码', 80, 1, 'nvarchar', 'Y', 'Y', 'sql', 'select ''a'' as id')", function, table);
            Exec("insert into t_set_datagrid (id, function_id, entity, name, caption, width, sort, header, data_type, is_visiable, data_source_type, data_source) values (newid(), '{0}', '{1}', 'qty', '数量', 60, 2, '明细', 'int', 'Y', 'json', '[1,2]')", function, table);
            Exec("insert into t_set_datagrid (id, function_id, entity, name, caption, width, sort, header, data_type, is_visiable, data_source_type, data_source) values (newid(), '{0}', '{1}', 'id', '标识', 60, 3, '明细', 'uniqueidentifier', 'Y', 'dic', '{1}')", function, table);
            // The dictionary's code is the table name, which is what the id column's dic data
            // source names. The function GUID is reused as the dictionary id and as its single
            // detail row's id.
            Exec("insert into t_data_base_dictionary (id, code, name) values ('{0}', '{1}', 'dic')", function, table);
            Exec("insert into t_data_base_dictionary_detail (id, dictionary_id, value, sort) values ('{0}', '{0}', '甲', 1)", function);
            Exec("insert into t_set_entity (id, table_name, edit_page, edit_page_width, edit_page_height, list_self_script) values (newid(), '{0}', 'Edit.aspx', 800, 300, 'var listSelf = 1;')", table);
            Exec("insert into QuerySolution (id, add_user, FunctionID, IsDefault, Condition) values (newid(), '{0}', '{1}', 'Y', 'qty > 1')", user, function);
            var toolbar = Path.Combine(_site.SiteDir, "extendpage", "template", "toolbar");
            Directory.CreateDirectory(toolbar);
            // The toolbar template named after the table is added after the function's buttons.
            File.WriteAllText(Path.Combine(toolbar, table + ".html"), "<a id=\"extra\"></a>");
            return table;
        }

        [Fact]
        public void DataGridShowsTheListViewOfAFunction()
        {
            var function = Guid.NewGuid();
            // Grid's own user grants add, but the default admin client still sees both buttons
            // here.
            var table = Grid(function, new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"));
            Exec("update t_set_datagrid set data_formatter = 'fmtCode' where entity = '{0}' and name = 'code'", table);
            // allowedit=true is what puts an editor input into each column.
            var page = SiteFixture.Get(_client, "DataGrid.aspx?allowedit=true&entity=" + table + "&functionid=" + function);
            Assert.Contains("<h1 id=\"pageTitle\">订单</h1>", page);
            // del comes first because of its lower sort value, and the template markup follows the
            // buttons.
            Assert.Contains("<div id=\"toolbar\"><a class=\"mini-button\"  iconcls=\"icon-del\" plain=\"true\"  onclick=\"del()\" id=\"del\" place=\"top\">删除</a><a class=\"mini-button\"  iconcls=\"icon-add\" plain=\"true\"  onclick=\"add\" id=\"add\" place=\"top\">新增</a><a id=\"extra\"></a></div>", page);
            Assert.Contains("<div property=\"columns\"><div field=\"code\"  name=\"code\"  width=\"80\" headerAlign=\"center\" allowSort=\"true\" renderer=\"fmtCode\">编码<input property=\"editor\" class=\"mini-textbox\" style=\"width:100%;\"  data=\"code_data\" /></div>", page);
            Assert.Contains("<div header=\"明细\"><div property=\"columns\"><div field=\"qty\" name=\"qty\" width=\"60\"", page);
            Assert.Contains("数量<input property=\"editor\"", page);
            Assert.Contains("<div field=\"id\" name=\"id\" width=\"60\"", page);
            Assert.Contains("id=\"query_item_code\"", page);
            Assert.Contains("var quicklyQueryFields = \"code\";", page);
            Assert.Contains("var defineCondition = \"qty > 1\";", page);
            // The stored edit page and width pass into the script.
            Assert.Contains("var editPage = \"Edit.aspx\", editWidth = 800, editHeight = 450;", page);
            // The sql source yields its rows, the json source is copied as given, and the
            // dictionary yields id and text pairs.
            Assert.Contains("var code_data=[{\"id\":\"a\"}];", page);
            Assert.Contains("var qty_data=[1,2];", page);
            Assert.Contains("var id_data=[{\"id\":\"" + function + "\",\"text\":\"甲\"}];", page);
            Assert.Contains("var listSelf = 1;", page);
            // A table with no function and no grid settings gets an empty query item area.
            Assert.Contains("<div id=\"queryItems\"></div>", SiteFixture.Get(_client, "DataGrid.aspx?entity=" + SiteFixture.Table(_client, 1)));
        }

        [Fact]
        public void DataGridLeavesOutButtonsAndEditorsTheUserMayNotUse()
        {
            var user = Guid.NewGuid();
            var function = Guid.NewGuid();
            // The user's name is its GUID, so the login below uses that string as the username
            // with the password admin.
            Exec("insert into DatUser (id, username, password) values ('{0}', '{0}', '21232f297a57a5a743894a0e4a801fc3')", user);
            var table = Grid(function, user);
            var client = _site.Client(false);
            // A fresh client logs in as this user, so the page is built for its bar_items instead
            // of the admin's.
            Assert.Equal("1", SiteFixture.Post(client, "Login.aspx?action=login", "username", user.ToString(), "password", "admin"));
            var page = SiteFixture.Get(client, "DataGrid.aspx?entity=" + table + "&functionid=" + function);
            Assert.Contains("id=\"add\"", page);
            Assert.DoesNotContain("id=\"del\"", page);
            // Without allowedit no column gets an editor, and without a formatter the renderer
            // stays empty.
            Assert.DoesNotContain("property=\"editor\"", page);
            Assert.Contains("<div field=\"code\"  name=\"code\" width=\"80\"  headerAlign=\"center\" allowSort=\"true\"  renderer=\"\">编码</div>", page);
        }

        [Fact]
        public void EasyUIDataGridShowsTheListInEasyuiMarkup()
        {
            var function = Guid.NewGuid();
            var table = Grid(function, new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"));
            var page = SiteFixture.Get(_client, "EasyUIDataGrid.aspx?entity=" + table + "&functionid=" + function);
            // Here the stored action add is rendered as the call add().
            Assert.Contains("<a  class=\"easyui-linkbutton\" data-options=\"iconCls:'icon-add',plain:true\" onclick=\"add()\" id=\"add\">新增</a>", page);
            // Carriage returns are stripped so the expected line breaks match. The asserted widths
            // are twice the stored ones: 80 becomes 160 and 60 becomes 120.
            Assert.Contains("<thead><tr><th field=\"code\" width=\"160\"  headerAlign=\"center\" allowSort=\"true\"  renderer=\"\">编码</th>\n<th field=\"qty\" width=\"120\" headerAlign=\"center\" allowSort=\"true\"  renderer=\"\" >数量</th>\n<th field=\"id\"", page.Replace("\r", ""));
            Assert.Contains("<h1 id=\"pageTitle\">订单</h1>", page);
        }
    }
}
