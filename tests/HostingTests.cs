/*
 * Checks the hosting setup end to end: the Swagger document and UI, CORS for the configured
 * origins, and forwarded headers that change the scheme and the client address.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.Common.RESTAPI.Tests
{
    [Collection("app")]
    public class HostingTests
    {
        private readonly AppFixture _app;

        public HostingTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task SwaggerServesTheDocumentThatTheUIPointsAtAndTheUI()
        {
            var script = await _app.Client.GetStringAsync("swagger/index.js");
            // The UI script names the document it loads, and the first "url" value is taken from
            // it.
            var url = Regex.Match(script, "\"url\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Equal("/swagger/v2/swagger.json", url);
            var document = JsonDocument.Parse(await _app.Client.GetStringAsync(url)).RootElement;
            // The title gets ".API" appended, and the version constant 2 becomes "v2".
            Assert.Equal("Example.API", document.GetProperty("info").GetProperty("title").GetString());
            Assert.Equal("v2", document.GetProperty("info").GetProperty("version").GetString());
            // The Bearer scheme is expected to read the token from the Authorization header.
            var bearer = document.GetProperty("components").GetProperty("securitySchemes").GetProperty("Bearer");
            Assert.Equal("Authorization", bearer.GetProperty("name").GetString());

            Assert.Contains("swagger-ui", await _app.Client.GetStringAsync("swagger"));
        }

        [Theory]
        [InlineData("http://localhost:3000", "http://localhost:3000")]
        [InlineData("http://elsewhere.test", null)]
        public async Task CorsAllowsOnlyTheConfiguredOrigins(string origin, string allowed)
        {
            var response = await _app.Send(HttpMethod.Get, "items/1", null, "Authorization: Bearer abc", "Origin: " + origin);
            response.Headers.TryGetValues("Access-Control-Allow-Origin", out var values);
            // A refused origin gets no header, so values is null and the compared value is null
            // too.
            Assert.Equal(allowed, values?.Single());
        }

        [Fact]
        public async Task ForwardedHeadersGiveTheSchemeAndRemoteAddress()
        {
            var response = await _app.Send(HttpMethod.Post, "items", "{\"name\":\"Cup\"}",
                "Authorization: Bearer abc", "X-Forwarded-Proto: https", "X-Forwarded-For: 203.0.113.7");
            // The Location set by CreatedAtAction picks up the forwarded https scheme, and the
            // fixture records the forwarded client address.
            Assert.Equal("https", response.Headers.Location.Scheme);
            Assert.Equal("203.0.113.7", _app.Last.RemoteAddress);
        }
    }
}
