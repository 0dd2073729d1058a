/*
 * Shows the definition script of the database object named in the query string. It gets the text
 * from SQL Server's sp_helptext and exposes it along with the requested type and name.
 */
using System;
using System.Text;
using JALDERO.Bussiness;
using JALDERO.DBModule.Sys;
using System.Data;


// ReSharper disable once CheckNamespace
namespace JALDERO.Web.BackEnd
{
    public class SqlManager : BasePage
    {
        #region 属性

        string _objectType;
        string _objectName;
        string _objectScript;

        public string ObjectType { get { return _objectType; } set { _objectType = value; } }
        public string ObjectName { get { return _objectName; } set { _objectName = value; } }
        public string ObjectScript { get { return _objectScript; } set { _objectScript = value; } }
        #endregion

        #region 方法

        protected void Page_Load(object sender, EventArgs e)
        {

            var objectType = GetStringFromQueryString("objectType", "");
            var objectName = GetStringFromQueryString("objectName", "");
            // The name is sent as an N-prefixed Unicode literal with its quotes doubled.
            // sp_helptext returns the definition as rows of text in its first column.
            var dt = _bll.GetDataBySqlComm(string.Format("sp_helptext N'{0}'", objectName.Replace("'", "''")));
            var sbStr = new StringBuilder("");

            foreach (DataRow row in dt.Rows)
            {
                // Rows are joined in result order, each followed by a line break.
                sbStr.AppendLine(row.ItemArray[0].ToString());
            }
            ObjectScript = sbStr.ToString();
            // objectType is only echoed back for display; the query never uses it.
            ObjectType = objectType;
            ObjectName = objectName;
        }

        #endregion
    }
}
