/*
 * Answers login requests with a plain-text body: for action=login the posted username and password
 * are checked against the stored user, each outcome is logged with the client IP, and the body is
 * "1" on success or a message otherwise.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using JALDERO.Bussiness;
using JALDERO.DBModule;
using JALDERO.Common;
using JALDERO.DBModule.Sys;
using JALDERO.Bussiness.Sys;
using System.Web.Security;

namespace JALDERO.Web.BackEnd
{
    public class LoginPage : BasePage
    {
        public void Login(string username, string password)
        {
            // Relies on Page_Load having set _bll to a BUser; otherwise the cast yields null.
            var userBll = _bll as BUser;
            var suser = userBll.GetDatUserByName(username);
            //1.判断登录名是否存在.
            if (suser == null)
            {
                userBll.WriteLoginLog(username, IP, "该用户不存在!");
                Response.Write("该用户不存在");
                // Response.End stops the request here, so the checks below never see a null user.
                Response.End();
            }
            //2.判断帐号是否有限期;
            if (suser.expire_date != null && suser.expire_date < DateTime.Now && suser.expire_date != DateTime.Parse("1900-01-01"))
            {
                userBll.WriteLoginLog(username, IP, "该用户己经失效!");
                Response.Write("该用户己经失效!");
                return;
            }
            //3.判断口令是否有效
            bool rs = password.VerifyMd5Hash(suser.password);
            if (rs)
            {
                userBll.WriteLoginLog(username, IP, "login成功!");
                // Stored under the "User" key that BasePage.User reads; the persistent auth cookie
                // makes IsAuthenticated true on later requests.
                SessionHelper.SetSession("User", suser);
                System.Web.Security.FormsAuthentication.SetAuthCookie(suser.username, true);
                Response.Write("1");
            }
            else
            {
                userBll.WriteLoginLog(username, IP, "用户密码错误，请重新输入!");
                Response.Write("用户密码错误，请重新输入!");
            }
            Response.End();
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // Must run before Login, which casts _bll to BUser.
            _bll = new BUser();
            var action = GetStringFromQueryString("action", "");
            if (action == "login")
            {
                var username = Request["username"];
                var password = Request["password"];
                Login(username, password);
                Response.End();
            }

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

    }
}
