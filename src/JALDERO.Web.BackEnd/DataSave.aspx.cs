/*
 * Handles data-save requests sent to one page. It reads an action, an entity or table name and a
 * payload from the query string or posted form, then dispatches to routines that insert, update,
 * delete or batch-save rows, or create and delete files. Typed entities go through a business
 * object built from the entity name and are checked before saving. Named tables go through a
 * generic DataTableBaseEntity whose key field and type are looked up first, and their generated
 * SQL is collected in a StringBuilder and run as one command. Most handlers report by writing "1"
 * or a message straight to the response. The business object in _bll is set in Page_Load and
 * reused by several handlers.
 */
namespace JALDERO.Web.BackEnd
{
    using JALDERO.Bussiness;
    using JALDERO.Bussiness.Sys;
    using JALDERO.Common;
    using JALDERO.DAL;
    using JALDERO.DBModule;
    using JALDERO.DBModule.Sys;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Page_Load picks the handler. Handlers write their outcome to the response instead of
    /// returning it.
    /// </summary>
    public class DataSave : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // action selects the handler, entity names a typed entity class, table names a
            // database table, and flag "1" means the payload was posted.
            string action = base.GetStringFromQueryString("action", "");
            string entityName = base.GetStringFromQueryString("entity", "");
            string tableName = base.GetStringFromQueryString("table", "");
            string flag = base.GetStringFromQueryString("flag", "");
            string json = "";
            if (flag == "1")
            {
                // With flag 1 the payload is the first posted form field. A second field, when
                // present, is read later as the list of rows to delete.
                json = base.FLContext.Request.Form[0].ToString();
            }
            else
            {
                json = base.GetStringFromQueryString("json", "");
            }
            // The business object is created before any branch, so delete, singleupdate and
            // mutibatchsave can use _bll even when they never parse a typed entity.
            this.CreateBussniess(entityName);
            BaseEntity entity = null;
            try
            {
                // A payload that does not parse as the named entity leaves entity null instead of
                // failing the request.
                entity = (BaseEntity) Globals.JSONtoObject(entityName, json);
            }
            catch
            {
            }
            // A generic table entity, or no entity at all, means the entity name is itself the
            // table name.
            if (entity is DataTableBaseEntity)
            {
                tableName = entityName;
            }
            if (entity == null)
            {
                tableName = entityName;
            }
            // Typed entities usually come without a table parameter, so tableName stays empty and
            // they take this first branch. IndexOf is a substring test and returns 0 for an empty
            // string. An empty action therefore takes this branch only when the table name is
            // empty too. Example: table "t_order" with action "update" reaches Update below, while
            // "batchsave" is not a substring of the list and stays here.
            if ((tableName == string.Empty) || ("insert,update,delete".IndexOf(action) < 0))
            {
                string msg = "";
                switch (action)
                {
                    // An empty action lets InsertOrUpdate choose insert or update from the
                    // entity's key value.
                    case "":
                        // [A] tokens in the payload are turned back into ampersands before
                        // parsing.
                        this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), action);
                        break;

