/*
 * Serves as the shared base for back-end pages. It reads query-string values through typed
 * accessors that fall back to a default, and exposes the request context, client IP, forms-auth
 * identity and the logged-in SysUser kept in session under "User". The entity name, id and edit
 * target all come from the query string, and each read works on a fresh copy of it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using JALDERO.Bussiness;
using JALDERO.Bussiness.Sys;
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using System.Security.Cryptography;
using JALDERO.Common;
using System.IO;

namespace JALDERO.Web.BackEnd
{
    public class BasePage : System.Web.UI.Page
    {
        private NameValueCollection _queryString;

        /// <summary>
        /// Business object for derived pages; a subclass such as LoginPage replaces it with the
        /// concrete type it later casts back to.
        /// </summary>
        protected BaseBussnies _bll = new BaseBussnies();

        /// <summary>
        /// 当前请求上下文
        /// </summary>
        public HttpContext FLContext
        {
            get { return HttpContext.Current; }
        }

        /// <summary>
        /// 客户端IP
        /// </summary>
        public string IP
        {
            get { return Request.UserHostAddress; }
        }

        public virtual string EntityName
        {
            get { return GetStringFromQueryString("entity", ""); }
        }

        public virtual string EditEntity
        {
            get
            {
                var _editEntity = GetStringFromQueryString("editentity", "");
                if (_editEntity != "")
                {
                    return _editEntity;
                }
                // An explicit editentity parameter wins; otherwise every "V_" or "v_" is removed
                // from the entity name, so entity=V_Order gives Order.
                return EntityName.Replace("V_", "").Replace("v_", "");

            }
        }

        public virtual string EntityId
        {
            get { return GetStringFromQueryString("entityid", ""); }
        }


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _queryString = GetQueryString();
        }

        /// <summary>
        /// 获取当前环境上下文
        /// </summary>
        public HttpContext FLWebContext
        {
            get { return System.Web.HttpContext.Current; }
        }

        /// <summary>
        /// 加载页面内容，此方法用在类似PopMenu的页面Render方法中显示方法中
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public string LoadPageString(string filePath)
        {
            var writer = new System.IO.StringWriter();
            // Server.Execute runs the page at filePath inside the current request and writes its
            // rendered output into writer instead of the response, so the caller gets the markup
            // as a string.
            FLWebContext.Server.Execute(filePath, writer);
            return writer.GetStringBuilder().ToString();
        }

        /// <summary>
        /// True is User is Authenticated
        /// </summary>
        public bool IsAuthenticated
        {
            // Check to see if the current HttpContext User is Authenticated.
            get
            {
                return HttpContext.Current.User.Identity.IsAuthenticated;
            }
        }

        /// <summary>
        /// 当前登录名
        /// </summary>
        public string UserName
        {
            get
            {
                return HttpContext.Current.User.Identity.Name;
            }
        }


        public Guid? UserId
        {
            get
            {
                // Null when the session holds no SysUser under "User", for example before login.
                return User != null ? (Guid?)User.id : null;
            }
        }

        public Guid? FunctionID
        {
            get
            {
                // The Guid result converts implicitly, so this is never null; a missing or invalid
                // functionid gives Guid.Empty.
                return GetGuidFromQueryString("functionid");
            }
        }


        public JALDERO.DBModule.Sys.SysUser User
        {
            get
            {
                return Session["User"] as JALDERO.DBModule.Sys.SysUser;
            }
        }

        public bool IsExistRight()
        {
            return false;
        }

        public void CreateToolBar()
        {


        }


        public string GetDefCondition()
        {
            return "1=1";
        }

        public NameValueCollection GetQueryString()
        {
            // Copies the request's read-only collection into a new writable one; QueryString calls
            // this on every access.
            return new NameValueCollection(System.Web.HttpContext.Current.Request.QueryString);
        }

        public NameValueCollection QueryString
        {
            get
            {
                return GetQueryString();
            }
        }

        /// <summary>
        /// 获取Guid
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Guid GetGuidFromQueryString(string key)
        {
            var id = Guid.Empty;
            var s = QueryString[key];
            if (s == null) return id;
            try
            {
                // Text from a '#' at index 1 or later is cut, so "value#top" parses only "value";
                // a leading '#' stays, parsing then fails and Guid.Empty is returned.
                if (s.IndexOf("#") > 0) s = s.Substring(0, s.IndexOf("#"));
                id = new Guid(s);
            }
            catch { }
            return id;
        }

        public int GetIntFromQueryString(string key, int defaultValue)
        {
            var s = QueryString[key];
            if (s == null) return defaultValue;
            try
            {
                if (s.IndexOf("#") > 0) s = s.Substring(0, s.IndexOf("#"));
                // Same '#' trimming as the Guid reader; a non-numeric or out-of-range value is
                // swallowed and the default returned, so "abc" with default 5 gives 5.
                defaultValue = Convert.ToInt32(s);
            }
            catch { }
            return defaultValue;
        }


        public string GetStringFromQueryString(string key, string defaultValue)
        {
            var s = QueryString[key];
            // Only a missing key falls back; an empty value such as entity= returns an empty
            // string.
            if (s == null) return defaultValue;
            else return s;
        }
    }
}
