/*
 * Renders a list page's toolbar and grid column markup using "mini-" CSS classes. On load,
 * SetButtons reads the current user's operations for the function id in the query string. It fills
 * BtnItems with anchors and records each anchor in opertionItems. CreateDataGridColumns turns the
 * visible t_set_datagrid rows of EntityName into column divs, and columns that share a non-empty
 * header are wrapped in one header div. The is_created flag on each row is state shared between
 * the grouping step and the outer loop. Grouping sets it, and the loop then skips those rows.
 */
using System;
using System.Linq;
using JALDERO.Bussiness;
using System.Text;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule.Sys;

// ReSharper disable once CheckNamespace
namespace JALDERO.Web.BackEnd
{
    public class DataGrid : ListPage
    {
        #region 方法

        protected void Page_Load(object sender, System.EventArgs e)
        {
            SetButtons();
        }

        public override void SetButtons()
        {
            var activeId = GetStringFromQueryString("functionid", "");
            // Finds the view row for this function id and the current UserId. Quotes in the
            // function id are doubled to keep it inside the literal.
            var funcOpert = new BaseBussnies(new v_user_function_operation()).GetEntityByCondition(string.Format("function_id='{0}' and user_id='{1}'", activeId.Replace("'", "''"), UserId.ToString())) as v_user_function_operation;
            if (funcOpert == null)
            {//如果没找到，则认为是所有权限
                BtnItems = "";
                BtnEvents = "";
                InitBtnEvents = "";
                return;
            }
            // names, captions, actions, iconcss and places are parallel lists: index i in each
            // describes the same operation. Every one must have at least as many entries as names,
            // or the indexing below throws IndexOutOfRangeException. items is used only as a list
            // of allowed names.
            var names = funcOpert.names.Split(',');
            var captions = funcOpert.captions.Split(',');
            var actions = funcOpert.actions.Split(',');
            var items = funcOpert.BarItems.Split(',');
            var iconcss = funcOpert.iconcss.Split(',');
            var places = funcOpert.places.Split(',');

            //如果字段为空，则
            if (items == null)
            {
                BtnItems = "";
                BtnEvents = "";
                InitBtnEvents = "";
                return;
            }
            if (items.Count() == 0)
            {
                BtnItems = "";
                BtnEvents = "";
                InitBtnEvents = "";
                return;
            }

            var sb = new StringBuilder("");
            for (var i = 0; i < names.Length; i++)
            {
                // Contains compares whole entries, so BarItems "add,edit" with names "add,del"
                // emits only add. A user whose name is "admin" in any letter case gets every
                // operation.
                if (!items.Contains(names[i]) && UserName.ToLower() != "admin")
                {
                    continue;
                }

                 // Slots: {0} icon class, {1} onclick script, {2} caption, {3} element id taken
                 // from the operation name, {4} place attribute.
                 const string btnEventTemplate = @"<a class=""mini-button""  iconcls=""{0}"" plain=""true""  onclick=""{1}"" id=""{3}"" place=""{4}"">{2}</a>";
                

                var btnItem = string.Format(btnEventTemplate, iconcss[i], actions[i], captions[i], names[i], places[i]);
                sb.Append(btnItem);
                // Keeps the button's place so other code can position it by area.
                opertionItems.Add(new OpertionItems
                {
                    area = places[i],
                    item = btnItem
                });
            }
            BtnItems = sb.ToString();
        }

