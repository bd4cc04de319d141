/*
 * Copies credentials from request headers into HttpContext.Items for the authorization attributes
 * to check, then always calls the next middleware, so requests without credentials still continue.
 */
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Threading.Tasks;

namespace Melrinix.Common.RESTAPI.Middlewares
{
    public class BasicTokenMiddleware
    {
        private readonly RequestDelegate _next;

        public BasicTokenMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public virtual async Task Invoke(HttpContext context)
        {
            // Keeps the text after the last space: "Bearer abc" and a bare "abc" both give "abc".
            var token = context.Request.Headers["Authorization"].FirstOrDefault()?.Split(" ").Last();

            if (token != null)
                AttachTokenToContext(context, token);

            var appAccessToken = context.Request.Headers["AccessToken"].FirstOrDefault();
            if (!string.IsNullOrEmpty(appAccessToken))
            {
                var userToken = context.Request.Headers["UserToken"].FirstOrDefault() ?? "";
                AttachThirdPartyAppTokensToContext(context, appAccessToken, userToken);
            }

            await _next(context);
        }

        public virtual void AttachThirdPartyAppTokensToContext(HttpContext context, string appAccessToken, string userToken)
        {
            try
            {
                // Items.Add throws on a duplicate key and the empty catch swallows it, so when an
                // Authorization token was stored first, both app keys are still added while
                // "Token" keeps that earlier value.
                context.Items.Add("AppAccessToken", appAccessToken);
                context.Items.Add("UserToken", userToken);
                context.Items.Add("Token", appAccessToken + ":" + userToken);
            }
            catch { }

        }
        public virtual void AttachTokenToContext(HttpContext context, string token)
        {
            try
            {
                context.Items.Add("Token", token);
            }
            catch { }
        }
    }
}
