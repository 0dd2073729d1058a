using System.IO;
using System.Web;
using System.Web.Http;

namespace JALDERO.Web.BackEnd.Controllers
{
    public class UploadApiController : ApiController
    {
        [HttpPost]
        public string Post()
        {
            var context = HttpContext.Current;
            if (context.Request.Files.Count > 0)
            {
                var file = context.Request.Files[0];
                var path = context.Server.MapPath("~/Content/uploads/") + Path.GetFileName(file.FileName);
                file.SaveAs(path);
                return "0";
            }

            return "";
        }
    }
}
