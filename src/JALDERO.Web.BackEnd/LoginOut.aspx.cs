/*
 * Logout page: on load it ends forms authentication, clears the user, site and verification-code
 * session entries, disables caching, then redirects the browser.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using JALDERO.Bussiness;
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.Bussiness.Sys;
using JALDERO.Common;
using System.Web.Security;

namespace JALDERO.Web.BackEnd
{
    public class LoginOut : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // 登出FormsAuthentication
            FormsAuthentication.SignOut();
            // Session 记录
            Session["User"] = null;
            // Clearing these keys rather than abandoning the session keeps other session data
            // intact.
            Session["IsOutSite"] = null;
            Session["vcode"] = null;
            //离开当前页面后自动刷新，保证不再保留浏览器记录
            Response.Buffer = true;
            // No-store stops the browser keeping the logged-in page for Back navigation.
            Response.Cache.SetNoStore();
            Response.Cache.SetNoServerCaching();
            // Without a returnURL query value this falls back to Login.aspx.
            var returnUrl = GetStringFromQueryString("returnURL", "Login.aspx");
            Response.Redirect(returnUrl);
        }
    }
}
