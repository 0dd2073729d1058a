/*
 * Serves entity rows as JSON for a back-end page, choosing one of three paths from query-string
 * flags: a bare row count, a cache warm-up, or a data request. _GetData builds a filter by putting
 * the current user's id and name into the condition strings and joining them with " and ". It then
 * either counts rows through GetTotal or fetches them through GetData and formats them with
 * GetListJson. SetCache and RefreshCache store up to 20 pages of JSON for each entity and user,
 * plus a condition key holding "condition|pagesize|order". A data request serves a cached page
 * only when that key equals its own filter, page size and order, so a warm-up call has to come
 * before any cached read.
 */
using System;
using System.Collections.Generic;
using System.Web;
using JALDERO.Common;
using JALDERO.DAL;
using System.Data;
using JALDERO.Bussiness;
using JALDERO.DBModule;


namespace JALDERO.Web.BackEnd
{
    public partial class JSONList : BasePage
    {
        /// <summary>
        /// Paging fields; _GetData overwrites both from the query string, so these initial values
        /// only hold until then.
        /// </summary>
        int iPageIndex = 0, iPageSize = 25;
        protected void Page_Load(object sender, EventArgs e)
        {
            // The action parameter selects the handler; empty and unrecognised values both go to
            // _GetData, while GetUserRight writes nothing.
            string actiontype = GetStringFromQueryString("action", "");
            switch (actiontype)
            {
                case "":
                    {
                        _GetData();
                        break;
                    }
                case "GetUserRight":
                    {
                        break;
                    }
                default:
                    _GetData();
                    break;
            }
        }

