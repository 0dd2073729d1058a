/*
 * Session-enabled HTTP handler whose request processing does nothing, so each request gets an
 * empty response.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using JALDERO.Bussiness;
using JALDERO.DBModule;

namespace JALDERO.Web.BackEnd
{
    public class DataActionBase : IHttpHandler, IRequiresSessionState
    {



        #region IHttpHandler

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests, so fields must hold no
        /// per-request state.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {

        }



        #endregion


    }
}