        /// <summary>
        /// Returns column markup for EntityName's grid. A column's editor input appears only when
        /// AllowEdit is set and the row's is_allow_edit is not "N", or when the row has a
        /// column_type.
        /// </summary>
        public override string CreateDataGridColumns()
        {
            var t = new t_set_datagrid();
            var bll = new BaseBussnies<t_set_datagrid>(t);
            var list = bll.GetEntityListByCondition<t_set_datagrid>(" entity='" + EntityName + "' and is_visiable<>'N'");
            const string template = @"key:'{0}',label:'{1}',width:{2},{3}";
            if (list == null)
            {
                return @"{" + string.Format(template, "Not Data", "Not Data", 400, "formatter:\"\"") + "},";
            }

            var sb = new StringBuilder("");
            // Only rows whose is_visiable is exactly "Y" are kept, ordered by sort.
            var columns = list.Where(p => p.is_visiable == "Y").OrderBy(p => p.sort).ToList();
            // Tracks the header of the group emitted most recently. Starting at "" means rows with
            // no header never start a group.
            string _header = "";
            foreach (var info in columns)
            {
                //set （HEADER） IF NEEd.
                if (_header != info.header)
                {
                    if (!info.is_created)
                    {
                        if (!string.IsNullOrEmpty(info.header))
                        {
                            _header = info.header;
                            // This query is deferred and reads _header when the inner foreach
                            // runs. It collects every row with that header, even rows that are not
                            // next to each other in sort order, so the whole group is emitted
                            // where its first member sorts.
                            var headers = columns.Where(p => p.header == _header); //所有相同header的，旁边全是状态 且是第一条
                            sb.Append(string.Format("<div header=\"{0}\"><div property=\"columns\">", _header));
                            foreach (var groupInfo in headers)
                            {
                                groupInfo.is_created = true;//放这里，不放 foreach list（else语句）中，是为了不重复
                                // A row with no column_type uses the plain or editable template. A
                                // typed row always gets a type attribute and an editor input.
                                if (string.IsNullOrEmpty(groupInfo.column_type))
                                {
                                    const string headerTemplate = @"<div field=""{0}"" name=""{0}"" width=""{1}"" headerAlign=""center"" allowSort=""true"" renderer=""{5}"">{2}<input property=""editor"" class=""mini-{4}"" style=""width:100%;"" {3} /></div>
";
                                    const string headerTemplateEUIEdit = @"<div field=""{0}""  name=""{0}"" width=""{1}"" headerAlign=""center"" allowSort=""true""  renderer=""{3}"" >{2}</div>
";
                                    if (AllowEdit)
                                    {
                                        // The editor class is "mini-" plus editor, or
                                        // "mini-textbox" by default. The data attribute is added
                                        // only when data_source_type and data_source are both set;
                                        // a column named "status" gets data="status_data".
                                        if (groupInfo.is_allow_edit != "N")
                                            sb.Append(string.Format(headerTemplate, groupInfo.name, groupInfo.width, groupInfo.caption, string.IsNullOrEmpty(groupInfo.data_source_type) || string.IsNullOrEmpty(groupInfo.data_source) ? "" : string.Format(" data=\"{0}_data\"", groupInfo.name), string.IsNullOrEmpty(groupInfo.editor) ? "textbox" : groupInfo.editor, groupInfo.data_formatter));
                                        else sb.Append(string.Format(headerTemplateEUIEdit, groupInfo.name, groupInfo.width, groupInfo.caption, groupInfo.data_formatter));
                                    }
                                    else
                                    {
                                        const string headerTemplateEUI = @"<div field=""{0}""  name=""{0}""  width=""{1}"" headerAlign=""center"" allowSort=""true""  renderer=""{3}"" >{2}</div>
";
                                        sb.Append(string.Format(headerTemplateEUI, groupInfo.name, groupInfo.width, groupInfo.caption, groupInfo.data_formatter));
                                    }
                                }
                                else
                                {
                                    const string headerTemplate =
                                        @"<div field=""{0}""  name=""{0}""  width=""{1}"" headerAlign=""center"" allowSort=""true"" type=""{3}""  renderer=""{5}"" >{2}<input property=""editor"" class=""mini-{4}"" style=""width:100%;"" data=""{0}_data"" /></div>
";
                                    // With no editor set, the class comes from column_type with
                                    // "column" removed, so "comboboxcolumn" becomes
                                    // "mini-combobox".
                                    sb.Append(string.Format(headerTemplate, groupInfo.name, groupInfo.width, groupInfo.caption, groupInfo.column_type, string.IsNullOrEmpty(groupInfo.editor) ? groupInfo.column_type.Replace("column", "") : groupInfo.editor, groupInfo.data_formatter));
                                }
                            }
                            sb.Append("</div></div>");
                        }
                    }
                }

                if (info.is_created)
                {
                    continue;//如果is_created已经是true了，说明在未知循环中已经完成header生成。
                }

                if (_header == info.header && !string.IsNullOrEmpty(_header))
                {
                    continue;
                }
                // A column outside any group follows the same template choice as a grouped one,
                // without a header wrapper.
                if (string.IsNullOrEmpty(info.column_type))
                {
                    const string template2 = @"<div field=""{0}""  name=""{0}""  width=""{1}"" headerAlign=""center"" allowSort=""true"" renderer=""{5}"">{2}<input property=""editor"" class=""mini-{4}"" style=""width:100%;"" {3} /></div>
";
                    const string template2EUI = @"<div field=""{0}""  name=""{0}"" width=""{1}""  headerAlign=""center"" allowSort=""true""  renderer=""{3}"">{2}</div>
";
                    if (AllowEdit)
                    {
                        if (info.is_allow_edit != "N")
                            sb.Append(string.Format(template2, info.name, info.width, info.caption, string.IsNullOrEmpty(info.data_source_type) || string.IsNullOrEmpty(info.data_source) ? "" : string.Format(" data=\"{0}_data\"", info.name), string.IsNullOrEmpty(info.editor) ? "textbox" : info.editor, info.data_formatter));
                        else sb.Append(string.Format(template2EUI, info.name, info.width, info.caption, info.data_formatter));
                    }
                    else
                    {
                        sb.Append(string.Format(template2EUI, info.name, info.width, info.caption, info.data_formatter));
                    }
                }
                else
                {
                    // A typed column always gets an editor whose class is "mini-" plus column_type
                    // with "column" removed; the editor field is not used here.
                    const string template3 =
                        @"<div field=""{0}""  name=""{0}"" width=""{1}"" headerAlign=""center"" allowSort=""true"" type=""{3}"" renderer=""{5}"">{2} <input property=""editor"" class=""mini-{4}"" style=""width:100%;"" data=""{0}_data"" /></div>
";

                    sb.Append(string.Format(template3, info.name, info.width, info.caption, info.column_type, info.column_type.Replace("column", ""), info.data_formatter));
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
