/*
 * Wraps the ASP.NET application cache, which all requests share. Entries expire a fixed number of
 * seconds after Insert however often they are read, and Get gives null once an entry is gone.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace JALDERO.Common
{
    public static class WebCache
    {
        public static void Insert(string key, object value, int seconds)
        {
            HttpRuntime.Cache.Insert(key, value, null, DateTime.Now.AddSeconds(seconds), Cache.NoSlidingExpiration);
        }

        public static object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        public static void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }
    }
}
