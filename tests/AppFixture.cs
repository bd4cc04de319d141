/*
 * Hosts the example app on a real Kestrel port and points its items client back at itself, so
 * upstream calls loop through the same server. A startup filter puts a recorder ahead of the app's
 * own middleware. The recorder snapshots each request's headers, Items and remote address when the
 * response starts, once the app's middleware has filled them in. Tests send requests through Send
 * and read the latest snapshot through Last.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.Common.RESTAPI.Tests
{
    /// <summary>
    /// Lets every test class marked with the app collection share one fixture, and so one server
    /// and one request log. xUnit runs those classes one at a time.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    // The example app on Kestrel at 127.0.0.1 on a free port, its own upstream; it records what each request was seen with.
    public class AppFixture : WebApplicationFactory<Program>, IStartupFilter
    {
        public record Seen(Dictionary<string, string> Headers, Dictionary<object, object> Items, string RemoteAddress);

        public readonly ConcurrentQueue<Seen> Requests = new();
        public readonly string Address;
        public readonly HttpClient Client;

        public AppFixture()
        {
            // Port 0 lets the system pick a free port, and starting the server here makes the
            // bound address readable.
            UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
            StartServer();
            Address = Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.Single() + "/";
            // Changed after the server starts. The scoped ItemsWebService reads it for each
            // request, so later requests call this server.
            Services.GetRequiredService<IConfiguration>()["ItemsApi"] = Address;
            Client = new HttpClient { BaseAddress = new Uri(Address) };
        }

        public Seen Last => Requests.Last();

        public IConfiguration Config(string appPackage) => new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["AppPackage"] = appPackage, ["ItemsApi"] = Address })
            .Build();

        public Task<HttpResponseMessage> Send(HttpMethod method, string path, string json, params string[] headers)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // Each header is written as "Name: value" and split at the first ": " only, so a value
            // may itself contain ": ".
            foreach (var header in headers.Select(h => h.Split(": ", 2)))
                request.Headers.Add(header[0], header[1]);
            return Client.SendAsync(request);
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder) =>
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(this));

        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use(async (context, nextMiddleware) =>
            {
                context.Response.OnStarting(() =>
                {
                    var headers = context.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString());
                    Requests.Enqueue(new Seen(headers, new(context.Items), context.Connection.RemoteIpAddress?.ToString()));
                    return Task.CompletedTask;
                });
                await nextMiddleware(context);
            });
            next(app);
        };
    }
}
