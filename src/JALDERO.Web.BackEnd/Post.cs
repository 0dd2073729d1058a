/*
 * Holds two Guids, a duty id and a department id, behind plain get and set properties, with no
 * other behavior.
 */
using System;
using System.Web;
using JALDERO.Bussiness;
using JALDERO.DBModule;

namespace JALDERO.Web.BackEnd
{
    class Post
    {        
        #region 岗位部分

        private Guid dutyID;
        private Guid deptID;

        #endregion

        public Guid DutyID
        {
            get { return dutyID; }
            set { dutyID = value; }
        }
       
        public Guid DeptID
        {
            get { return deptID; }
            set { deptID = value; }
        }        
    }    
}
