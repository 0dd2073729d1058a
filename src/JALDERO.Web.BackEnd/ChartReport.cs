/*
 * Looks up a chart report setting by the code in the query string and puts its data_source text in
 * ChartReportSQL. It then turns each parameter row of that chart into an HTML query block, and
 * InputCtrls holds the joined result for the page to render. OpertionItems pairs a placement value
 * with a rendered fragment; the grid pages add one for each toolbar button they emit.
 */
using System;
using System.Linq;
using JALDERO.Bussiness;
using System.Text;
using JALDERO.DBModule.Sys;
using System.Data;
using System.Data.SqlClient;


// ReSharper disable once CheckNamespace
namespace JALDERO.Web.BackEnd
{
    #region OpertionItems对象
   
    /// <summary>
    /// Holds one rendered toolbar button: area is the button's place value and item is its full
    /// HTML anchor markup.
    /// </summary>
    public class OpertionItems
    {
        string _area, _item;

        public string area { get { return _area; } set { _area = value; } }
        public string item { get { return _item; } set { _item = value; } }
    }
    #endregion


    public class chart_report:BasePage
    {
        #region 属性

        string _chartReportSQL;
        string _inputCtrls;

        /// <summary>
        /// Stays null when no setting row matches the code, because only the matching branch
        /// assigns it.
        /// </summary>
        public string ChartReportSQL { get { return _chartReportSQL; } set { _chartReportSQL = value; } }
        public string InputCtrls { get { return _inputCtrls; } set { _inputCtrls = value; } }
        #endregion

        #region 方法

        protected void Page_Load(object sender, System.EventArgs e)
        {
            GetCtrlsInfo(GetStringFromQueryString("code", ""));
        }

        private void GetCtrlsInfo(string code)
        {
            // Single quotes in code are doubled so the value stays inside the SQL string literal.
            // Only the first returned row is used.
            var dt=_bll.GetDataBySqlComm(string.Format("select id,data_source from t_sys_chart_report_setting where code='{0}'",code.Replace("'", "''")));
            if (dt != null && dt.Rows.Count > 0)
            {
                var id = dt.Rows[0].ItemArray[0].ToString();
                ChartReportSQL = dt.Rows[0].ItemArray[1].ToString();
                // id comes from the first column of the setting row and selects every parameter
                // row of that chart.
                var dt2 = _bll.GetDataBySqlComm("select * from t_sys_chart_report_parameter where chart_id='" + id + "'");
                var sb=new StringBuilder("");
                if (dt2!=null && dt2.Rows.Count>0)
                {
                    foreach (DataRow row2 in dt2.Rows)
                    {
                        // Each row's id and name are its name column with every '@' removed, so
                        // "@start" gives "start". The input is prefilled with defalut_value, and
                        // each block's button gets the same id btnQueryOutput.
                        sb.Append(string.Format("<div class=\"query_items\">按<span>{0}查询统计&nbsp;</span><input id=\"{1}\" name=\"{1}\" value=\"{2}\" type=\"text\"/><input type=\"button\" id=\"btnQueryOutput\" value=\"查询并输出\"></div>", row2.ItemArray[dt2.Columns["caption"].Ordinal].ToString(), row2.ItemArray[dt2.Columns["name"].Ordinal].ToString().Replace("@",""), row2.ItemArray[dt2.Columns["defalut_value"].Ordinal].ToString()));
                    }
                }
                // Empty when the chart has no parameter rows. It is left unassigned when no
                // setting row matched.
                InputCtrls = sb.ToString();
            }
        }

        #endregion
    }
}
