/*
 * Chainable wrappers that add Swagger, a named CORS policy and forwarded-header handling to the
 * pipeline, each returning the same builder.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;

namespace Melrinix.Common.RESTAPI.Utils
{
    public static class ApplicationBuilderExtensions
    {
        public static IApplicationBuilder AddSwagger(this IApplicationBuilder app, Action<SwaggerUIOptions> SetSwaggerUI)
        {
            app.UseSwagger();
            app.UseSwaggerUI(SetSwaggerUI);
            return app;
        }
        public static IApplicationBuilder AddCors(this IApplicationBuilder app, string policyName)
        {
            // The name must match a policy registered with AllowCors.
            app.UseCors(policyName);
            return app;
        }
        public static IApplicationBuilder AddForwardHeaders(this IApplicationBuilder app)
        {
            // Only X-Forwarded-For and X-Forwarded-Proto are applied, updating the client address
            // and scheme seen by later middleware.
            ForwardedHeadersOptions forwardedHeaders = new()
            {
                ForwardedHeaders = ForwardedHeaders.XForwardedFor |
                                   ForwardedHeaders.XForwardedProto
            };

            app.UseForwardedHeaders(forwardedHeaders);
            return app;
        }
    }
}
