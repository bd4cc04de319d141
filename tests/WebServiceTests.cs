/*
 * Checks BaseWebService through ItemsWebService and a small subclass, calling the fixture's own
 * server as the upstream. It covers which headers each token form produces, what a failed call
 * throws, and what the success checks return.
 */
using Melrinix.Common.RESTAPI.Services;
using Melrinix.Example;
using Microsoft.Extensions.Configuration;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.Common.RESTAPI.Tests
{
    [Collection("app")]
    public class WebServiceTests
    {
        private readonly AppFixture _app;

        public WebServiceTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Exposes the protected success checks so tests can call them directly.
        /// </summary>
        private class Checks : BaseWebService
        {
            public Checks(IConfiguration config) : base(config) { }
            public Task<bool> Get(string token, string url) => WasGetCallSuccessful(token, url);
            public Task<bool> Post(string token, string url) => WasPostCallSuccessful(token, url, "{}");
        }

        [Fact]
        public async Task CopyCallsTheUpstreamWithTheCallersToken()
        {
            var response = await _app.Send(HttpMethod.Post, "items/1/copy", null, "Authorization: Bearer abc");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var copy = await response.Content.ReadFromJsonAsync<Item>();
            Assert.Equal("Pen", copy.Name);
            // The copy loops back into this app's Post, which assigns a fresh id.
            Assert.NotEqual(1, copy.Id);
        }

        [Fact]
        public async Task OperateSendsTheTokensAndPackageAndReadsTheAnswer()
        {
            // Record equality compares Id and Name. The call is made directly, so Last is that
            // upstream request.
            Assert.Equal(new Item(1, "Pen"), await new ItemsWebService(_app.Config("Melrinix.Example")).Get("t", 1));
            Assert.Equal("Bearer t", _app.Last.Headers["Authorization"]);
            Assert.Equal("Melrinix.Example", _app.Last.Headers["App-Package"]);

            // A colon-joined token is sent split into AccessToken and UserToken, with no
            // Authorization header; Post replaces the Item's Id of 0.
            var cup = await new ItemsWebService(_app.Config("Melrinix.Example")).Add("a:u", new Item(0, "Cup"));
            Assert.Equal("Cup", cup.Name);
            var headers = _app.Last.Headers;
            Assert.Equal("a", headers["AccessToken"]);
            Assert.Equal("u", headers["UserToken"]);
            Assert.Equal("Melrinix.Example", headers["App-Package"]);
            Assert.False(headers.ContainsKey("Authorization"));
        }

        [Fact]
        public async Task AFailedCallThrowsWithTheResponseBody()
        {
            // Package "Other" fails the Post's package check despite the token, so the call gets a
            // 401.
            var service = new ItemsWebService(_app.Config("Other"));
            var ex = await Assert.ThrowsAsync<Exception>(() => service.Add("t", new Item(0, "Cup")));
            Assert.Equal("{\"message\":\"Unauthorized\"}", ex.Message);
        }

        [Fact]
        public async Task ChecksSendTheTokenOnTheirFirstCall()
        {
            var item = _app.Address + "items/1";
            Assert.True(await new Checks(_app.Config("")).Get("abc", item));
            // With a null token the check returns false, matching the 401 the endpoint gives
            // without a token.
            Assert.False(await new Checks(_app.Config("")).Get(null, item));
            // Copy ignores the POST body, and a successful check also adds another copy of item 1.
            Assert.True(await new Checks(_app.Config("")).Post("abc", item + "/copy"));
            Assert.False(await new Checks(_app.Config("")).Post(null, item + "/copy"));
        }
    }
}
