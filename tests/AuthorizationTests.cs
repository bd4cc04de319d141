/*
 * Checks how the app reads tokens from request headers and which requests its two authorization
 * attributes let through. It uses the shared fixture's recorded Items and the response statuses.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.Common.RESTAPI.Tests
{
    [Collection("app")]
    public class AuthorizationTests
    {
        private readonly AppFixture _app;

        public AuthorizationTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TokenMiddlewarePutsTheTokensInItems()
        {
            // A bearer token is stored as Token unchanged.
            await _app.Send(HttpMethod.Get, "items/1", null, "Authorization: Bearer abc");
            Assert.Equal("abc", _app.Last.Items["Token"]);

            // Separate app and user tokens are stored under their own keys and joined with a colon
            // as Token.
            await _app.Send(HttpMethod.Get, "items/1", null, "AccessToken: a", "UserToken: u");
            var items = _app.Last.Items;
            Assert.Equal("a", items["AppAccessToken"]);
            Assert.Equal("u", items["UserToken"]);
            Assert.Equal("a:u", items["Token"]);

            // Without a user token, UserToken is still set, to the empty string.
            await _app.Send(HttpMethod.Get, "items/1", null, "AccessToken: a");
            Assert.Equal("", _app.Last.Items["UserToken"]);
        }

        [Fact]
        public async Task AuthorizeRunsTheActionForEitherKindOfToken()
        {
            // With no token the app answers 401 with a JSON message body instead of running the
            // action.
            var response = await _app.Send(HttpMethod.Get, "items/1", null);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("{\"message\":\"Unauthorized\"}", await response.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, (await _app.Send(HttpMethod.Get, "items/1", null, "Authorization: Bearer abc")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _app.Send(HttpMethod.Get, "items/1", null, "AccessToken: a", "UserToken: u")).StatusCode);
        }

        /// <summary>
        /// The configured package alone passes without any token, but a different package fails
        /// even beside a bearer token.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.Created, "Authorization: Bearer abc")]
        [InlineData(HttpStatusCode.Created, "App-Package: Melrinix.Example")]
        [InlineData(HttpStatusCode.Unauthorized, "App-Package: Other", "Authorization: Bearer abc")]
        [InlineData(HttpStatusCode.Unauthorized)]
        public async Task UserOrSolutionAuthorizeWantsATokenOrAKnownPackage(HttpStatusCode expected, params string[] headers)
        {
            var response = await _app.Send(HttpMethod.Post, "items", "{\"name\":\"Cup\"}", headers);
            Assert.Equal(expected, response.StatusCode);
        }
    }
}
