/*
 * Wraps another exception, keeping its message and inner exception, together with a user that may
 * be null.
 */
using System;
using JALDERO.DBModule.Sys;

namespace JALDERO.Common
{
    /// <summary>
    /// 带当前用户的业务异常
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(Exception ex, SysUser user)
            : base(ex.Message, ex)
        {
            User = user;
        }

        public SysUser User { get; set; }
    }
}