        private void _GetData()
        {
            // Without a user id an empty JSON array is written, so the client still receives
            // parseable JSON.
            if (UserId == null)
            {
                Response.Write("[]");
            }
            else
            {

                string entity = GetStringFromQueryString("entity", "");
                string condition = GetStringFromQueryString("condition", "");
                string customCondition = GetStringFromQueryString("customCondition", "");
                iPageIndex = GetIntFromQueryString("pageindex", 0);
                iPageSize =GetIntFromQueryString("pagesize",25);
                
                string onlyTotal = GetStringFromQueryString("onlyTotal", "false");
                string desc = GetStringFromQueryString("desc", "false");
                string setcache = GetStringFromQueryString("setcache", "false");
                string IsRefreshCache = GetStringFromQueryString("IsRefreshCache", "false");
                // The @UserID and @UserName placeholders are replaced in both filter fragments
                // before they are combined; e.g. condition "Owner=@UserID" with UserId 7 becomes
                // "Owner=7".
                customCondition = customCondition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);
                condition = condition.Replace("@UserID", UserId.ToString()).Replace("@UserName", UserName);

                // For this view the incoming condition is moved into customCondition, so the joins
                // below append it after any role condition instead of putting it first.
                if (entity == "V_HF_TaskInstanceView" && condition != "")
                {
                    customCondition = condition;
                    condition = "";
                }
                // Joins condition, role condition and custom condition with " and ", skipping
                // empty parts; e.g. condition "A=1", role "", custom "B=2" gives "A=1 and B=2".
                // getRoleCondition returns empty, so this first join leaves condition unchanged.
                condition = (condition == "") ? getRoleCondition() : condition + (getRoleCondition() == "" ? "" : " and " + getRoleCondition());
                condition = (condition == "") ? customCondition : (condition + (customCondition == "" ? "" : " and " + customCondition));

                // A trailing "and " or "or " left by a client fragment is cut off so the filter
                // does not end in a dangling operator; e.g. "A=1 and " becomes "A=1 ".
                if (condition.EndsWith("and "))
                {
                    condition = condition.Substring(0, condition.Length - 4);
                }
                else if (condition.EndsWith("or "))
                {
                    condition = condition.Substring(0, condition.Length - 3);
                }

                
                string type = GetStringFromQueryString("type", "");
                string order = GetStringFromQueryString("order", "");


                // Only the first name of a comma-separated entity list is used.
                entity = entity.Split(',')[0];


                DataTable dt = null;
                int totalrecord = 0;


                // onlyTotal writes just the count as an array holding one object, e.g.
                // [{"total":42}].
                if (onlyTotal == "true")
                {

                    if (EntityName == "V_HF_TaskInstanceView")
                    {
                        totalrecord = 0;
                    }
                    else
                    {
                        totalrecord = GetTotal(entity, condition);
                    }
                    Response.Write("[{\"total\":" + totalrecord.ToString() + "}]");
                }
                else if (setcache == "true")
                {
                    // setcache fills or rebuilds the per-user page cache and writes no response
                    // body; IsRefreshCache chooses between SetCache and RefreshCache.
                    totalrecord = GetTotal(entity, condition);
                    if (IsRefreshCache == "false")
                    {
                        SetCache(entity, condition, totalrecord, iPageSize, order);
                    }
                    else
                    {
                        RefreshCache(entity, condition, totalrecord, iPageSize, order);
                    }
                }
                else
                {
                    // A cached page is served only when the stored key matches this request's
                    // filter, page size and order and that page is present. SetCache and
                    // RefreshCache store pages from 1 upward, so a page 0 request goes to the
                    // database.
                    if (GetCondtionCache(entity) == condition + "|" + iPageSize + "|" + order && !string.IsNullOrEmpty(GetDataCache(entity, iPageIndex)))
                    {
                        HttpContext.Current.Response.Write(GetDataCache(entity, iPageIndex));
                    }
                    else
                    {
                        // Only paged requests are counted; for page 0 totalrecord stays 0 and
                        // GetListJson reports the returned list's length instead.
                        if (iPageIndex > 0)
                        {
                            totalrecord = GetTotal(entity, condition);
                        }
                        IList<BaseEntity> list = GetData(entity, iPageIndex, iPageSize, order, condition);

                        // A null list yields an object with a total and an empty data array.
                        if (list == null && (dt == null || dt.Rows.Count == 0))
                        {
                            HttpContext.Current.Response.Write("{\"total\":" + totalrecord.ToString() + ",\"data\":[]}");
                        }
                        else if (type == "1")//kendo的chats必须返回[{json}],因为js返回为数组
                        {
                            // The chart format writes the serialized rows inside square brackets
                            // with no total; null values become empty strings and [A] becomes &.
                            string strBuilder = string.Empty;

                            if (dt != null)
                            {
                                strBuilder = Globals.DataTableToJSON(dt);
                            }
                            else
                            {
                                strBuilder = list.ToJSON();
                            }
                            // Marker tokens are rewritten after serialization: line breaks, [BR]
                            // and @@@@ become spaces, [@@] becomes a backslash, and null values
                            // become empty strings.
                            strBuilder = strBuilder.Replace("\\", "\\").Replace("\n", " ").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ").Replace("@@@@", " ").Replace("[@@]", "\\");
                            HttpContext.Current.Response.Write("[" + strBuilder.Replace("\":null", "\":\"\"").Replace("[A]", "&") + "]");
                        }
                        else
                        {
                            string strBuilder = string.Empty;
                            if (dt != null)
                            {
                                strBuilder = Globals.DataTableToJSON(dt);

                                string strB = "{\"total\":" + totalrecord + ",\"data\":[";
                                strBuilder = strBuilder.Replace("\n", " ").Replace("\\", "\\").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ").Replace("@@@@", " ").Replace("[@@]", "\\");
                                strB = strB + strBuilder + "]}";
                                HttpContext.Current.Response.Write(strB);
                            }
                            else
                            {
                                // The default format is {"total":n,"rows":[...]}, built by
                                // GetListJson.
                                HttpContext.Current.Response.Write(GetListJson(list, totalrecord));
                            }
                        }
                    }
                }
            }

        }
        //返回JSON对象
        public string GetListJson(IList<BaseEntity> list, int totalrecord)
        {
            // When totalrecord is 0 the list's own count is reported; e.g. 12 rows from an unpaged
            // query give total 12.
            string strB = "{\"total\":" + (totalrecord == 0 ? list.Count : totalrecord) + ",\"rows\":[";
            string strBuilder = list.ToJSON().Replace("\n", " ").Replace("\\", "\\").Replace("\r", " ").Replace("\":null", "\":\"\"").Replace("[BR]", " ").Replace("@@@@", " ").Replace("[@@]", "\\");
            strB = strB + strBuilder + "]}";
            return strB;
        }

