/*
 * Adds two helpers for edit forms. DataAction reports insert or update depending on whether an id
 * is in the query string, and CreateInstanceJsObject turns an entity into a JavaScript statement
 * declaring var instance.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using JALDERO.Common;
using JALDERO.DBModule;

namespace JALDERO.Web.BackEnd
{
    public class EditUIPage : JALDERO.Web.BackEnd.EditPage
    {
        /// <summary>
        /// 表单状态
        /// </summary>
        public virtual string DataAction
        {
            get
            {
                string keyValue = GetStringFromQueryString("id","");
                if (keyValue == "")
                {
                    return "insert";
                }
                else
                {
                    return "update";
                }
            }
        }


        /// <summary>
        /// Serializes instance when entity is null, otherwise entity. Table-driven entities use
        /// their row JSON, which is rebuilt for instance but taken from the cached EntityJson for
        /// entity. Every branch collapses an escaped-backslash-before-quote sequence, and only the
        /// null-entity branch then doubles all backslashes.
        /// </summary>
        public virtual string CreateInstanceJsObject(BaseEntity instance, BaseEntity entity)
        {

            if (entity == null)
            {
                if (!(instance is DataTableBaseEntity))
                {
                    return "var instance=" + instance.ToJSON().Replace("\\\\\"", "\\\"").Replace("\\", "\\\\") + ";";
                }
                else
                {
                    var tableInstance = instance as DataTableBaseEntity;
                    tableInstance.EntityJson = Globals.DataRowToJSON(tableInstance.DRow);
                    return "var instance=" + tableInstance.EntityJson.Replace("\\\\\"", "\\\"").Replace("\\", "\\\\") + ";";
                }       
            }
            else
            {
                if (!(entity is DataTableBaseEntity))
                { return "var instance=" + entity.ToJSON().Replace("\\\\\"", "\\\"") + ";"; }
                else
                { return "var instance=" + (entity as DataTableBaseEntity).EntityJson.Replace("\\\\\"", "\\\"") + ";"; }
            }
        }               
    }
}
