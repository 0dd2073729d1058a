/*
 * Base page for edit screens, adding request helpers and entity creation on top of BasePage.
 * OnInit looks up the t_set_entity row for EntityName before base initialization and keeps its
 * edit_self_script for the page. The other members read query, form and path values, find the
 * HtmlForm control, and create an entity by name through Reflection. Creation failures are
 * swallowed, so CurrEntity keeps its previous value.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using JALDERO.Common;
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;

namespace JALDERO.Web.BackEnd
{
    public class EditPage : JALDERO.Web.BackEnd.BasePage
    {
        private string _edit_self_script = "";
        public string Edit_self_script
        {
            get { return _edit_self_script; }
            set { _edit_self_script = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            // The table_name filter uses EntityName with quotes doubled, or an empty name when
            // EntityName is null.
            IList<t_set_entity> lst = _bll.GetEntitys<t_set_entity>("table_name='" + (EntityName ?? "").Replace("'", "''") + "'");
            // Only the first match is used; a null list leaves the script empty.
            t_set_entity ent = (lst == null) ? null : lst[0];
            if (ent != null)
            {
                Edit_self_script = ent.edit_self_script;
            }

            // base.OnInit runs after the lookup, so Edit_self_script is already set during base
            // initialization.
            base.OnInit(e);      
        }
        
        #region 获取编辑EntityID
        /// <summary>
        /// 获取编辑EntityID
        /// </summary>
        public string EditEntityID
        {
            get
            {
                return GetStringFromQueryString("EntityID", "");
            }
        }       
        #endregion
        #region 实体方法        
        /// <summary>
        /// 当前实体
        /// </summary>
        private BaseEntity CurrentEntity = null;

        /// <summary>
        /// 当前实体
        /// </summary>
        public BaseEntity CurrEntity { get { return CurrentEntity; } set { CurrentEntity = value; } }
        
        /// <summary>
        /// 创建实体实例
        /// </summary>
        public void CreateEntitysInstance()
        {
            // Failures are ignored here; the overload also catches creation errors.
            try
            {
                CreateEntitysInstance(EntityName);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 实例化当前实体实例
        /// </summary>
        public void CreateEntitysInstance(string EntityName)
        {
            // If Reflection throws, CurrEntity keeps its previous value. A result that is not a
            // BaseEntity becomes null through the as cast.
            try
            {
                CurrEntity = Reflection.CreateEntitysInstance(EntityName) as BaseEntity;
            }
            catch (Exception)
            {                
                return;
            }
        }
        #endregion     
        #region 表单
        /// <summary>
        /// 获取表单HtmlForm对象
        /// </summary>
        /// <returns></returns>
        public HtmlForm GetFormOjbect()
        {
            return GetFormOjbect("Form1");
        }
        
        /// <summary>
        /// 获取表单HtmlForm对象
        /// </summary>
        /// <param name="FormName">控件名称</param>
        /// <returns></returns>
        public HtmlForm GetFormOjbect(string FormName)
        {
            // Any control found under that name that is not an HtmlForm yields null.
            Control FormCtl = this.Page.FindControl(FormName);

            if (FormCtl is HtmlForm)
            {
               return (HtmlForm)FormCtl;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region 获取页面的Url
        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <returns></returns>
        public string GetPageFilePath()
        {
            // Takes the segment after the last slash, and RawUrl keeps the query, e.g.
            // /a/Edit.aspx?id=1 gives Edit.aspx?id=1.
            string[] FullName = Request.RawUrl.Split('/');
            return FullName[FullName.Length - 1];
        }

        /// <summary>
        /// 获取客户端IP
        /// </summary>
        /// <returns></returns>
        public string GetClietIp()
        {
             return Request.UserHostAddress;               
        }       

        /// <summary>
        /// 获取页面URL(外网)
        /// </summary>
        /// <returns></returns>
        public string GetPageUrl1(string AspxfileName)
        {
            // TrimEnd prevents a double slash at the root, e.g. / gives /Edit.aspx and /app gives
            // /app/Edit.aspx.
            string ret = Request.ApplicationPath.TrimEnd('/');
            ret += "/" + AspxfileName;

            return ret;
        }

        /// <summary>
        /// 获取页面路径
        /// </summary>
        /// <returns></returns>
        public string GetPagePath()
        {            
            return Request.Path;          
        }

         /// <summary>
        /// 获取网址的参数
        /// </summary>
        /// <param name="Query">参数名</param>
        /// <returns></returns>
        public string GetQueryString(string Query)
        {
            try
            {
                // A missing key makes ToString fail on null, and the catch turns that into an
                // empty string.
                return Request.QueryString[Query].ToString();
            }
            catch (Exception)
            {
                return string.Empty;               
            }            
        }
        /// <summary>
        /// 获取目录
        /// </summary>
        /// <returns></returns>
        public string GetCatalog()
        {
            // Returns the folder just above the page, e.g. Sys for /BackEnd/Sys/Edit.aspx.
            string[] PagePath= GetPagePath().Split('/');
             return  PagePath[PagePath.Length-2];         
        }        
        #endregion
        #region 获取控件的值
        /// <summary>
        /// 按名称取Form中的值
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public string GetContrlValueByName(string  Name)
        {
            // Missing form fields give an empty string; present values are trimmed.
            return (Request.Form[Name] ?? "").Trim();
        }
        #endregion
    }
}
