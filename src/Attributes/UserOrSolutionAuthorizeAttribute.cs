/*
 * Authorizes a request by a token item in HttpContext.Items or, when an App-Package header is
 * sent, by that header matching a key given to the attribute; otherwise it answers 401.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using System;
using System.Linq;

namespace Melrinix.Common.RESTAPI.Attributes
{
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Class)]
    public class UserOrSolutionAuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        public UserOrSolutionAuthorizeAttribute(params string[] keys)
        {
            PackagesKeys = keys;
        }
        public string[] PackagesKeys { get; init; }
        static readonly JsonResult _unauthorizedResult = new(new { message = "Unauthorized" }) { StatusCode = StatusCodes.Status401Unauthorized };
        

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var isAppPackageUsed = context.HttpContext.Request.Headers.TryGetValue("App-Package", out StringValues headerValues);
            // With an App-Package header the token test is skipped; otherwise a "Token" item
            // passes, as does "AppAccessToken" without "UserToken".
            var isTokenNotFound = !(context.HttpContext.Items.ContainsKey("Token") || (context.HttpContext.Items.ContainsKey("AppAccessToken") && !context.HttpContext.Items.ContainsKey("UserToken"))) && !isAppPackageUsed;
            // With keys {"a","b"}, header value "b" passes and "c" fails.
            var isPackageKeyNotFound = isAppPackageUsed && !PackagesKeys.Intersect(headerValues).Any();

            if (isTokenNotFound || isPackageKeyNotFound)
                context.Result = _unauthorizedResult;
        }
    }
}
