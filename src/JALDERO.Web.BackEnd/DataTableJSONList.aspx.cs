/*
 * Dispatches each request by its "action" value and writes the response body directly. The
 * possible outputs are a new-row JSON template, table rows as JSON in several shapes, directory or
 * file listings, chart data, or an Excel-typed HTML table. The default path, getData, gathers
 * paging, sorting and filter values from the query string and other request collections, ANDs in
 * the user's data-right condition from GetUserFunctionDataRightCondition, and queries through
 * BaseBussnies. The "sql" and "getChartData" paths load stored SQL text by code, replace @UserID
 * and @UserName, turn other @names that have request values into positional parameters via
 * BindSqlValues, and run the result. The class keeps no fields of its own, so every handler reads
 * the request again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using System.Data;
using JALDERO.Common;
using JALDERO.Bussiness;
using JALDERO.DAL;
using JALDERO.DBModule;
using JALDERO.Bussiness.Sys;
using System.Web.Script.Serialization;
using JALDERO.DBModule.Sys;

namespace JALDERO.Web.BackEnd
{
	/// <summary>
	/// DataTableJSONList 的摘要说明
	/// 获得受datatable的JSON格式
	/// </summary>
    public partial class DataTableJSONList : BasePage
	{
		/// <summary>
		/// Each branch writes its own output, and a missing or unknown action falls through to
		/// getData.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{

			// The query string value wins. Only when it is empty is Request["action"] read, which
			// also searches form, cookie and server variables and may yield null, which the switch
			// sends to default.
			var action = GetStringFromQueryString("action", "");
			action = action == "" ? Request["action"] : action;
			switch (action)
			{
				case "sql":
					getSqlData();
					break;

				case "getInstance":
					getInstance();
					break;
				case "getdirs":
					{
						//返回目录树
						string ppath = Server.MapPath("/");
						// Lists the directories below the application root as mapped by
						// Server.MapPath("/").
						var ret = FileList.GetDirsJson(ppath);
						Response.Write(ret);
					}
					break;
				//获取图表数据
				case "getChartData":
					GetChartReportSqlData();
					break;
				case "getfiles":
					{
						//返回目录树
						string ppath = GetStringFromQueryString("path", "");
						// The path comes from the query string or, failing that, any request
						// collection; it is passed on as given and may be null when absent.
						ppath = ppath == "" ? Request["path"] : ppath;
						var ret = FileList.GetFilesJson(ppath);
						Response.Write(ret);
					}
					break;

				default:
					getData();
					break;
			}
		}
		/// <summary>
		/// 取得一个实例
		/// </summary>
		private void getInstance()
		{
			// The entity defaults to DatUser when the query string has none.
			var entity = GetStringFromQueryString("entity", "DatUser");
			DataTableBaseEntity _entity = new DataTableBaseEntity();
			_entity.TableName = entity;
			_entity.CreateDT();
			// After CreateDT, the key column found by EntityExtend.getKey gets a fresh Guid, so
			// the client receives a row template with a ready primary key.
			_entity.DRow[EntityExtend.getKey(_entity)] = Guid.NewGuid();//生成一个主键
			_entity.EntityJson = Globals.DataRowToJSON(_entity.DRow);

            // The first Replace turns each backslash-backslash-quote into backslash-quote, then
            // every remaining backslash is doubled; for example \\" becomes \" and then \\".
            System.Web.HttpContext.Current.Response.Write(_entity.EntityJson.Replace("\\\\\"", "\\\"").Replace("\\", "\\\\"));
            
        }

        /// <summary>
        /// 通过get口，返回datatablejson用的。
        /// </summary>
        private void getSqlData()
		{
			var entity = GetStringFromQueryString("entity", "DatUser");
			var code = GetStringFromQueryString("code", "");
            // Looks up stored SQL rows by entity and code, doubling single quotes in both values
            // before they go into the filter text.
            var list = _bll.GetEntitys<t_sys_datagrid_sql>(string.Format("entity='{0}' and code='{1}'", (entity ?? "").Replace("'", "''"), (code ?? "").Replace("'", "''")));
            // With no stored row, the form field "sql" is run instead; with neither, the fixed
            // text {rows:0,data:[]} is written.
            if (list == null || list.Count == 0)
            {
                if (string.IsNullOrEmpty(Request.Form["sql"]))
                {
                    Response.Write("{rows:0,data:[]}");


                }
                else
                {
                    getSqlData(Request.Form["sql"]);
                }


            }
            else
            {
                // When several rows match, only the first one's select_sql is used.
                var sql = list[0].select_sql;
                // These two names are replaced as plain text before binding, so request values
                // with the same names never reach them.
                sql = sql.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
                var parameters = new List<object>();
                // Remaining @names that have a form value become @p0, @p1 and so on, with the
                // values collected in parameters.
                sql = BindSqlValues(sql, Request.Form, parameters);
                // Runs after binding, so a form value for beginDate or endDate takes precedence;
                // only placeholders still unbound fall back to these wide fixed dates.
                sql = sql.Replace("@beginDate", "1900-01-01");
                sql = sql.Replace("@endDate", "2050-12-31");

                getSqlData(sql, parameters.ToArray());
            }
		}

		private void getSqlData(string sql, params object[] parameters)
		{
			// Any SQL text containing a listed keyword as a whole word, in any case, gets the
			// empty result, even when the word sits inside a string literal. With \b on both sides
			// a name such as created_on does not match.
			if (Regex.IsMatch(sql, @"\b(insert|update|delete|merge|truncate|drop|alter|create|exec|execute|grant|revoke|deny|into|backup|restore|dbcc|kill|shutdown|reconfigure|bulk|openrowset|opendatasource|openquery)\b", RegexOptions.IgnoreCase))
			{
				Response.Write("{rows:0,data:[]}");
				// Response.End stops further page processing, so nothing after this call runs for
				// the request.
				Response.End();
			}
			else
			{
				string _dr = string.Empty;

				//获取数据权限
				_dr = GetUserFunctionDataRightCondition();
				if (_dr != "")
				{
					// Wrapping the statement as derived table t lets the data-right condition
					// refer to the result's column names, whatever joins or aliases the inner SQL
					// uses; the condition only works if the columns it names are returned by the
					// select.
					sql = "select * from (" + sql + ") t where " + _dr;
				}

				// parameters carries the @pN values from BindSqlValues in index order.
				DataTable _dt = _bll.GetDataBySqlComm(sql, parameters);

                Response.Write(Globals.DataTableToJSON(_dt));
                Response.End();

            }
        }

        public string mQEntity
        {
            get
            {
                return GetStringFromQueryString("entity", "");
            }
        }

        public string mQCondition
        {
            get
            {
                return GetStringFromQueryString("condition", "");
            }
        }

        public string mQCustomCondition
        {
            get
            {
                return GetStringFromQueryString("customCondition", "");
            }
        }

        /// <summary>
        /// Reads lowercase pageindex first and consults Request["pageIndex"] only when that gives
        /// 0; int.Parse throws on a non-numeric value.
        /// </summary>
        public int mQPageIndex
        {
            get
            {
                int m_PageIndex = 0;
                m_PageIndex = GetIntFromQueryString("pageindex", 0);
                if (Request["pageIndex"] != null)
                {
                    m_PageIndex = m_PageIndex == 0 ? int.Parse(Request["pageIndex"]) : m_PageIndex;
                }
                return m_PageIndex;

            }
        }
        public int mQPageSize
        {
            get
            {
                int m_PageSize = 0;
                m_PageSize = GetIntFromQueryString("pagesize", 0);
                if (Request["pageSize"] != null)
                {
                    m_PageSize = m_PageSize == 0 ? int.Parse(Request["pageSize"]) : m_PageSize;
                }
                //easyui.rows有优先级
                if (GetIntFromQueryString("rows", 0) > 0)
                {
                    // "rows" is used only when both earlier sources gave 0.
                    m_PageSize = m_PageSize == 0 ? GetIntFromQueryString("rows", 0) : m_PageSize;
                }
                return m_PageSize;

            }
        }

        public string mQOrder
        {
            get
            {

                return GetStringFromQueryString("order", "");


            }
        }

        public string mQDesc
        {
            get
            {

                return GetStringFromQueryString("desc", "Yes");


            }
        }
        public string mQDatagridType
        {
            get
            {

                return GetStringFromQueryString("datagrid_type", "mini");


            }
        }
        public string mQFilter
        {
            get
            {

                return GetStringFromQueryString("filter", "");


            }
        }

        /// <summary>
        /// Builds and runs the main row query, then writes the result in the shape chosen by
        /// "type".
        /// </summary>
        private void getData()
		{
			var entity = GetStringFromQueryString("entity", "DatUser");
			var condition = GetStringFromQueryString("condition", "");
			var customCondition = GetStringFromQueryString("customCondition", "");
			// Page index and size start from the lowercase query names and are filled from the
			// sources below, in order, only while they are still 0.
			int PageIndex = GetIntFromQueryString("pageindex", 0);
			int PageSize = GetIntFromQueryString("pagesize", 0);
			var onlyTotal = GetStringFromQueryString("onlyTotal", "false");
			var desc = GetStringFromQueryString("desc", "Yes");
			var datagrid = GetStringFromQueryString("datagrid", "false");
			var sfields = GetStringFromQueryString("field", "");
			string datagrid_type = GetStringFromQueryString("datagrid_type", "mini");

			#region requst
			if (Request["pageIndex"] != null)
			{
				PageIndex = PageIndex == 0 ? int.Parse(Request["pageIndex"]) : PageIndex;
			}

			// "page" counts from 1, so page=3 gives PageIndex 2 unless an earlier source already
			// set it.
			if (GetIntFromQueryString("page", 0) > 0)
			{
				PageIndex = PageIndex == 0 ? GetIntFromQueryString("page", 0) - 1 : PageIndex;
			}

			if (Request["pageSize"] != null)
			{
				PageSize = PageSize == 0 ? int.Parse(Request["pageSize"]) : PageSize;
			}
			//easyui.rows有优先级
			if (GetIntFromQueryString("rows", 0) > 0)
			{
				PageSize = PageSize == 0 ? GetIntFromQueryString("rows", 0) : PageSize;
			}

			// The size falls back to 20 when no source supplied one.
			if (PageSize == 0)
			{
				PageSize = 20;
			}
			// For datagrid=true the index is shifted up by one and 0 becomes 1. So page=3 ends as
			// 3, and PageIndex is always positive, which selects the paged query below.
			if (datagrid == "true") //用easyui的datagrid，把pageindex+1，易于统一处理
			{
				PageIndex = PageIndex == 0 ? 1 : (PageIndex + 1);

			}
			//分页参数  easyui datagrid
			if (Request.Form["PageSize"] != null)
			{
				PageSize = PageSize == 0 ? int.Parse(Request["PageSize"]) : PageSize;
			}


			#endregion

			// When both field and key are present, the search condition replaces any condition
			// from the query string.
			if (sfields != "")
			{
				string[] fields = sfields.Split(',');
				if (Request["key"] != null)
				{
					string fv = "";
					foreach (string f in fields)
					{
						if (fv == "")
						{

							// Each field name goes through DbSql.QuoteName and the key is trimmed
							// with its quotes doubled. field=name,code with key " ab " yields one
							// parenthesised clause of two like '%ab%' tests joined by or.
							fv = DbSql.QuoteName(f) + string.Format(" like '%{0}%'", Request["key"].ToString().TrimStart().TrimEnd().Replace("'", "''"));
						}
						else
						{
							fv = fv + " or " + DbSql.QuoteName(f) + string.Format(" like '%{0}%'", Request["key"].ToString().TrimStart().TrimEnd().Replace("'", "''"));
						}
					}
					fv = "(" + fv + ")";
					condition = fv;


				}
			}



			// The data-right condition is ANDed after the parenthesised query condition, or used
			// alone when none was given. GetUserFunctionDataRightCondition runs again, with a new
			// BUser, on each of its calls here.
			condition = condition == "" ? GetUserFunctionDataRightCondition() : "(" + condition + ")" + (GetUserFunctionDataRightCondition() == "" ? "" : " and " + GetUserFunctionDataRightCondition());
			// Placeholder replacement runs after combining, so @UserID or @UserName inside the
			// data-right text is replaced too.
			customCondition = customCondition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			condition = condition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			if (!string.IsNullOrEmpty(customCondition))
			{
				// The custom condition is ANDed last, with both sides in parentheses.
				condition = condition == "" ? customCondition : "(" + condition + ") and (" + customCondition + ")";
			}



			var action = GetStringFromQueryString("type", "");

			var order = GetStringFromQueryString("order", "");
			// sortField from any request collection overrides "order". sortOrder "desc" maps to
			// Yes, and any other non-empty value maps to No.
			var sortField = Request["sortField"];
			var sortOrder = Request["sortOrder"];

			if (!string.IsNullOrEmpty(sortField))
			{
				order = sortField;
			}
			if (!string.IsNullOrEmpty(sortOrder))
			{
				desc = sortOrder == "desc" ? "Yes" : "No";
			}





			// Only the first of several comma-separated entity names is used.
			entity = entity.Split(',')[0];
            // If the name resolves to an entity class, its GetTableName supplies the table. In
            // both branches the query runs through a plain DataTableBaseEntity carrying only the
            // table name.
            BaseEntity _entity = Reflection.CreateEntitysInstance(entity) as BaseEntity;
            if (_entity == null)
			{
				_entity = new DataTableBaseEntity();
				var _dt = _entity as DataTableBaseEntity;
				_dt.TableName = entity;


			}
			else
			{
				entity = _entity.GetTableName();
				_entity = new DataTableBaseEntity();
				(_entity as DataTableBaseEntity).TableName = entity;

			}
			BaseBussnies<BaseEntity> exb = new BaseBussnies<BaseEntity>(_entity);


			//分页参数
			PageSize = PageSize == 0 ? 25 : PageSize;
			exb.PageIndex = PageIndex;
			exb.PageSize = PageSize;
			exb.Order = order;
			exb.Desc = desc;
			int totalCount = 0;

			// The count covers the full condition before paging and is reused by several output
			// shapes.
			totalCount = exb.GetRowCount(condition);
			//只返回 数据行数
			if (onlyTotal == "true")
			{
				// onlyTotal=true stops after the count, writing for example [{"total":42}].
				Response.Write("[{\"total\":" + (totalCount).ToString() + "}]");

				return;
			}
			DataTable dt;
			// A positive PageIndex fetches one page, while 0 returns every matching row; "1=1"
			// stands in for an empty condition.
			if (exb.PageIndex > 0)
			{
				dt = string.IsNullOrEmpty(condition) ? exb.GetDataTableSplitPage("1=1") : exb.GetDataTableSplitPage(condition);
			}
			else
			{
				dt = string.IsNullOrEmpty(condition) ? exb.GetDataTableByCondition("1=1") : exb.GetDataTableByCondition(condition);

			}
			// A null table writes a fixed placeholder and skips every output shape.
			if (dt == null)
			{
                System.Web.HttpContext.Current.Response.Write("[{\"data\":\"[]\"}]");
				return;
			}

			//返回结果集的json数据
			var dataflagName = "";
			var data = "";
			switch (action)
			{
				case "1":
					// Newlines become spaces so the JSON stays on one line, null values become
					// empty strings, and the [BR], @@@@ and @@ markers become spaces. @@@@ is
					// replaced before @@ so that four at-signs give one space, not two.
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");
					// [A] markers become ampersands in the final text.
					System.Web.HttpContext.Current.Response.Write(data.Replace("\":null", "\":\"\"").Replace("[A]", "&"));
					break;
				case "2":
					// Here the total is written as a quoted string, and the array key is data or
					// rows according to getDataFlag.
					dataflagName = "{\"total\":\"" + (totalCount).ToString() + "\",\"" + getDataFlag(datagrid_type) + "\":";
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");

					dataflagName = dataflagName + (string.IsNullOrEmpty(data) ? "[]" : data) + "}";
					// The output is a script statement such as var _DataDatUser =
					// {"total":"42","data":[...]};, named after the resolved table.
					System.Web.HttpContext.Current.Response.Write("var _Data" + entity + " = " + dataflagName + ";");
					break;



				case "3":
					// Clearing first drops anything already buffered. The headers are set after
					// the write, which the buffered response still allows, and the file name is
					// today's date in yyyyMMdd form plus .xls.
					Response.Clear();

					Response.Write(CreateHTML(dt));

					Response.Buffer = true;
					Response.AppendHeader("Content-Disposition",
											"attachment;filename=" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
					Response.ContentEncoding = System.Text.Encoding.UTF8;
					Response.ContentType = "application/vnd.ms-excel";
					this.EnableViewState = false;


					break;
				// Type 4 writes nothing.
				case "4":

					break;

				default:

					// The resulting shape is {"data":[...],totaldata:[...],"total":n}, where the
					// totaldata key from GetTotalData is unquoted.
					dataflagName = "{\"" + getDataFlag(datagrid_type) + "\":";
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");


					dataflagName = dataflagName + (string.IsNullOrEmpty(data) ? "[]" : data);
					// totalfields lists the columns that get aggregate footer values.
					dataflagName = dataflagName + GetTotalData(GetStringFromQueryString("totalfields", ""), entity, condition);
					dataflagName = dataflagName + ",\"total\":" + (totalCount).ToString() + "}";
					if (datagrid_type == "easy")
					{
						// For the easy grid, an empty totals fragment is removed and the key is
						// renamed, giving {"rows":[...],"total":42} or
						// {"rows":[...],footer:[...],"total":42}.
						System.Web.HttpContext.Current.Response.Write(dataflagName.Replace(",totaldata:[{}]", "").Replace("totaldata", "footer"));
					}
					else
					{


						System.Web.HttpContext.Current.Response.Write(dataflagName);

					}
					break;
			}






		}
		/// <summary>
		/// Maps the grid type to its array key: "easy" gives rows, while "mini" and any other value
		/// give data.
		/// </summary>
		private string getDataFlag(string datagrid_type)
		{
			switch (datagrid_type)
			{
				case "mini":
					return "data";

				case "easy":
					return "rows";

			}
			return "data";
		}
		/// <summary>
		/// Returns a JSON fragment that starts with a comma, so it can be appended directly after
		/// the data array.
		/// </summary>
		private string GetTotalData(string fields, string table, string condition)
		{
			if (string.IsNullOrEmpty(fields))
			{
				// When no fields are requested, the result is the placeholder ",totaldata:[{}]",
				// which the easy-grid path strips.
				return ",totaldata:[{}]";
			}
			else
			{
				string[] sfields = fields.Split(',');
				// The select list starts with the row count, then gets max, min, avg and sum for
				// every field, with each name quoted via DbSql.QuoteName. totalfields=amt gives
				// count(*) as records plus max_amt, min_amt, avg_amt and sum_amt.
				StringBuilder _sfields = new StringBuilder("count(*) as records");

				foreach (string f in sfields)
				{
					if (_sfields.ToString() == "")
					{

						_sfields.Append("max(" + DbSql.QuoteName(f) + ") as " + DbSql.QuoteName("max_" + f));
					}
					else
					{
						_sfields.Append(",max(" + DbSql.QuoteName(f) + ") as " + DbSql.QuoteName("max_" + f));

					}

					_sfields.Append(",min(" + DbSql.QuoteName(f) + ") as " + DbSql.QuoteName("min_" + f));
					_sfields.Append(",avg(" + DbSql.QuoteName(f) + ") as " + DbSql.QuoteName("avg_" + f));
					_sfields.Append(",sum(" + DbSql.QuoteName(f) + ") as " + DbSql.QuoteName("sum_" + f));
				}
				// The aggregate runs over the same table and condition as the main query, so it
				// covers all matching rows, not just the current page.
				string _sql = "select " + _sfields.ToString() + " from " + DbSql.QuoteName(table) + " where (1=1) " + (string.IsNullOrEmpty(condition) ? "" : " and " + condition);

				var _dt = _bll.GetDataBySqlComm(_sql);

				if (_dt == null || _dt.Rows.Count == 0)
				{
					return ",totaldata:[{}]";
				}
				else
				{


					return (",totaldata:" + Globals.DataTableToJSON(_dt));
				}
			}

		}
		/// <summary>
		/// Builds a condition like getData's but also appends Request["condition"] with " and ".
		/// The query-string part is not parenthesised before the data-right condition is added.
		/// </summary>
		private string GetCondition()
		{
			var entity = GetStringFromQueryString("entity", "DatUser");
			var condition = GetStringFromQueryString("condition", "");
			var customCondition = GetStringFromQueryString("customCondition", "");
			if (Request["condition"] != null)
			{
				condition = condition == "" ? Request["condition"].ToString() : condition + " and " + Request["condition"].ToString();

			}



			condition = condition == "" ? GetUserFunctionDataRightCondition() : condition + (GetUserFunctionDataRightCondition() == "" ? "" : " and " + GetUserFunctionDataRightCondition());
			customCondition = customCondition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			condition = condition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			if (!string.IsNullOrEmpty(customCondition))
			{
				condition = condition == "" ? customCondition : "(" + condition + ") and (" + customCondition + ")";
			}
			return condition;

		}
		#region 没有完成的东西，将废弃
		/// <summary>
		/// Paging, filtering and output follow getData, except that search field names are not
		/// quoted, "page" and "rows" are not read, and totals come from "totalfileds".
		/// </summary>
		private void SplitPageData()
		{
			var entity = GetStringFromQueryString("entity", "DatUser");
			var condition = GetStringFromQueryString("condition", "");
			var customCondition = GetStringFromQueryString("customCondition", "");
			int PageIndex = GetIntFromQueryString("pageindex", 0);
			int PageSize = GetIntFromQueryString("pagesize", 0);
			var onlyTotal = GetStringFromQueryString("onlyTotal", "false");
			var desc = GetStringFromQueryString("desc", "Yes");
			var datagrid = GetStringFromQueryString("datagrid", "false");
			var sfields = GetStringFromQueryString("field", "");


			#region requst
			if (Request["pageIndex"] != null)
			{
				PageIndex = PageIndex == 0 ? int.Parse(Request["pageIndex"]) : PageIndex;
			}

			if (Request["pageSize"] != null)
			{
				PageSize = PageSize == 0 ? int.Parse(Request["pageSize"]) : PageSize;
			}
			if (PageSize == 0)
			{
				PageSize = 20;
			}
			if (datagrid == "true") //用easyui的datagrid，把pageindex+1，易于统一处理
			{
				PageIndex = PageIndex == 0 ? 1 : (PageIndex + 1);

			}
			//分页参数  easyui datagrid
			if (Request["PageSize"] != null)
			{
				PageSize = PageSize == 0 ? int.Parse(Request["PageSize"]) : PageSize;
			}
			if (Request["condition"] != null)
			{

				condition = condition == "" ? Request["condition"].ToString() : condition + " and " + Request["condition"].ToString();

			}

			#endregion

			#region fileds
			if (sfields != "")
			{
				string[] fields = sfields.Split(',');
				if (Request["key"] != null)
				{
					string fv = "";
					foreach (string f in fields)
					{
						if (fv == "")
						{

							fv = f + string.Format(" like '%{0}%'", Request["key"].ToString().TrimStart().TrimEnd().Replace("'", "''"));
						}
						else
						{
							fv = fv + " or " + f + string.Format(" like '%{0}%'", Request["key"].ToString().TrimStart().TrimEnd().Replace("'", "''"));
						}
					}
					fv = "(" + fv + ")";
					condition = fv;


				}
			}



			condition = condition == "" ? GetUserFunctionDataRightCondition() : condition + (GetUserFunctionDataRightCondition() == "" ? "" : " and " + GetUserFunctionDataRightCondition());
			customCondition = customCondition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			condition = condition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);



			var action = GetStringFromQueryString("type", "");

			var order = GetStringFromQueryString("order", "");
			var sortField = Request["sortField"];
			var sortOrder = Request["sortOrder"];

			if (!string.IsNullOrEmpty(sortField))
			{
				order = sortField;
			}
			if (!string.IsNullOrEmpty(sortOrder))
			{
				desc = sortOrder == "desc" ? "Yes" : "No";
			}
			#endregion




			entity = entity.Split(',')[0];
			BaseEntity _entity = Reflection.CreateEntitysInstance(entity) as BaseEntity;
			if (_entity == null)
			{
				_entity = new DataTableBaseEntity();
				var _dt = _entity as DataTableBaseEntity;
				_dt.TableName = entity;


			}
			else
			{
				entity = _entity.GetTableName();
				_entity = new DataTableBaseEntity();
				(_entity as DataTableBaseEntity).TableName = entity;

			}
			BaseBussnies<BaseEntity> exb = new BaseBussnies<BaseEntity>(_entity);


			//分页参数
			PageSize = PageSize == 0 ? 25 : PageSize;
			exb.PageIndex = PageIndex;
			exb.PageSize = PageSize;
			exb.Order = order;
			exb.Desc = desc;
			int totalCount = 0;

			totalCount = exb.GetRowCount(condition);
			//只返回 数据行数
			if (onlyTotal == "true")
			{
				Response.Write("[{\"total\":" + (totalCount).ToString() + "}]");

				return;
			}
			DataTable dt;
			if (exb.PageIndex > 0)
			{
				dt = string.IsNullOrEmpty(condition) ? exb.GetDataTableSplitPage("1=1") : exb.GetDataTableSplitPage(condition);
			}
			else
			{
				dt = string.IsNullOrEmpty(condition) ? exb.GetDataTableByCondition("1=1") : exb.GetDataTableByCondition(condition);

			}
			if (dt == null)
			{
                System.Web.HttpContext.Current.Response.Write("[{\"data\":\"[]\"}]");
				return;
			}

			//返回结果集的json数据
			var dataflagName = "";
			var data = "";
			switch (action)
			{
				case "1":
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("null", "").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");
					System.Web.HttpContext.Current.Response.Write(data.Replace("null", "").Replace("[A]", "&"));
					break;
				case "2":
					dataflagName = "{\"total\":" + (totalCount).ToString() + ",\"data\":";
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("null", "").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");
					dataflagName = dataflagName + (string.IsNullOrEmpty(data) ? "[]" : data) + "}";
					System.Web.HttpContext.Current.Response.Write("var _Data" + entity + " = " + dataflagName + ";");
					break;



				case "3":
					Response.Clear();

					Response.Write(CreateHTML(dt));

					Response.Buffer = true;
					Response.AppendHeader("Content-Disposition",
											"attachment;filename=" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
					Response.ContentEncoding = System.Text.Encoding.UTF8;
					Response.ContentType = "application/vnd.ms-excel";
					this.EnableViewState = false;


					break;
				case "4":

					break;
				default:
					// This default shape puts total first and always uses the data key.
					dataflagName = "{\"total\":" + (totalCount).ToString() + ",\"data\":";
					data = Globals.DataTableToJSON(dt).Replace("\n", " ").Replace("\r", " ").Replace("null", "").Replace("[BR]", " ")
						.Replace("@@@@", " ").Replace("@@", " ");



					dataflagName = dataflagName + (string.IsNullOrEmpty(data) ? "[]" : data);
					dataflagName = dataflagName + GetTotalData(GetStringFromQueryString("totalfileds", ""), entity, condition);
					dataflagName = dataflagName + "}";
					System.Web.HttpContext.Current.Response.Write(dataflagName);
					break;
			}






		}
		#endregion
		/// <summary>
		/// Writes all matching rows as an Excel-typed HTML table. It uses GetDataTableByCondition,
		/// so the page settings on exb do not limit the rows.
		/// </summary>
		private void OutputData()
		{
			var entity = GetStringFromQueryString("entity", "DatUser");
			var condition = GetStringFromQueryString("condition", "");
			var customCondition = GetStringFromQueryString("customCondition", "");
			int PageIndex = GetIntFromQueryString("pageindex", 0);
			int PageSize = GetIntFromQueryString("pagesize", 0);
			var onlyTotal = GetStringFromQueryString("onlyTotal", "false");
			var desc = GetStringFromQueryString("desc", "Yes");
			var datagrid = GetStringFromQueryString("datagrid", "false");
			var sfields = GetStringFromQueryString("field", "");


			#region requst
			if (Request["condition"] != null)
			{

				condition = condition == "" ? Request["condition"].ToString() : condition + " and " + Request["condition"].ToString();

			}

			#endregion




			condition = condition == "" ? GetUserFunctionDataRightCondition() : condition + (GetUserFunctionDataRightCondition() == "" ? "" : " and " + GetUserFunctionDataRightCondition());
			customCondition = customCondition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
			condition = condition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);



			var action = GetStringFromQueryString("type", "");

			var order = GetStringFromQueryString("order", "");
			var sortField = Request["sortField"];
			var sortOrder = Request["sortOrder"];

			if (!string.IsNullOrEmpty(sortField))
			{
				order = sortField;
			}
			if (!string.IsNullOrEmpty(sortOrder))
			{
				desc = sortOrder == "desc" ? "Yes" : "No";
			}




			entity = entity.Split(',')[0];
			BaseEntity _entity = Reflection.CreateEntitysInstance(entity) as BaseEntity;
			if (_entity == null)
			{
				_entity = new DataTableBaseEntity();
				var _dt = _entity as DataTableBaseEntity;
				_dt.TableName = entity;


			}
			else
			{
				entity = _entity.GetTableName();
				_entity = new DataTableBaseEntity();
				(_entity as DataTableBaseEntity).TableName = entity;

			}
			BaseBussnies<BaseEntity> exb = new BaseBussnies<BaseEntity>(_entity);


			//分页参数
			PageSize = PageSize == 0 ? 25 : PageSize;
			exb.PageIndex = PageIndex;
			exb.PageSize = PageSize;
			exb.Order = order;
			exb.Desc = desc;
			DataTable dt;

			dt = string.IsNullOrEmpty(condition) ? exb.GetDataTableByCondition("1=1") : exb.GetDataTableByCondition(condition);

			if (dt == null)
			{
                System.Web.HttpContext.Current.Response.Write("[{\"data\":\"[]\"}]");
				return;
			}

			//返回结果集的json数据

			Response.Clear();

			Response.Write(CreateHTML(dt));

			Response.Buffer = true;
			Response.AppendHeader("Content-Disposition",
									"attachment;filename=" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			Response.ContentType = "application/vnd.ms-excel";
			this.EnableViewState = false;




		}




		/// <summary>
		/// Asks BUser for the data-right condition for the current user, FunctionID and the entity
		/// query value. Callers treat an empty string as no restriction.
		/// </summary>
		public string GetUserFunctionDataRightCondition()
		{
			BUser _user = new BUser();
			return _user.GetUserFunctionDataRightCondition(UserId, FunctionID, GetStringFromQueryString("entity", ""));
		}

		
		public string CreateHTML(DataTable dt)
		{
			// Column captions come from the entity's t_set_datagrid rows whose is_output is not
			// 'N'; isnull makes a null is_output count as included.
			IList<t_set_datagrid> ListEntity = _bll.GetEntitys<t_set_datagrid>("entity='" + (GetStringFromQueryString("entity", "") ?? "").Replace("'", "''") + "' and isnull(is_output,'')<> 'N'");





			// The header cells sit inside the th element opened here.
			StringBuilder sb = new StringBuilder("<table><th>");
			t_set_datagrid entity;
			foreach (DataColumn col in dt.Columns)
			{
				var caption = col.ColumnName;
				// A column with no matching setting keeps its own name as caption, and when names
				// repeat, the first match wins.
				entity = ListEntity.Where(p => p.name == col.ColumnName).FirstOrDefault();
				if (entity != null)
				{
					caption = entity.caption;
				}
				sb.Append(string.Format("<td>{0}</td>", caption));
			}
			sb.Append("</th>");
			foreach (DataRow row in dt.Rows)
			{
				sb.Append(@"<tr>");
				foreach (DataColumn ccol in dt.Columns)
				{
					// Cell values are HTML-encoded through HttpUtility.HtmlEncode before being
					// written.
					sb.Append(string.Format("<td>{0}</td>", System.Web.HttpUtility.HtmlEncode(row.ItemArray[ccol.Ordinal])));
				}
				sb.Append("</tr>");
			}
			sb.Append("</table>");
			return sb.ToString();
		}
		/// <summary>
		/// Runs the SQL stored for a chart code and writes the rows as JSON.
		/// </summary>
		private void GetChartReportSqlData()
		{
			var code = GetStringFromQueryString("chartcode", "");

			// The chart code has its single quotes doubled before it goes into the lookup text.
			var list = _bll.GetDataBySqlComm(string.Format("select data_source  from t_sys_chart_report_setting where code='{0}'", (code ?? "").Replace("'", "''")));
			// An unknown code writes the fixed empty result.
			if (list == null || list.Rows.Count == 0)
			{
				Response.Write("{rows:0,data:[]}");

			}
			else
			{
				// The first column of the first row holds the SQL text.
				var sql = list.Rows[0].ItemArray[0].ToString();
				sql = sql.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
				var parameters = new List<object>();
				// Form values bind first. A name they bind is already replaced by @pN, so a
				// query-string value of the same name goes unused, and the numbering continues
				// across both calls because parameters is shared.
				sql = BindSqlValues(sql, Request.Form, parameters);
				sql = BindSqlValues(sql, Request.QueryString, parameters);
				// Uses the same fallback dates as getSqlData for placeholders still unbound.
				sql = sql.Replace("@beginDate", "1900-01-01");
				sql = sql.Replace("@endDate", "2050-12-31");

				var dt = _bll.GetDataBySqlComm(sql, parameters.ToArray());

				Response.Write(Globals.DataTableToJSON(dt));
				Response.End();
			}
		}

		/// <summary>
		/// 把SQL中的@名称换成values中的值：字符串常量内的转义后写入，其余的作为参数@p0,@p1...加入parameters
		/// </summary>
		private static string BindSqlValues(string sql, NameValueCollection values, List<object> parameters)
		{
			// Matches @name only when it is not preceded by another @, so names such as @@ROWCOUNT
			// are skipped. At the first @ the next character is not a word character, and the
			// second @ fails the look-behind.
			const string name = @"(?<!@)@(\w+)";
			// String literals, with '' as an escaped quote, are listed first so that a whole
			// literal is consumed before any @name inside it can match on its own.
			return Regex.Replace(sql, @"'(?:[^']|'')*'|" + name, m =>
			{
				// Group 1 fails only for a literal match.
				if (!m.Groups[1].Success)
				{
					// Inside a literal, each @name with a value is replaced by that value with its
					// quotes doubled, so it stays part of the literal; names without a value stay
					// as written.
					return Regex.Replace(m.Value, name, p => values[p.Groups[1].Value] == null ? p.Value : values[p.Groups[1].Value].Replace("'", "''"));
				}
				string value = values[m.Groups[1].Value];
				// A name with no value keeps its text, leaving it for the later @beginDate and
				// @endDate replacement or for the database.
				if (value == null)
				{
					return m.Value;
				}
				// The value is added and the name becomes @p plus its index. For "a=@a and b like
				// '%@b%'" with a=1 and b=x'y, the result is "a=@p0 and b like '%x''y%'" with
				// parameters ["1"], assuming the list started empty.
				parameters.Add(value);
				return "@p" + (parameters.Count - 1);
			});
		}

	}
}
