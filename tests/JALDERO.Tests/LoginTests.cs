/*
 * Exercises the site's login and logout pages over HTTP on the shared running site, using
 * SiteFixture clients that each keep their own cookies.
 */
using System.Net;
using Xunit;

namespace JALDERO.Tests
{
    [Collection("site")]
    public class LoginTests
    {
        readonly SiteFixture _site;

        public LoginTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void LoginSetsTheUserAndWritesTheLog()
        {
            var client = _site.Client();
            // A client that never logged in gets "[]" from the list URL that returns a paged
            // object to the logged-in client, so the pair shows that the login is kept in the
            // session.
            Assert.Equal("[]", SiteFixture.Get(_site.Client(false), "JSONList.aspx?entity=t_sys_function"));
            Assert.StartsWith("{\"total\"", SiteFixture.Get(client, "JSONList.aspx?entity=t_sys_function"));
            // The login that Client() made must have left a row in the login log.
            Assert.NotEmpty(SiteFixture.Query(client, "select * from t_sys_login_log where username='admin' and message='login成功!'"));
        }

        [Fact]
        public void LoginRefusesWrongPasswordAndUnknownUser()
        {
            var client = _site.Client(false);
            Assert.Equal("用户密码错误，请重新输入!", SiteFixture.Post(client, "Login.aspx?action=login", "username", "admin", "password", "wrong"));
            Assert.Equal("该用户不存在", SiteFixture.Post(client, "Login.aspx?action=login", "username", "nobody", "password", "admin"));
        }

        [Fact]
        public void LoginRefusesAnExpiredAccount()
        {
            var admin = _site.Client();
            // The admin client runs the insert. A separate client that is not logged in then tries
            // the account, whose expire date lies in the past.
            SiteFixture.Exec(admin, "insert into DatUser (id, username, password, expire_date) values (newid(), 'expired', '21232f297a57a5a743894a0e4a801fc3', '2001-01-01')");
            Assert.Equal("该用户己经失效!", SiteFixture.Post(_site.Client(false), "Login.aspx?action=login", "username", "expired", "password", "admin"));
        }

        [Fact]
        public void LoginOutClearsTheLoginAndRedirects()
        {
            var client = _site.Client();
            // Client turns off automatic redirects, so the 302 status and its Location header
            // reach the test.
            var response = client.GetAsync("LoginOut.aspx").Result;
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.EndsWith("Login.aspx", response.Headers.Location.ToString());
            // The same client, still holding its cookies, gets the empty list again.
            Assert.Equal("[]", SiteFixture.Get(client, "JSONList.aspx?entity=t_sys_function"));
        }
    }
}
