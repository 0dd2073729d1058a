/*
 * Web API POST for authorized users. It saves the first posted file under ~/Content/uploads/ and
 * returns "0". It returns "" when no file was sent or when Globals.IIFExistExtension matches its
 * name against UploadFile.ForbiddenExtensions.
 */
using System.IO;
using System.Web;
using System.Web.Http;
using JALDERO.Common;

namespace JALDERO.Web.BackEnd.Controllers
{
    [Authorize]
    public class UploadApiController : ApiController
    {
        [HttpPost]
        public string Post()
        {
            var context = HttpContext.Current;
            if (context.Request.Files.Count > 0 && !Globals.IIFExistExtension(context.Request.Files[0].FileName, UploadFile.ForbiddenExtensions))
            {
                var file = context.Request.Files[0];
                // Path.GetFileName keeps only the final name segment of the client-supplied file
                // name.
                var path = context.Server.MapPath("~/Content/uploads/") + Path.GetFileName(file.FileName);
                file.SaveAs(path);
                return "0";
            }

            return "";
        }
    }
}
