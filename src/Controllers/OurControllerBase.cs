/*
 * Gives API controllers wrappers that run an action body and turn thrown exceptions into
 * problem-details responses. A BadHttpRequestException keeps its status code, with a fixed title
 * for 404, 401, 403 and 406, and any other exception becomes a 400. The parameterless Perform
 * forwards to the parameter overload with a null argument.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melrinix.Common.RESTAPI.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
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
                // Awaiting inside the try lets a faulted task reach the catches; returning the
                // task unawaited would let its exception bypass them.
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
            // For these four codes the exception message is left out and only a fixed title is
            // sent.
            if (ex.StatusCode == StatusCodes.Status404NotFound)
                return Problem(statusCode: StatusCodes.Status404NotFound, title: "Not found");
            if (ex.StatusCode == StatusCodes.Status401Unauthorized)
                return Problem(statusCode: StatusCodes.Status401Unauthorized, title: "Unauthorized");
            if (ex.StatusCode == StatusCodes.Status403Forbidden)
                return Problem(statusCode: StatusCodes.Status403Forbidden, title: "Forbidden");
            if (ex.StatusCode == StatusCodes.Status406NotAcceptable)
                return Problem(statusCode: StatusCodes.Status406NotAcceptable, title: "Not Acceptable");
            // Any other status is sent with the exception message as detail.
            return Problem(ex.Message, statusCode: ex.StatusCode);
        }
        private ObjectResult GetExceptionResponse(Exception ex)
        {
            var message = ex.Message;
            // Only one inner level is appended, with no separator: "Save failed" and "Timeout"
            // give "Save failedTimeout".
            if (ex.InnerException != null)
                message += ex.InnerException.Message;
            return Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Error");
        }
        #endregion
    }
}
