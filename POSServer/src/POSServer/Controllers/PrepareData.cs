using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace POSServer.Controllers
{
    /// <summary>
    /// Writes a Result as the HTTP response, by the controller's one status mapping.
    /// </summary>
    public static class PrepareData
    {
        public static Task SetResponse(Result res, HttpContext context)
        {
            POSController.SetResponse(res, new ControllerContext() { HttpContext = context });
            return Task.CompletedTask;
        }
    }
}