                    case "insert":
                        try
                        {
                            this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), action);
                        }
                        catch (Exception exception)
                        {
                            // On success InsertOrUpdate has already written its own reply, so msg
                            // stays empty and the write below adds nothing.
                            msg = exception.Message;
                        }
                        HttpContext.Current.Response.Write(msg);
                        break;

                    case "delete":
                        this.delete(entityName, json);
                        break;

                    // setQuery is accepted and does nothing.
                    case "setQuery":
                        break;

                    case "InitDataListTemplate":
                        // A parsed entity supplies its own table name; otherwise the entity name
                        // set above is used.
                        if (entity != null)
                        {
                            tableName = entity.GetTableName();
                        }
                        this.InitDataListTemplate(tableName, entityName);
                        break;

                    case "setTableStruc":
                        try
                        {
                            this.SetTableStruc(json);
                        }
                        catch (Exception exception)
                        {
                            msg = exception.Message;
                        }
                        HttpContext.Current.Response.Write(msg);
                        break;

                    case "createFile":
                    {
                        // createFile reads path, file and content from the request, either query
                        // or form. It writes the content to path plus file, resolved against the
                        // site root through FileHelper.GetPathInFolder.
                        string path = base.Request["path"];
                        string file = base.Request["file"];
                        FileHelper.GenerateFile(FileHelper.GetPathInFolder(base.MapPath("~/"), path + file), base.Request["content"], "");
                        break;
                    }
                    case "deleteFile":
                    {
                        string path = base.GetStringFromQueryString("path", "");
                        string file = base.GetStringFromQueryString("file", "");
                        this.DeleteFile(path, file);
                        break;
                    }
                    // batch and batchsave save rows of one table, with tableName naming that
                    // table.
                    case "batch":
                    case "batchsave":
                        this.BatchSave(json, tableName);
                        break;

                    case "mutibatchsave":
                        this.BatchMutiTableDataSave(json, tableName, "");
                        break;

                    case "singleupdate":
                    {
                        // The payload here is a comma-separated key list, not JSON; value is
                        // written into field for each key.
                        string field = base.GetStringFromQueryString("field", "");
                        string value = base.GetStringFromQueryString("value", "");
                        this.UpdateSingleFieldAction(tableName, field, json.Replace("[A]", "&"), value);
                        break;
                    }
                    // Any other action, including update in this branch, saves the typed entity
                    // through InsertOrUpdate.
                    default:
                        this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), action);
                        break;
                }
            }
            else
            {
                switch (action)
                {
                    // Table writes: insert and update take a master row's JSON, optionally
                    // followed by "[@@@]" and a JSON array of detail rows.
                    case "insert":
                        this.Insert(tableName, json.Replace("[A]", "&"));
                        break;

                    case "update":
                        this.Update(tableName, json.Replace("[A]", "&"));
                        break;

                    case "delete":
                        // delete takes a comma-separated list of key values, or the id query
                        // parameter when the payload is empty.
                        this.Delete(tableName, json);
                        break;

                    case "batchsave":
                        this.BatchSave(json, tableName);
                        this.Response.Write("1");
                        break;

                    case "mutibatchsave":
                        this.BatchMutiTableDataSave(json, tableName, "");
                        this.Response.Write("1");
                        break;

                    case "singleupdate":
                    {
                        string field = base.GetStringFromQueryString("field", "");
                        string value = base.GetStringFromQueryString("value", "");
                        this.UpdateSingleFieldAction(tableName, field, json.Replace("[A]", "&"), value);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null value becomes an empty string through Convert.ToString.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void CreateBussniess(string entityName)
        {
            // Replaces _bll with a business object chosen by entity name through
            // BaseBussnies.CreateInstance.
            this._bll = BaseBussnies.CreateInstance(entityName);
        }

        /// <summary>
        /// Saves one typed entity. It rebuilds the business object and parses the JSON, then runs
        /// the entity's CheckData, GetDataCheckMessage and two business-object checks in that
        /// order. The first non-empty message becomes the response and stops the save. An empty
        /// action becomes insert only when the key equals Guid.Empty; a filled or null key falls
        /// through to the update path, as does any other action but insert. On success the change
        /// is logged and "1" is written; otherwise the message from Insert or Update is written.
        /// </summary>
        private void InsertOrUpdate(string strEntity, string strJson, string action)
        {
            this.CreateBussniess(strEntity);
            BaseEntity entity = (BaseEntity) Globals.JSONtoObject(strEntity, strJson);
            this._bll.entity = entity;
            string msg = entity.CheckData();
            if (msg != "")
            {
                HttpContext.Current.Response.Write(msg);
                return;
            }
            msg = entity.GetDataCheckMessage();
            if (msg != "")
            {
                HttpContext.Current.Response.Write(msg);
                return;
            }
            if (action == "")
            {
                // Example: a posted key of 00000000-0000-0000-0000-000000000000 turns "" into
                // insert, while any real Guid keeps "" and updates.
                Guid? keyValue = EntityExtend.GetKeyFieldValue(entity);
                if (keyValue == Guid.Empty)
                {
                    action = "insert";
                }
            }
            string check = this._bll.CheckData();
            if (!string.IsNullOrEmpty(check))
            {
                HttpContext.Current.Response.Write(check);
                return;
            }
            check = this._bll.CheckData(entity, this.Page);
            if (!string.IsNullOrEmpty(check))
            {
                HttpContext.Current.Response.Write(check);
                return;
            }
            // With isBatch=true the entity name is passed to Insert as a table name. After the
            // typed checks pass, the row is saved through the generic table path instead of _bll.
            if (base.GetStringFromQueryString("isBatch", "false") == "true")
            {
                this.Insert(strEntity, strJson);
                return;
            }
            msg = "";
            // Creator fields are stamped only when add_user is missing or Guid.Empty, so saving an
            // existing record keeps its original creator and time.
            Guid? addUser = Globals.GetPropertyValue(entity, "add_user") as Guid?;
            if (addUser == null || addUser == Guid.Empty)
            {
                Globals.SetPropertyValue(entity, "add_user", this.UserId);
                Globals.SetPropertyValue(entity, "add_time", DateTime.Now);
            }
            bool success;
            if (action == "insert")
            {
                success = this._bll.Insert(out msg);
            }
            else
            {
                // Updates run one more check, EditCheckData, that inserts skip.
                check = this._bll.EditCheckData();
                if (!string.IsNullOrEmpty(check))
                {
                    HttpContext.Current.Response.Write(check);
                    return;
                }
                success = this._bll.Update(out msg);
            }
            if (success)
            {
                // A logging failure is swallowed so it does not change the reply for a save that
                // already succeeded.
                try
                {
                    BWriteDataLog.Instance.SaveLog(this.UserId, entity, action);
                }
                catch
                {
                }
                HttpContext.Current.Response.Write("1");
            }
            else
            {
                HttpContext.Current.Response.Write(msg);
            }
        }

        /// <summary>
        /// Deletes typed-entity rows by key through _bll. DeleteCheckData runs first on the
        /// business object built in Page_Load, and a non-empty message cancels the delete. With an
        /// empty payload one id comes from the query string, and an ErrorException is reported as
        /// "0:" plus its message. Otherwise the payload is split on commas and each id gets its own
        /// delete call. Example: payload "a,b" gives the conditions key='a' and key='b'.
        /// </summary>
        private void delete(string strEntity, string strJson)
        {
            string msg = this._bll.DeleteCheckData();
            if (!string.IsNullOrEmpty(msg))
            {
                HttpContext.Current.Response.Write(msg);
            }
            else
            {
                BaseEntity entity = (BaseEntity) Reflection.CreateEntitysInstance(strEntity);
                this._bll.entity = entity;
                // The key field name comes from a fresh instance of the entity class, so no parsed
                // values are needed.
                string key = EntityExtend.getKey(entity);
                if (string.IsNullOrEmpty(strJson))
                {
                    try
                    {
                        strJson = base.GetStringFromQueryString("id", "");
                        this._bll.delete(key + "='" + EscapeSqlValue(strJson) + "'");
                    }
                    catch (ErrorException exception)
                    {
                        HttpContext.Current.Response.Write("0:" + exception.Message);
                        return;
                    }
                    HttpContext.Current.Response.Write("1");
                }
                else
                {
                    foreach (string id in strJson.Split(','))
                    {
                        this._bll.delete(key + "='" + EscapeSqlValue(id) + "'");
                    }
                    HttpContext.Current.Response.Write("1");
                }
            }
        }

        private void DeleteFile(string FilePath, string File)
        {
            // FilePath is mapped to a physical folder, File is appended, and
            // FileHelper.GetPathInFolder resolves the result against the site root before
            // deletion.
            string path = base.MapPath(FilePath);
            System.IO.File.Delete(FileHelper.GetPathInFolder(base.MapPath("~/"), path + File));
        }

        /// <summary>
        /// Deletes table rows one key at a time. GetKey returns the key field name first and its
        /// SQL data type second. Any exception stops the loop and its message is written instead of
        /// "1"; deletes that already ran are not reversed here.
        /// </summary>
        public void Delete(string table, string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                json = base.GetStringFromQueryString("id", "");
            }
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string[] key = entity.GetKey();
            if (key != null)
            {
                entity.TableKeyField = key[0];
                entity.KeyFieldDataType = key[1];
            }
            try
            {
                foreach (string id in json.Split(','))
                {
                    entity.Delete(id);
                }
                this.FLContext.Response.Write("1");
            }
            catch (Exception exception)
            {
                this.FLContext.Response.Write(exception.Message);
            }
        }

        public void BatchSaveData(string jsonData)
        {
        }

        /// <summary>
        /// Saves several tables in one command. The payload holds one JSON segment per table,
        /// separated by "[@@@]", and tables lists the names in the same order, separated by ':';
        /// there must be at least as many segments as names. Example: tables "a:b" with
        /// "[{..},{..}][@@@]{..}" builds multi-row SQL for a and single-row SQL for b. If any check
        /// message appears nothing runs and the messages are written.
        /// </summary>
        private void BatchMutiTableDataSave(string strJSON, string tables, string sqlstr = "")
        {
            string[] jsons = strJSON.Split(new string[] { "[@@@]" }, StringSplitOptions.None);
            string[] tableNames = tables.Split(':');
            StringBuilder builder = new StringBuilder("");
            StringBuilder messages = new StringBuilder("");
            for (int i = 0; i < tableNames.Length; i++)
            {
                string msg;
                string table = tableNames[i];
                string json = jsons[i];
                string command = "";
                // A segment starting with "[" is a JSON array of rows; anything else is treated as
                // one object.
                if (json.StartsWith("["))
                {
                    command = this.GetMulitRowsDataCommand(table, json, out msg);
                }
                else
                {
                    command = this.GetSingleRowDataCommand(table, json, out msg);
                }
                if (msg != "")
                {
                    messages.AppendLine(msg);
                }
                builder.AppendLine(command);
            }
            if (messages.ToString() == "")
            {
                // Deletes from the second form field are appended after all inserts and updates,
                // and the whole script runs through _bll at once.
                builder.AppendLine(this.getMulitRowsDeleteCommand());
                this._bll.RunSqlCommand(builder.ToString());
                this.Response.Write("1");
            }
            else
            {
                this.Response.Write(messages.ToString());
            }
        }

        /// <summary>
        /// Inserts a master row into a table, optionally with detail rows. The detail table comes
        /// from the form definition matched by the formid parameter or by this table. parts[0] is
        /// the master JSON and parts[1], when present, a JSON array of detail rows. Master and
        /// detail SQL go into one builder, which runs only after every row passes its checks. A
        /// failing detail row writes its message and nothing is saved.
        /// </summary>
        public void Insert(string table, string json)
        {
            string msg;
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string detailTable = this.GetDetailTable(base.GetStringFromQueryString("formid", Guid.Empty.ToString()), table);
            string[] keys = entity.GetKey();
            if (keys != null)
            {
                entity.TableKeyField = keys[0];
                entity.KeyFieldDataType = keys[1];
            }
            // The connection and data table are set up before values are copied in by SetValue.
            entity.SetConn();
            entity.CreateDT();
            string[] parts = json.Split(new string[] { "[@@@]" }, StringSplitOptions.None);
            entity.EntityJson = parts[0];
            entity.FieldValue = Globals.ConvertToDictionary(entity.EntityJson);
            // Creator fields are filled only when the key is present with a null value; a missing
            // key is not added.
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user"))
            {
                if (((Dictionary<string, object>) entity.FieldValue)["add_user"] == null)
                {
                    ((Dictionary<string, object>) entity.FieldValue)["add_user"] = this.UserId;
                }
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_time"))
            {
                if (((Dictionary<string, object>) entity.FieldValue)["add_time"] == null)
                {
                    ((Dictionary<string, object>) entity.FieldValue)["add_time"] = DateTime.Now;
                }
            }
            // RecID is removed before SetValue copies the dictionary into the entity.
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("RecID"))
            {
                ((Dictionary<string, object>) entity.FieldValue).Remove("RecID");
            }
            entity.SetValue((Dictionary<string, object>) entity.FieldValue);
            // The entity's own check runs first, then the business object's check, and each stops
            // the insert with its message.
            if (!string.IsNullOrEmpty(msg = entity.CheckData()))
            {
                this.Response.Write(msg);
            }
            else
            {
                StringBuilder builder = new StringBuilder("").AppendLine();
                BaseBussnies bll = new BaseBussnies(entity);
                if (!string.IsNullOrEmpty(msg = bll.CheckData(entity, this)))
                {
                    this.Response.Write(msg);
                }
                else
                {
                    builder.Append(bll.GetSqlCommand(entity));
                    // Without a detail table or a detail segment only the master SQL runs.
                    if (string.IsNullOrEmpty(detailTable) || (parts.Length <= 1))
                    {
                        bll.RunSqlCommand(builder.ToString());
                        this.FLContext.Response.Write("1");
                    }
                    else
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // Each detail row gets its own entity and key lookup; the cast assumes
                        // parts[1] is a JSON array.
                        foreach (object row in (object[]) serializer.DeserializeObject(parts[1]))
                        {
                            DataTableBaseEntity detail = new DataTableBaseEntity {
                                TableName = detailTable
                            };
                            string[] detailKeys = detail.GetKey();
                            if (detailKeys != null)
                            {
                                detail.TableKeyField = detailKeys[0];
                                detail.KeyFieldDataType = detailKeys[1];
                            }
                            detail.CreateDT();
                            Dictionary<string, object> dictionary = row as Dictionary<string, object>;
                            detail.FieldValue = dictionary;
                            detail.SetValue(dictionary);
                            detail.SetConn();
                            // Blank uniqueidentifier keys get a new Guid, and the DRow test below
                            // also fills a null or empty key of any type.
                            if (detail.KeyFieldDataType == "uniqueidentifier")
                            {
                                if (detail[detail.TableKeyField].ToString() == "")
                                {
                                    detail[detail.TableKeyField] = Guid.NewGuid();
                                }
                            }
                            if (((Dictionary<string, object>) detail.FieldValue).ContainsKey("rec_id"))
                            {
                                ((Dictionary<string, object>) detail.FieldValue).Remove("rec_id");
                            }
                            if ((detail.DRow[detail.TableKeyField] == null) || (detail.DRow[detail.TableKeyField].ToString() == string.Empty))
                            {
                                detail.DRow[detail.TableKeyField] = Guid.NewGuid();
                            }
                            // bll.entity follows the current detail row while its check and SQL
                            // are produced.
                            bll.entity = detail;
                            if (!string.IsNullOrEmpty(msg = bll.CheckData(detail, this)))
                            {
                                this.Response.Write(msg);
                                return;
                            }
                            builder.Append(bll.GetSqlCommand(detail));
                        }
                        // A RunSqlCommand result above -1 counts as success; otherwise its message
                        // is written.
                        if (bll.RunSqlCommand(builder.ToString(), out msg) > -1)
                        {
                            this.FLContext.Response.Write("1");
                        }
                        else
                        {
                            this.FLContext.Response.Write(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs sp_InitDataListTemplate with escaped table and entity names. A positive affected
        /// count is logged and reported as "1"; anything else is reported as "0".
        /// </summary>
        private void InitDataListTemplate(string TableName, string EntityName)
        {
            string sql = string.Format("Exec sp_InitDataListTemplate '{0}','{1}'", EscapeSqlValue(TableName), EscapeSqlValue(EntityName));
            if (new DbSql().ExecuteSql(sql) > 0)
            {
                BWriteDataLog.Instance.SaveLog(this.UserId, TableName, sql, "sp_InitDataListTemplate");
                this.FLContext.Response.Write("1");
            }
            else
            {
                this.FLContext.Response.Write("0");
            }
        }

        /// <summary>
        /// Finds a custom form definition whose id is strFormID or whose master table is strEntity.
        /// An empty form id is replaced by the empty Guid so the id comparison still has a value.
        /// Returns the first detail table of the match, or "" when none matches.
        /// </summary>
        private string GetDetailTable(string strFormID, string strEntity)
        {
            if (strFormID == "")
            {
                strFormID = Guid.Empty.ToString();
            }
            t_sys_custom_define_form form = this._bll.GetEntityByCondition<t_sys_custom_define_form>("id='" + EscapeSqlValue(strFormID) + "' or master_table='" + EscapeSqlValue(strEntity) + "'");
            if (form != null)
            {
                return this.GetDetailTable(form.detail_json);
            }
            return "";
        }

        /// <summary>
        /// Parses the form's detail list and returns the first item's table name. Later items are
        /// ignored, and an empty list or empty JSON gives "".
        /// </summary>
        private string GetDetailTable(string DetailsJson)
        {
            if (!string.IsNullOrEmpty(DetailsJson))
            {
                IList<SysDetailsItem> list = Globals.JSonToObject<IList<SysDetailsItem>>(DetailsJson);
                foreach (SysDetailsItem item in list)
                {
                    return item.DetailsTableName;
                }
            }
            return "";
        }

        /// <summary>
        /// Builds SQL for each row of a JSON array, all for the given table, into one string. A
        /// blank uniqueidentifier key gets a new Guid and rec_id is dropped. add_user is set only
        /// if blank, while edit_user and edit_time are overwritten whenever present, so creator
        /// data survives and editor data is refreshed. Check messages from all rows are
        /// concatenated into msg, and SQL is built even for failing rows, so callers must test msg
        /// before running it.
        /// </summary>
        private string GetMulitRowsDataCommand(string table, string json, out string msg)
        {
            StringBuilder builder = new StringBuilder("");
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            object[] rows = (object[]) serializer.DeserializeObject(json);
            BaseBussnies bll = new BaseBussnies();
            msg = "";
            foreach (object row in rows)
            {
                DataTableBaseEntity entity = new DataTableBaseEntity {
                    TableName = table
                };
                string[] keys = entity.GetKey();
                if (keys != null)
                {
                    entity.TableKeyField = keys[0];
                    entity.KeyFieldDataType = keys[1];
                }
                entity.CreateDT();
                Dictionary<string, object> dictionary = row as Dictionary<string, object>;
                entity.FieldValue = dictionary;
                entity.SetValue(dictionary);
                if (entity.KeyFieldDataType == "uniqueidentifier")
                {
                    if (entity[entity.TableKeyField].ToString() == "")
                    {
                        entity[entity.TableKeyField] = Guid.NewGuid();
                    }
                }
                if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("rec_id"))
                {
                    ((Dictionary<string, object>) entity.FieldValue).Remove("rec_id");
                }
                if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user"))
                {
                    // A null or empty-text add_user counts as blank.
                    if ((entity["add_user"] == null) || (entity["add_user"].ToString() == ""))
                    {
                        entity["add_user"] = this.UserId;
                    }
                }
                if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("edit_user"))
                {
                    entity["edit_user"] = this.UserId;
                }
                if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("edit_time"))
                {
                    entity["edit_time"] = DateTime.Now;
                }
                bll.entity = entity;
                msg += bll.CheckData(entity, this);
                builder.Append(bll.GetSqlCommand(entity));
            }
            return builder.ToString();
        }

        private string getMulitRowsDeleteCommand()
        {
            // The delete list is the second posted form field; with fewer than two fields an empty
            // string is passed on.
            string deleteJson = (this.FLContext.Request.Form.Count > 1) ? this.FLContext.Request.Form[1].ToString() : "";
            return this.getMulitRowsDeleteCommand(deleteJson);
        }

        /// <summary>
        /// Turns a JSON list of table, key_field and key_value entries into one delete statement
        /// per line; entries with an empty key_value are skipped. Example: table t, key_field id
        /// and key_value 5 give a delete from quoted t where quoted id equals '5'.
        /// </summary>
        private string getMulitRowsDeleteCommand(string deleteJson)
        {
            IList<json_data> list = Globals.JSonToObject<IList<json_data>>(deleteJson);
            StringBuilder builder = new StringBuilder("");
            if (list != null)
            {
                foreach (json_data data in list)
                {
                    if (!string.IsNullOrEmpty(data.key_value))
                    {
                        builder.AppendLine(string.Format("delete from {0} where {1}='{2}'", DbSql.QuoteName(data.table), DbSql.QuoteName(data.key_field), EscapeSqlValue(data.key_value)));
                    }
                }
            }
            return builder.ToString();
        }

        public void SetTable(string TableName)
        {
        }

        public void SetTableStruc(string strJson)
        {
            // The structure payload is not read; the reply is always "1".
            this.FLContext.Response.Write("1");
        }

        /// <summary>
        /// Updates a master row and replaces its detail rows. When add_user or add_time is in the
        /// payload, edit_user and edit_time are set to the current user and time. With a detail
        /// table, existing detail rows linked to the master are deleted, then the new rows are
        /// added, and the whole script runs at once. Without a detail table bll.Update saves the
        /// master alone.
        /// </summary>
        public void Update(string table, string json)
        {
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string detailTable = this.GetDetailTable(base.GetStringFromQueryString("formid", Guid.Empty.ToString()), table);
            string[] keys = entity.GetKey();
            if (keys != null)
            {
                entity.TableKeyField = keys[0];
                entity.KeyFieldDataType = keys[1];
            }
            entity.SetConn();
            entity.CreateDT();
            string[] parts = json.Split(new string[] { "[@@@]" }, StringSplitOptions.None);
            entity.EntityJson = parts[0];
            entity.FieldValue = Globals.ConvertToDictionary(entity.EntityJson);
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user"))
            {
                ((Dictionary<string, object>) entity.FieldValue)["edit_user"] = this.UserId;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_time"))
            {
                ((Dictionary<string, object>) entity.FieldValue)["edit_time"] = DateTime.Now;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("rec_id"))
            {
                ((Dictionary<string, object>) entity.FieldValue).Remove("rec_id");
            }
            entity.SetValue((Dictionary<string, object>) entity.FieldValue);
            StringBuilder builder = new StringBuilder("").AppendLine();
            BaseBussnies bll = new BaseBussnies(entity);
            string msg = bll.CheckData(entity, this);
            if (!string.IsNullOrEmpty(msg))
            {
                this.Response.Write(msg);
            }
            else
            {
                builder.Append(bll.GetSqlCommand(entity));
                // With a detail table but no detail segment, only the delete of the existing
                // detail rows runs, which leaves the master with no details.
                if (!string.IsNullOrEmpty(detailTable))
                {
                    if (parts.Length > 1)
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        bool first = true;
                        foreach (object row in (object[]) serializer.DeserializeObject(parts[1]))
                        {
                            DataTableBaseEntity detail = new DataTableBaseEntity {
                                TableName = detailTable
                            };
                            keys = detail.GetKey();
                            if (keys != null)
                            {
                                detail.TableKeyField = keys[0];
                                detail.KeyFieldDataType = keys[1];
                            }
                            detail.CreateDT();
                            Dictionary<string, object> dictionary = row as Dictionary<string, object>;
                            detail.FieldValue = dictionary;
                            detail.SetValue(dictionary);
                            bll.entity = detail;
                            // The delete is added once, just before the first new row's SQL, so
                            // none of the posted rows are removed by it.
                            if (first)
                            {
                                this.AppendDetailDeleteCommand(builder, entity, detail);
                            }
                            first = false;
                            builder.Append(bll.GetSqlCommand(detail));
                        }
                    }
                    else
                    {
                        DataTableBaseEntity detail = new DataTableBaseEntity {
                            TableName = detailTable
                        };
                        keys = detail.GetKey();
                        if (keys != null)
                        {
                            detail.TableKeyField = keys[0];
                            detail.KeyFieldDataType = keys[1];
                        }
                        detail.CreateDT();
                        this.AppendDetailDeleteCommand(builder, entity, detail);
                    }
                    bll.RunSqlCommand(builder.ToString());
                    this.Response.Write("1");
                }
                else if (bll.Update())
                {
                    this.FLContext.Response.Write("1");
                }
            }
        }

        /// <summary>
        /// Appends a delete of detail rows for each foreign key of the detail table that points at
        /// the master's table, matching that key field to the master's id value.
        /// </summary>
        private void AppendDetailDeleteCommand(StringBuilder builder, BaseEntity master, BaseEntity detail)
        {
            IList<SysTableFKey> fKeys = detail.GetFKey();
            if (fKeys != null)
            {
                foreach (SysTableFKey fKey in fKeys)
                {
                    if (fKey.FKTableName == master.GetTableName())
                    {
                        builder.Append(string.Format("Delete from {0} where {1}", detail.GetTableName(), fKey.FieldName + "='" + EscapeSqlValue(master.GetTableIdValue()) + "'"));
                    }
                }
            }
        }

        /// <summary>
        /// Sets one field to the same value for each comma-separated key, building one update
        /// statement per key with quoted identifiers and escaped values. Example: id "1,2", field
        /// state, value 0 give two statements setting state to '0' where the key is '1' and '2'.
        /// The statements run together, then "1" is written and the script is logged; any exception
        /// writes its message.
        /// </summary>
        public void UpdateSingleFieldAction(string table, string field, string json, string value)
        {
            string id = json;
            if (string.IsNullOrEmpty(id))
            {
                id = base.GetStringFromQueryString("id", "");
            }
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            entity.SetConn();
            string[] key = entity.GetKey();
            if (key != null)
            {
                entity.TableKeyField = key[0];
                entity.KeyFieldDataType = key[1];
            }
            string format = "update {0} set {1}='{2}' where {3}='{4}'";
            StringBuilder builder = new StringBuilder("");
            try
            {
                foreach (string pk in id.Split(','))
                {
                    builder.AppendLine(string.Format(format, DbSql.QuoteName(table), DbSql.QuoteName(field), EscapeSqlValue(value), DbSql.QuoteName(entity.TableKeyField), EscapeSqlValue(pk)));
                }
                this._bll.entity = entity;
                this._bll.RunSqlCommand(builder.ToString());
                this.FLContext.Response.Write("1");
                BWriteDataLog.Instance.SaveLog(this.UserId, table, builder.ToString(), "update");
            }
            catch (Exception exception)
            {
                this.FLContext.Response.Write(exception.Message);
            }
        }

        /// <summary>
        /// Saves one table in a batch. Deletes from the second form field come first, then the SQL
        /// for each row, and all of it runs in one command. A check message stops the run, and a
        /// message from RunSqlCommand is written instead of "1".
        /// </summary>
        private void BatchSave(string strJson, string detailTable)
        {
            string msg = "";
            string sql = this.getMulitRowsDeleteCommand();
            sql = sql + this.GetMulitRowsDataCommand(detailTable, strJson, out msg);
            if (msg == "")
            {
                new BaseBussnies(detailTable).RunSqlCommand(sql, out msg);
                if (msg == "")
                {
                    this.Response.Write("1");
                }
                else
                {
                    this.Response.Write(msg);
                }
            }
            else
            {
                this.Response.Write(msg);
            }
        }

        /// <summary>
        /// Builds SQL for one JSON object. add_user and add_time are filled when null or empty
        /// text, because Convert.ToString turns null into "". rec_id is removed before SetValue.
        /// msg joins the entity's own check with the business object's check. The SQL is returned
        /// either way, so the caller decides by msg.
        /// </summary>
        private string GetSingleRowDataCommand(string table, string json, out string msg)
        {
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string[] key = entity.GetKey();
            if (key != null)
            {
                entity.TableKeyField = key[0];
                entity.KeyFieldDataType = key[1];
            }
            entity.CreateDT();
            entity.EntityJson = json;
            entity.FieldValue = Globals.ConvertToDictionary(entity.EntityJson);
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user") && Convert.ToString(((Dictionary<string, object>) entity.FieldValue)["add_user"]) == "")
            {
                ((Dictionary<string, object>) entity.FieldValue)["add_user"] = this.UserId;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_time") && Convert.ToString(((Dictionary<string, object>) entity.FieldValue)["add_time"]) == "")
            {
                ((Dictionary<string, object>) entity.FieldValue)["add_time"] = DateTime.Now;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("rec_id"))
            {
                ((Dictionary<string, object>) entity.FieldValue).Remove("rec_id");
            }
            entity.SetValue((Dictionary<string, object>) entity.FieldValue);
            msg = entity.CheckData();
            StringBuilder builder = new StringBuilder("").AppendLine();
            BaseBussnies bll = new BaseBussnies(entity);
            msg = msg + bll.CheckData();
            builder.Append(bll.GetSqlCommand(entity));
            return builder.ToString();
        }
    }
}
