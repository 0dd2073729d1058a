/*
 * Builds an HTML edit form for one table. It reads the table's columns with a query that returns
 * no rows and takes captions from the t_set_datagrid rows for that entity. It then emits one
 * labeled input per column, with the key column as a hidden input. Each input's editor class is
 * picked from the column's .NET type, and the rows are placed into the template at {0}.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using JALDERO.Bussiness;
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;

namespace JALDERO.CodeGenerator
{
    /// <summary>
    /// 按表的列生成编辑表单
    /// </summary>
    public static class Generator
    {
        const string DefaultTemplate = "<div id=\"form1\" class=\"mini-form\">\r\n<table class=\"form_table\">\r\n{0}</table>\r\n</div>";

        /// <summary>
        /// 编辑表单HTML，template为含{0}的外框，为空时用默认外框
        /// </summary>
        public static string GeneratorUI(string entityName, string template)
        {
            var bll = new BaseBussnies(entityName);
            var key = bll.entity.GetTableKeyField();
            var captions = bll.GetEntitys<t_set_datagrid>(string.Format("entity='{0}'", entityName.Replace("'", "''")));
            var sb = new StringBuilder("");
            // The condition 1=0 yields the column schema with no data rows.
            foreach (DataColumn column in bll.GetDataBySqlComm(string.Format("select * from {0} where 1=0", entityName)).Columns)
            {
                // A column without a matching t_set_datagrid row is labeled with its own name.
                var grid = captions == null ? null : captions.FirstOrDefault(p => p.name == column.ColumnName);
                if (column.ColumnName == key)
                {
                    sb.AppendLine(string.Format("<input name=\"{0}\" class=\"mini-hidden\" />", key));
                    continue;
                }
                sb.AppendLine(string.Format("<tr><td class=\"label\">{0}</td><td><input name=\"{1}\" class=\"mini-{2}\" style=\"width:100%;\" /></td></tr>", grid == null ? column.ColumnName : grid.caption, column.ColumnName, GetEditor(column.DataType)));
            }
            // The template is used as a format string, so besides {0} any literal brace must be
            // written as {{ or }}, or string.Format throws FormatException.
            return string.Format(string.IsNullOrEmpty(template) ? DefaultTemplate : template, sb);
        }

        private static string GetEditor(Type type)
        {
            if (type == typeof(DateTime))
            {
                return "datepicker";
            }
            if (type == typeof(bool))
            {
                return "checkbox";
            }
            // For example, a decimal column gets mini-spinner, while a string or Guid column gets
            // mini-textbox.
            return type == typeof(int) || type == typeof(long) || type == typeof(decimal) || type == typeof(double) ? "spinner" : "textbox";
        }
    }
}
