/*
 * Stores a value in the current request's ASP.NET session under the given key.
 */
using System.Web;

namespace JALDERO.Common
{
    public static class SessionHelper
    {
        public static void SetSession(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }
    }
}
