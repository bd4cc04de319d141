/*
 * Checks how OurControllerBase turns exceptions thrown by actions into problem responses. It does
 * this both end to end through the app and directly through a bare subclass whose action only
 * throws.
 */
using Melrinix.Common.RESTAPI.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Melrinix.Common.RESTAPI.Tests
{
    [Collection("app")]
    public class ControllerTests
    {
        private readonly AppFixture _app;

        public ControllerTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Built without an HTTP context. It runs the same exception through both Perform and
        /// PerformAsync, so each case checks both paths.
        /// </summary>
        private class Thrower : OurControllerBase
        {
            /// <summary>
            /// Each result is expected to be an ObjectResult carrying ProblemDetails; the casts
            /// throw otherwise.
            /// </summary>
            public async Task<ProblemDetails[]> Problems(Exception ex) =>
            [
                (ProblemDetails)((ObjectResult)Perform(() => throw ex)).Value,
                (ProblemDetails)((ObjectResult)await PerformAsync(() => throw ex)).Value,
            ];
        }

        [Fact]
        public async Task PerformAnswersTheActionsProblemsAsProblemResponses()
        {
            var notFound = await _app.Send(HttpMethod.Get, "items/99", null, "Authorization: Bearer abc");
            var problem = await notFound.Content.ReadFromJsonAsync<ProblemDetails>();
            // A 404 gets a standard title rather than the exception's message.
            Assert.Equal((404, "Not found"), (problem.Status.Value, problem.Title));

            var emptyName = await _app.Send(HttpMethod.Post, "items", "{\"name\":\"\"}", "Authorization: Bearer abc");
            problem = await emptyName.Content.ReadFromJsonAsync<ProblemDetails>();
            // A BadHttpRequestException without a status is a 400 and carries its message as
            // Detail.
            Assert.Equal((400, "The item's name is empty"), (problem.Status.Value, problem.Detail));
        }

        [Theory]
        [InlineData(404, "Not found")]
        [InlineData(401, "Unauthorized")]
        [InlineData(403, "Forbidden")]
        [InlineData(406, "Not Acceptable")]
        [InlineData(409, "Taken")]
        public async Task HttpExceptionsGiveTheirStatusWithATitleOrTheirMessage(int status, string text)
        {
            foreach (var problem in await new Thrower().Problems(new BadHttpRequestException("Taken", status)))
            {
                Assert.Equal(status, problem.Status);
                // Known statuses get a standard title. 409 has none here, so the message "Taken"
                // is expected in either field.
                Assert.Equal(text, problem.Title ?? problem.Detail);
            }
        }

        [Fact]
        public async Task OtherExceptionsGiveErrorWithTheInnerMessage()
        {
            foreach (var problem in await new Thrower().Problems(new InvalidOperationException("Outer. ", new Exception("Inner."))))
            {
                Assert.Equal(400, problem.Status);
                Assert.Equal("Error", problem.Title);
                // "Outer. " followed by "Inner." gives "Outer. Inner.", with no separator added
                // beyond the outer message's own trailing space.
                Assert.Equal("Outer. Inner.", problem.Detail);
            }
        }
    }
}
