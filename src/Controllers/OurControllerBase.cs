using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melrinix.Common.RESTAPI.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public abstract class OurControllerBase : ControllerBase
    {
        protected ActionResult Perform(object param, Func<object, ActionResult> func)
        {
            try
            {
                return func(param);
            }
            catch (BadHttpRequestException ex)
            {
                return GetHttpExceptionResponse(ex);
            }
            catch (Exception ex)
            {
                return GetExceptionResponse(ex);
            }
        }
        protected async Task<ActionResult> PerformAsync(Func<Task<ActionResult>> task)
        {
            try
            {
                return await task();
            }
            catch (BadHttpRequestException ex)
            {
                return GetHttpExceptionResponse(ex);
            }
            catch (Exception ex)
            {
                return GetExceptionResponse(ex);
            }
        }
        protected ActionResult Perform(Func<ActionResult> func) => Perform(null, x => func());

        #region privates
        private ObjectResult GetHttpExceptionResponse(BadHttpRequestException ex)
        {
            if (ex.StatusCode == 404)
                return Problem(statusCode: 404, title: "Not found");
            if (ex.StatusCode == 401)
                return Problem(statusCode: 401, title: "Unauthorized");
            if (ex.StatusCode == 403)
                return Problem(statusCode: 403, title: "Forbidden");
            if (ex.StatusCode == 406)
                return Problem(statusCode: 406, title: "Not Acceptable");
            return Problem(ex.Message, statusCode: ex.StatusCode);
        }
        private ObjectResult GetExceptionResponse(Exception ex)
        {
            var message = ex.Message;
            if (ex.InnerException != null)
                message += ex.InnerException.Message;
            return Problem(message, statusCode: 400, title: "Error");
        }
        #endregion
    }
}
