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
            var isAppPakageUsed = context.HttpContext.Request.Headers.TryGetValue("App-Package", out StringValues headerValues);
            var IsTokenNotFound = !(context.HttpContext.Items.ContainsKey("Token") || (context.HttpContext.Items.ContainsKey("AppAccessToken") && !context.HttpContext.Items.ContainsKey("UserToken"))) && !isAppPakageUsed;
            var IsPackageKeyNotFound = isAppPakageUsed && !PackagesKeys.Intersect(headerValues).Any();

            if (IsTokenNotFound || IsPackageKeyNotFound)
                context.Result = _unauthorizedResult;
        }
    }
}
