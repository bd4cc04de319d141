/*
 * Rejects a request with a 401 JSON body unless earlier middleware left token entries in
 * HttpContext.Items; it checks only that the keys exist, never their values.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace Melrinix.Common.RESTAPI.Attributes
{
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Class)]
    public class AuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            // Passes on a "Token" item alone, or on "AppAccessToken" and "UserToken" both present.
            if (!context.HttpContext.Items.ContainsKey("Token"))
                if (!context.HttpContext.Items.ContainsKey("AppAccessToken") || !context.HttpContext.Items.ContainsKey("UserToken"))
                    context.Result = new JsonResult(new { message = "Unauthorized" }) { StatusCode = StatusCodes.Status401Unauthorized };
        }
    }
}
