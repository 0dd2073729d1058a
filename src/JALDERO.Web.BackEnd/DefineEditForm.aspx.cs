/*
 * Builds an edit form for the entity named in the query string. It loads or creates the record,
 * turns it into a JavaScript instance object, picks the form HTML and prepares detail-table data.
 * CreateUI runs on every load and fills the public string properties that the page exposes, such
 * as UIEntityJson, UIHtml, KeyValue, DetailsInstance, DetailsListData and FKExpression.
 * CreateDetailInstance depends on MasterEntity and KeyValue being set first, because it links each
 * detail table to the master through them. When no entity class exists for the name, a
 * DataTableBaseEntity built from the table's key metadata is used.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using JALDERO.Bussiness;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.Common;
using System.Text;

namespace JALDERO.Web.BackEnd
{
    public partial class DefineEditForm : EditUIPage
    {
        /// <summary>
        /// The master entity used by CreateDetailInstance to match foreign keys. It is set again
        /// just before detail work begins.
        /// </summary>
        private BaseEntity MasterEntity = null;

        protected void Page_Load(object sender, EventArgs e)
        {
            CreateUI();
        }

        private void CreateUI()
        {
            string entityName = GetStringFromQueryString("entity", "");
            string code = GetStringFromQueryString("formcode", "");
            
            // formid defaults to the empty Guid text, which the form lookup below treats as "no
            // form id given".
            string formID = GetStringFromQueryString("formid", Guid.Empty.ToString());
            string id = GetStringFromQueryString("id", "");        
                          
            // Globals.getEntity returns a typed entity for known names. When it returns null, the
            // branch below builds a table-driven entity instead.
            BaseEntity entity = Globals.getEntity(entityName) as BaseEntity;
            MasterEntity = entity;
            BaseBussnies bll = new BaseBussnies(entity);
            BaseEntity newentity = null;

            if (entity == null)
            {
                entity = new DataTableBaseEntity();
                (entity as DataTableBaseEntity).TableName = entityName;

                // GetKey gives the key field name at index 0 and its SQL type at index 1, as the
                // uniqueidentifier checks below expect.
                string[] key = entity.GetKey();
                if (key != null)
                {
                    entity.TableKeyField = key[0];
                    (entity as DataTableBaseEntity).KeyFieldDataType = key[1];
                }

                (entity as DataTableBaseEntity).CreateDT();
                // With an id, a second entity loads that row through CreateDT(id) and caches its
                // JSON in EntityJson. CreateInstanceJsObject later uses that cache because
                // newentity is not null.
                if (id != "")
                {
                    newentity = new DataTableBaseEntity();
                    (newentity as DataTableBaseEntity).TableName = entityName;
                    newentity.TableKeyField = entity.TableKeyField;
                    (newentity as DataTableBaseEntity).KeyFieldDataType = (entity as DataTableBaseEntity).KeyFieldDataType;
                    
                    (newentity as DataTableBaseEntity).CreateDT(id);
                    (newentity as DataTableBaseEntity).EntityJson = Globals.DataRowToJSON((newentity as DataTableBaseEntity).DRow);

                    entity = newentity;
                }
                else
                {
                    // For a new record, the key gets a fresh Guid when its type is
                    // uniqueidentifier, or 0 otherwise, but only while KeyValue is empty or the
                    // empty Guid. TrimEnd allows padded type names.
                    if ((entity as DataTableBaseEntity).KeyFieldDataType.TrimEnd() == "uniqueidentifier")
                    {
                        if (KeyValue == Guid.Empty.ToString() || string.IsNullOrEmpty(KeyValue))
                        {
                            (entity as DataTableBaseEntity).DRow[entity.TableKeyField] = Guid.NewGuid();
                        }
                    }
                    else
                    {
                        if (KeyValue == Guid.Empty.ToString() || string.IsNullOrEmpty(KeyValue))
                        {
                            (entity as DataTableBaseEntity).DRow[entity.TableKeyField] = 0;
                        }
                    }
                    (entity as DataTableBaseEntity).EntityJson = Globals.DataRowToJSON((entity as DataTableBaseEntity).DRow);
                    
                    // KeyValue is read back from the entity so it holds the key just assigned.
                    KeyValue = entity.GetTableIdValue();
                }
            }
            else
            {
                // For typed entities the row is fetched by id; if none is found, the blank entity
                // is kept.
                newentity = bll.GetEntityById(id);
                if (newentity != null)
                {
                    entity = newentity;
                }
            }

            if (entity != null)
            {
                // A uniqueidentifier key that is still null or empty gets a new Guid here, so a
                // new typed record also has an id before serializing.
                Guid? tableGuid = EntityExtend.GetKeyFieldValue(entity);
                string[] tableKey = entity.GetKey();
                if ((tableGuid == null || tableGuid == Guid.Empty) && tableKey != null && tableKey[1] == "uniqueidentifier")
                {
                    Globals.SetPropertyValue(entity, entity.GetTableKeyField(), Guid.NewGuid());
                }
            }

            // Replace strips that literal date text from the JSON so such values reach the browser
            // as blanks. KeyValue is then refreshed from the final entity.
            UIEntityJson = CreateInstanceJsObject(entity, newentity).Replace("1900-01-01","");
            KeyValue = entity.GetTableIdValue();
            string strWhere = "";
            // When formcode is given, the form is found by code plus master table. Otherwise it is
            // found by formid, and with no real formid the condition also matches any form whose
            // master_table is this entity. Quotes are doubled in each value.
            if (code != "")
            {
                strWhere = "code='" + code.Replace("'", "''") + "' and master_table='" + entityName.Replace("'", "''") + "'";
            }
            else
            {
                if (formID.Trim() != string.Empty && formID.Trim() != Guid.Empty.ToString())
                {
                    strWhere = "id='" + formID.Replace("'", "''") + "'";
                }
                else
                {
                    strWhere = "id='" + formID.Replace("'", "''") + "' or master_table='" + entityName.Replace("'", "''") + "'";
                }
            }

            t_sys_custom_define_form entityForm =
                bll.GetEntityByCondition<t_sys_custom_define_form>(strWhere);

            // Without a stored form, the HTML is read from a file named after the entity under
            // /extendpage/template/html/, or is empty when no such file exists.
            if (entityForm == null)
            {
                MasterEntity = entity;
                if (System.IO.File.Exists(Server.MapPath(string.Format("/extendpage/template/html/{0}.html", entityName))))
                {

                    string fullFormFile = Server.MapPath(string.Format("/extendpage/template/html/{0}.html", entityName));
                    UIHtml = FileHelper.GetFileContent(fullFormFile);                     
                }
                else {
                    UIHtml = "";                  
                }                
            }
            else
            {
                // A form found by id for a different table is replaced by the form for this
                // entity's table, which may be null.
                if (entityForm.master_table != entityName)
                {
                    entityForm = bll.GetEntityByCondition<t_sys_custom_define_form>("master_table='" + entityName.Replace("'", "''") + "'");
                }
                if (entityForm != null)
                {
                    DetailsJson = entityForm.detail_json;
                    MasterEntity = entity;
                    // Detail tables are prepared only when a form definition was found.
                    CreateDetailInstance(DetailsJson);
                    // With ui=easyui, every occurrence of the text mini in the stored HTML is
                    // replaced, not only control prefixes.
                    if (GetStringFromQueryString("ui", "mini") == "easyui")
                    {
                        UIHtml = entityForm.web_form_content.Replace("mini", "easyui");
                    }
                    else
                    {
                        UIHtml = entityForm.web_form_content;
                    }                    
                }                          
            }
        }

        public string DetailData { get; set; }

        public string DetailsListData { get; set; }

        public string UIEntityJson { get; set; }

        public string UIHtml { get; set; }

        /// <summary>
        /// Maps a site-relative path and returns that file's text.
        /// </summary>
        private string LoadPageContent(string page)
        {
            return FileHelper.GetFileContent(Server.MapPath(page));
        }

        /// <summary>
        /// Parses DetailsJson into SysDetailsItem entries. For each detail table it builds a blank
        /// row linked to the master and loads the existing linked rows. This yields two blocks of
        /// JavaScript: DetailsInstance declares one var per table holding the blank row, and
        /// DetailsListData declares _&lt;table&gt;List with the rows or []. For a table orders, it
        /// emits var orders={...}; and var _ordersList=[...];.
        /// </summary>
        private void CreateDetailInstance(string DetailsJson)
        {
            if (!string.IsNullOrEmpty(DetailsJson))
            {

                var entityDetailsList = Globals.JSonToObject<IList<SysDetailsItem>>(DetailsJson);
                StringBuilder detailInstance = new StringBuilder("");
                StringBuilder detailsList = new StringBuilder("");
                // JSON that parses to null leaves both outputs unset.
                if (entityDetailsList == null) { return; }

                foreach (var item in entityDetailsList)
                {
                    string detailsTable = item.DetailsTableName;

                    DataTableBaseEntity table = new DataTableBaseEntity();
                    table.TableName = detailsTable;
                    string[] key = table.GetKey();

                    if (key != null)
                    {
                        table.TableKeyField = key[0];
                        table.KeyFieldDataType = key[1];
                    }
                    table.CreateDT();

                    //处理外键值
                    IList<SysTableFKey> fkeys = table.GetFKey();

                    string funcExpressionField = string.Empty;
                    // Each foreign key pointing at the master's table adds FieldName='KeyValue' to
                    // this table's filter. It also sets that field on the blank row, so new detail
                    // rows start linked to the master.
                    if (fkeys != null)
                    {
                        foreach (SysTableFKey fkey in fkeys)
                        {
                            if (fkey.FKTableName ==MasterEntity.GetTableName())
                            {
                                if (funcExpressionField != string.Empty)
                                {
                                    funcExpressionField += " and " + fkey.FieldName + "='" + (KeyValue ?? "").Replace("'", "''") + "'";
                                }
                                else
                                    funcExpressionField = fkey.FieldName + "='" + (KeyValue ?? "").Replace("'", "''") + "'";

                                // FKExpression accumulates conditions across every detail table,
                                // not per table.
                                FKExpression = (string.IsNullOrEmpty(FKExpression) ? "" : FKExpression + " and ") + fkey.FieldName + "='" + KeyValue + "'";
                                table.SetFieldValue(table, fkey.FieldName, KeyValue);
                            }
                        }
                    }
                    else {
                        // A table with no foreign key list sets FKExpression to 1=0, replacing
                        // whatever earlier tables added.
                        FKExpression = "1=0";
                    }
                    _bll.entity = table;
                    // When no foreign key matched, the condition is 1=0, so the query returns no
                    // rows.
                    DataTable tableData = _bll.GetDataBySqlComm(string.Format("select * from {0} where {1}", detailsTable, funcExpressionField == string.Empty ? "1=0" : funcExpressionField));
                    // A null table is written as an empty array.
                    if (tableData == null)

                        detailsList.Append("var _" + detailsTable + "List=[];").AppendLine();
                    else
                        detailsList.Append("var _" + detailsTable + "List=" + Globals.Dtb2Json(tableData) + ";").AppendLine();

                    table.EntityJson = Globals.DataRowToJSON(table.DRow);
                    detailInstance.Append("var " + detailsTable + "=" + table.EntityJson + ";").AppendLine();
                }

                DetailsInstance = detailInstance.ToString();
                DetailsListData = detailsList.ToString();
            }
        }


        public string DetailsJson { get; set; }

        public string DetailsInstance { get; set; }

        public string FKExpression { get; set; }

        public object MasterIDValue { get; set; }
      
        /// <summary>
        /// action
        /// </summary>
        public string Action
        {
            get {
                return GetStringFromQueryString("action","");
            }
        }

        /// <summary>
        /// Text form of the edited record's key. It is set in CreateUI and used in the detail
        /// filters.
        /// </summary>
        public string KeyValue { get; set; }       
    }
}