        //GETDATA
        public IList<BaseEntity> GetData(string strEntity, int iPageIndex, int iPageSize, string strOrder, string strCondition)
        {
            // The entity type is created by name through reflection and assigned to the shared
            // _bll, so each call reconfigures that object; the sort is always descending.
            BaseEntity entity = Reflection.CreateEntitysInstance(strEntity) as BaseEntity;
            _bll.entity = entity;

            BaseBussnies bll = this._bll;
            bll.PageIndex = iPageIndex;
            // A page size of 0 falls back to 25.
            bll.PageSize = iPageSize ==0?25:iPageSize;
            bll.Order = strOrder;
            bll.Desc = "Yes";

            // Page index 0 means an unpaged query over every matching row, and a positive index
            // uses split-page retrieval. An empty condition becomes "1=1" so the query always has
            // a filter.
            if (bll.PageIndex == 0)
            {
                return string.IsNullOrEmpty(strCondition) ? bll.GetEntitysByCondition("1=1") : bll.GetEntitysByCondition(strCondition);
            }
            else
            {
                return string.IsNullOrEmpty(strCondition) ? bll.GetEntitysSplitPage("1=1") : bll.GetEntitysSplitPage(strCondition);
            }
        }

        public int GetTotal(string strEntity, string strCondition)
        {
            // Counting uses a new BaseBussnies for the entity rather than the shared _bll, leaving
            // the paging settings from GetData alone.
            BaseEntity entity = Reflection.CreateEntitysInstance(strEntity) as BaseEntity;
            BaseBussnies<BaseEntity> bll = new BaseBussnies<BaseEntity>(entity);
            return bll.GetRowCount(strCondition);
        }

        public string getRoleCondition()
        {
            // Returns no role filter, so the role join in _GetData adds nothing.
            return "";
        }

        /// <summary>
        /// 进页面缓存，前20页
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="condition"></param>
        /// <param name="total"></param>
        /// <param name="pagesize"></param>
        /// <param name="strOrder"></param>
        public void SetCache(string entity, string condition, int total, int pagesize, string strOrder)
        {
            // The condition key stores "condition|pagesize|order" for 20 minutes (20*60 seconds),
            // the exact string _GetData compares against.
            WebCache.Insert(entity + "_" + UserName + "_Condition", condition + "|" + pagesize + "|" + strOrder, 20 * 60);
            // The page count is total/pagesize+1, capped at 20; e.g. total 130 with pagesize 25
            // gives 6 pages, numbered 1 to 6.
            int iPage = total / pagesize + 1;
            iPage = iPage > 20 ? 20 : iPage;
            for (int i = 1; i < iPage + 1; i++)
            {
                var tmplist = GetData(entity, i, pagesize, strOrder, condition);

                // Each page's JSON is stored under entity_UserName_page with the full total, in
                // the same format GetListJson gives uncached requests.
                WebCache.Insert(entity + "_" + UserName + "_" + i, GetListJson(tmplist, total), 20 * 60);
            }
        }
        /// <summary>
        /// 取数据
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="pageindex"></param>
        /// <returns></returns>
        public string GetDataCache(string entity, int pageindex)
        {
            // The as cast yields null for a non-string entry; _GetData treats null or empty as a
            // cache miss.
            return WebCache.Get(entity + "_" + UserName + "_" + pageindex) as string;
        }

        /// <summary>
        /// 取被缓存的条件(含每页行数与排序)
        /// </summary>
        /// <returns></returns>
        public string GetCondtionCache(string entity)
        {
            // Uses the same key format SetCache writes; _GetData compares the result verbatim with
            // the current request's key.
            return WebCache.Get(entity + "_" + UserName + "_Condition") as string;
        }

        /// <summary>
        /// 更新缓存，同一个实体条件不会变
        /// 刷新缓存
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="condition"></param>
        /// <param name="total"></param>
        /// <param name="pagesize"></param>
        /// <param name="strOrder"></param>
        public void RefreshCache(string entity, string condition, int total, int pagesize, string strOrder)
        {
            // Recomputes the page count from the new total, removes the condition key and pages 1
            // to that count, then writes them again the same way SetCache does.
            int iPage = total / pagesize + 1;
            iPage = iPage > 20 ? 20 : iPage;
            WebCache.Remove(entity + "_" + UserName + "_Condition");
            for (int i = 1; i < iPage + 1; i++)
            {
                WebCache.Remove(entity + "_" + UserName + "_" + i);
            }

            WebCache.Insert(entity + "_" + UserName + "_Condition", condition + "|" + pagesize + "|" + strOrder, 20 * 60);
            for (int i = 1; i < iPage + 1; i++)
            {
                var tmplist = GetData(entity, i, pagesize, strOrder, condition);
                WebCache.Insert(entity + "_" + UserName + "_" + i, GetListJson(tmplist, total), 20 * 60);
            }
        }
    }
}
