/*
 * Registers a named CORS policy admitting only the given origins but any method and header; the
 * same name must later be passed to AddCors on the application builder.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melrinix.Common.RESTAPI.Utils
{
    public static class ServiceConfigurationExtensions
    {
        public static IServiceCollection AllowCors(this IServiceCollection services, string[] origins, string policyName) =>
            services.AddCors(options =>
                options.AddPolicy(policyName, builder =>
                    builder
                        .WithOrigins(origins)
                        .AllowAnyMethod()
                        .AllowAnyHeader()));
    }
}
