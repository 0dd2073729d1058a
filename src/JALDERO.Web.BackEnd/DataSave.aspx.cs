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

    public class DataSave : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string str = base.GetStringFromQueryString("action", "");
            string entityName = base.GetStringFromQueryString("entity", "");
            string tableName = base.GetStringFromQueryString("table", "");
            string from = base.GetStringFromQueryString("from", "");
            string key = "fromid";
            Guid empty = Guid.Empty;
            string formID = base.GetStringFromQueryString(key, empty.ToString());
            string str5 = base.GetStringFromQueryString("flag", "");
            string json = "";
            if (str5 == "1")
            {
                json = base.FLContext.Request.Form[0].ToString();
            }
            else
            {
                json = base.GetStringFromQueryString("json", "");
            }
            this.CreateBussniess(entityName);
            BaseEntity entity = null;
            try
            {
                entity = (BaseEntity) Globals.JSONtoObject(entityName, json);
            }
            catch
            {
            }
            if (entity is DataTableBaseEntity)
            {
                tableName = entityName;
            }
            if (entity == null)
            {
                tableName = entityName;
            }
            if ((tableName == string.Empty) || ("insert,update,delete".IndexOf(str) < 0))
            {
                string msg = "";
                switch (str)
                {
                    case "":
                        this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), str);
                        break;

                    case "insert":
                        try
                        {
                            this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), str);
                        }
                        catch (Exception exception)
                        {
                            msg = exception.Message;
                        }
                        HttpContext.Current.Response.Write(msg);
                        break;

                    case "delete":
                        this.delete(entityName, json);
                        break;

                    case "setQuery":
                        break;

                    case "InitDataListTemplate":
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
                        catch (Exception exception2)
                        {
                            msg = exception2.Message;
                        }
                        HttpContext.Current.Response.Write(msg);
                        break;

                    case "createFile":
                    {
                        string str10 = base.Request["path"];
                        string str11 = base.Request["file"];
                        FileHelper.GenerateFile(FileHelper.GetPathInFolder(base.MapPath("~/"), str10 + str11), base.Request["content"], "");
                        break;
                    }
                    case "deleteFile":
                    {
                        string str12 = base.GetStringFromQueryString("path", "");
                        string str13 = base.GetStringFromQueryString("file", "");
                        this.DeleteFile(str12, str13);
                        break;
                    }
                    case "batch":
                        this.BatchSave(json, tableName);
                        break;

                    case "mutibatchsave":
                        this.BatchMutiTableDataSave(json, tableName, "");
                        break;

                    case "singleupdate":
                    {
                        string str14 = base.GetStringFromQueryString("field", "");
                        string str15 = base.GetStringFromQueryString("value", "");
                        this.UpdateSingleFieldAction(tableName, str14, json.Replace("[A]", "&"), str15);
                        break;
                    }
                    default:
                        this.InsertOrUpdate(entityName, json.Replace("[A]", "&"), str);
                        break;
                }
            }
            else
            {
                switch (str)
                {
                    case "insert":
                        this.Insert(tableName, json.Replace("[A]", "&"));
                        break;

                    case "update":
                        this.Update(tableName, json.Replace("[A]", "&"));
                        break;

                    case "delete":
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

        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void CreateBussniess(string entityName)
        {
            this._bll = BaseBussnies.CreateInstance(entityName);
        }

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
                Guid? keyValue = EntityExtend.GetKeyFieldValue(entity);
                if (keyValue.HasValue && (keyValue.GetValueOrDefault() == default(Guid)))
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
            if (base.GetStringFromQueryString("isBatch", "false") == "true")
            {
                this.Insert(strEntity, strJson);
                return;
            }
            msg = "";
            Guid? addUser = Globals.GetPropertyValue(entity, "add_user") as Guid?;
            if (!addUser.HasValue || (addUser.GetValueOrDefault() == Guid.Empty))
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
                    string[] array = strJson.Split(new char[] { ',' });
                    string[] strArray2 = array;
                    int index = 0;
                    while (index < strArray2.Length)
                    {
                        string str2 = strArray2[index];
                        this._bll.delete(key + "='" + EscapeSqlValue(str2) + "'");
                        index++;
                    }
                    HttpContext.Current.Response.Write("1");
                }
            }
        }

        private void DeleteFile(string FilePath, string File)
        {
            string path = base.MapPath(FilePath);
            System.IO.File.Delete(FileHelper.GetPathInFolder(base.MapPath("~/"), path + File));
        }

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
            string[] strArray2 = json.Split(new char[] { ',' });
            try
            {
                string[] strArray3 = strArray2;
                int index = 0;
                while (index < strArray3.Length)
                {
                    string key2 = strArray3[index];
                    entity.Delete(key2);
                    index++;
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

        private void BatchMutiTableDataSave(string strJSON, string tables, string sqlstr = "")
        {
            string[] separator = new string[] { "[@@@]" };
            string[] strArray = strJSON.Split(separator, StringSplitOptions.None);
            string[] strArray2 = tables.Split(new char[] { ':' });
            StringBuilder builder = new StringBuilder("");
            StringBuilder builder2 = new StringBuilder("");
            for (int i = 0; i < strArray2.Length; i++)
            {
                string str;
                string str2 = strArray2[i];
                string str3 = strArray[i];
                string str4 = "";
                if (str3.StartsWith("["))
                {
                    str4 = this.GetMulitRowsDataCommand(str2, str3, out str);
                }
                else
                {
                    str4 = this.GetSingleRowDataCommand(str2, str3, out str);
                }
                if (str != "")
                {
                    builder2.AppendLine(str);
                }
                builder.AppendLine(str4);
            }
            if (builder2.ToString() == "")
            {
                builder.AppendLine(this.getMulitRowsDeleteCommand());
                this._bll.RunSqlCommand(builder.ToString());
                this.Response.Write("1");
            }
            else
            {
                this.Response.Write(builder2.ToString());
            }
        }

        public void Insert(string table, string json)
        {
            string str2;
            string[] strArray2;
            string[] strArray;
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string key = "formid";
            Guid empty = Guid.Empty;
            string detailTable = this.GetDetailTable(base.GetStringFromQueryString(key, empty.ToString()), table);
            string[] keys = entity.GetKey();
            if (keys != null)
            {
                entity.TableKeyField = keys[0];
                entity.KeyFieldDataType = keys[1];
            }
            entity.SetConn();
            entity.CreateDT();
            string str1 = "[@@@]";
            string[] separator = new string[] { str1 };
            strArray = json.Split(separator, StringSplitOptions.None);
            entity.EntityJson = strArray[0];
            entity.FieldValue = Globals.ConvertToDictionary(entity.EntityJson);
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
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("RecID"))
            {
                ((Dictionary<string, object>) entity.FieldValue).Remove("RecID");
            }
            entity.SetValue((Dictionary<string, object>) entity.FieldValue);
            if (!string.IsNullOrEmpty(str2 = entity.CheckData()))
            {
                this.Response.Write(str2);
            }
            else
            {
                StringBuilder builder = new StringBuilder("").AppendLine();
                BaseBussnies relation = new BaseBussnies(entity);
                if (!string.IsNullOrEmpty(str2 = relation.CheckData(entity, this)))
                {
                    this.Response.Write(str2);
                }
                else
                {
                    builder.Append(relation.GetSqlCommand(entity));
                    if (string.IsNullOrEmpty(detailTable) || (strArray.Length <= 1))
                    {
                        relation.RunSqlCommand(builder.ToString());
                        this.FLContext.Response.Write("1");
                    }
                    else
                    {
                        str2 = "";
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        foreach (object obj2 in (object[]) serializer.DeserializeObject(strArray[1]))
                        {
                            DataTableBaseEntity entity2 = new DataTableBaseEntity {
                                TableName = detailTable
                            };
                            strArray2 = entity2.GetKey();
                            if (strArray2 != null)
                            {
                                entity2.TableKeyField = strArray2[0];
                                entity2.KeyFieldDataType = strArray2[1];
                            }
                            entity2.CreateDT();
                            Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
                            entity2.FieldValue = dictionary;
                            entity2.SetValue(dictionary);
                            entity2.SetConn();
                            if (entity2.KeyFieldDataType == "uniqueidentifier")
                            {
                                if (entity2[entity2.TableKeyField].ToString() == "")
                                {
                                    entity2[entity2.TableKeyField] = Guid.NewGuid();
                                }
                            }
                            if (((Dictionary<string, object>) entity2.FieldValue).ContainsKey("rec_id"))
                            {
                                ((Dictionary<string, object>) entity2.FieldValue).Remove("rec_id");
                            }
                            if ((entity.DRow[entity2.TableKeyField] == null) || (entity.DRow[entity.TableKeyField].ToString() != string.Empty))
                            {
                                entity.DRow[entity2.TableKeyField] = Guid.NewGuid();
                            }
                            relation.entity = entity2;
                            if (!string.IsNullOrEmpty(str2 = relation.CheckData(entity2, this)))
                            {
                                this.Response.Write(str2);
                                return;
                            }
                            builder.Append(relation.GetSqlCommand(entity2));
                        }
                        int num = relation.RunSqlCommand(builder.ToString(), out str2);
                        if (num > -1)
                        {
                            this.FLContext.Response.Write("1");
                        }
                        else
                        {
                            this.FLContext.Response.Write(str2);
                        }
                    }
                }
            }
        }

        private void InitDataListTemplate(string TableName, string EntityName)
        {
            string sql = string.Format("Exec sp_InitDataListTemplate '{0}','{1}'", EscapeSqlValue(TableName), EscapeSqlValue(EntityName));
            DbSql sql2 = new DbSql();
            if (sql2.ExecuteSql(sql) > 0)
            {
                BWriteDataLog.Instance.SaveLog(this.UserId, TableName, sql.ToString(), "sp_InitDataListTemplate");
                this.FLContext.Response.Write("1");
            }
            else
            {
                this.FLContext.Response.Write("0");
            }
        }

        private string GetDetailTable(string strFormID, string strEntity)
        {
            if (strFormID == "")
            {
                Guid empty = Guid.Empty;
                strFormID = empty.ToString();
            }
            t_sys_custom_define_form entityByCondition = this._bll.GetEntityByCondition<t_sys_custom_define_form>("id='" + EscapeSqlValue(strFormID) + "' or master_table='" + EscapeSqlValue(strEntity) + "'");
            if (entityByCondition != null)
            {
                return this.GetDetailTable(entityByCondition.detail_json);
            }
            return "";
        }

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

        private string GetMulitRowsDataCommand(string table, string json, out string msg)
        {
            StringBuilder builder = new StringBuilder("");
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            object[] objArray = (object[]) serializer.DeserializeObject(json);
            BaseBussnies relation = new BaseBussnies();
            msg = "";
            foreach (object obj2 in objArray)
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
                Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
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
                relation.entity = entity;
                msg += relation.CheckData(entity, this);
                builder.Append(relation.GetSqlCommand(entity));
            }
            return builder.ToString();
        }

        private string getMulitRowsDeleteCommand()
        {
            string deleteJson = (this.FLContext.Request.Form.Count > 1) ? this.FLContext.Request.Form[1].ToString() : "";
            return this.getMulitRowsDeleteCommand(deleteJson);
        }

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
            this.FLContext.Response.Write("1");
        }

        public void Update(string table, string json)
        {
            DataTableBaseEntity entity = new DataTableBaseEntity {
                TableName = table
            };
            string key = "formid";
            Guid empty = Guid.Empty;
            string detailTable = this.GetDetailTable(base.GetStringFromQueryString(key, empty.ToString()), table);
            string[] keys = entity.GetKey();
            if (keys != null)
            {
                entity.TableKeyField = keys[0];
                entity.KeyFieldDataType = keys[1];
            }
            entity.SetConn();
            entity.CreateDT();
            string str3 = "[@@@]";
            string[] separator = new string[] { str3 };
            string[] strArray = json.Split(separator, StringSplitOptions.None);
            entity.EntityJson = strArray[0];
            entity.FieldValue = Globals.ConvertToDictionary(entity.EntityJson);
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user"))
            {
                ((Dictionary<string, object>) entity.FieldValue)["edit_user"] = this.UserId;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_time"))
            {
                ((Dictionary<string, object>) entity.FieldValue)["edit_date"] = DateTime.Now;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("rec_id"))
            {
                ((Dictionary<string, object>) entity.FieldValue).Remove("rec_id");
            }
            entity.SetValue((Dictionary<string, object>) entity.FieldValue);
            StringBuilder builder = new StringBuilder("").AppendLine();
            BaseBussnies relation = new BaseBussnies(entity);
            string str2 = relation.CheckData(entity, this);
            if (!string.IsNullOrEmpty(str2))
            {
                this.Response.Write(str2);
            }
            else
            {
                builder.Append(relation.GetSqlCommand(entity));
                if (!string.IsNullOrEmpty(detailTable))
                {
                    if (strArray.Length > 1)
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        bool first = true;
                        foreach (object obj2 in (object[]) serializer.DeserializeObject(strArray[1]))
                        {
                            DataTableBaseEntity entity2 = new DataTableBaseEntity {
                                TableName = detailTable
                            };
                            keys = entity2.GetKey();
                            if (keys != null)
                            {
                                entity2.TableKeyField = keys[0];
                                entity2.KeyFieldDataType = keys[1];
                            }
                            entity2.CreateDT();
                            Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
                            entity2.FieldValue = dictionary;
                            entity2.SetValue(dictionary);
                            relation.entity = entity2;
                            if (first)
                            {
                                this.AppendDetailDeleteCommand(builder, entity, entity2);
                            }
                            first = false;
                            builder.Append(relation.GetSqlCommand(entity2));
                        }
                    }
                    else
                    {
                        DataTableBaseEntity entity3 = new DataTableBaseEntity {
                            TableName = detailTable
                        };
                        keys = entity3.GetKey();
                        if (keys != null)
                        {
                            entity3.TableKeyField = keys[0];
                            entity3.KeyFieldDataType = keys[1];
                        }
                        entity3.CreateDT();
                        this.AppendDetailDeleteCommand(builder, entity, entity3);
                    }
                    int num = relation.RunSqlCommand(builder.ToString());
                    this.Response.Write("1");
                }
                else if (relation.Update())
                {
                    this.FLContext.Response.Write("1");
                }
            }
        }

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
            string[] strArray2 = id.Split(new char[] { ',' });
            string format = "update {0} set {1}='{2}' where {3}='{4}'";
            StringBuilder builder = new StringBuilder("");
            try
            {
                string[] strArray3 = strArray2;
                int index = 0;
                while (index < strArray3.Length)
                {
                    string pk = strArray3[index];
                    builder.AppendLine(string.Format(format, new object[] { DbSql.QuoteName(table), DbSql.QuoteName(field), EscapeSqlValue(value), DbSql.QuoteName(entity.TableKeyField), EscapeSqlValue(pk) }));
                    index++;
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

        private void BatchSave(string strJson, string detailTable)
        {
            string msg = "";
            string deleteJson = this.getMulitRowsDeleteCommand();
            deleteJson = deleteJson + this.GetMulitRowsDataCommand(detailTable, strJson, out msg);
            if (msg == "")
            {
                msg = "";
                new BaseBussnies(detailTable).RunSqlCommand(deleteJson, out msg);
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
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_user"))
            {
                ((Dictionary<string, object>) entity.FieldValue)["add_user"] = this.UserId;
            }
            if (((Dictionary<string, object>) entity.FieldValue).ContainsKey("add_time"))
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
            BaseBussnies relation = new BaseBussnies(entity);
            msg = msg + relation.CheckData();
            builder.Append(relation.GetSqlCommand(entity));
            return builder.ToString();
        }
    }
}
