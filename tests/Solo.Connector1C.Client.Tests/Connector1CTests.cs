/*
 * Tests Connector1C as resolved from AddConnector1C, with a RecordingHandler as its primary
 * handler, so no request leaves the process. Each test sets the handler's status and answer and
 * makes a call. It then checks, through AssertSent, the method, URI and body of the last request,
 * and for most calls that the response was disposed. Together the tests fix the wire format: enum
 * names as strings, PascalCase names going out while camelCase answers are read, and a GET with
 * query parameters for paging. They also fix which exception each call throws on a failing status.
 */
using Microsoft.Extensions.DependencyInjection;
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Solo.Connector1C.Client.Tests
{
    public class Connector1CTests
    {
        private sealed class RecordingHandler : HttpMessageHandler
        {
            public HttpStatusCode Status = HttpStatusCode.OK;
            public string Answer = "[]";
            public HttpRequestMessage? Request;
            public string? Body;
            public HttpResponseMessage? Response;

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            {
                Request = request;
                // Read here, while the request is in flight, so AssertSent compares the exact text
                // sent; a GET has no content, giving null.
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync(ct);
                // Response is kept for AssertResponseDisposed, and the reason phrase is what
                // NonSuccessStatusesThrow looks for in the messages.
                return Response = new HttpResponseMessage(Status)
                {
                    ReasonPhrase = "Broken",
                    Content = new StringContent(Answer, Encoding.UTF8, "application/json"),
                };
            }
        }

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with a fresh handler at OK and
        /// "[]".
        /// </summary>
        private readonly RecordingHandler _handler = new();
        private readonly IConnector1C _connector;

        public Connector1CTests()
        {
            var services = new ServiceCollection();
            // The lambda returns the same handler every time, so whatever client the factory
            // builds records into _handler.
            services.AddConnector1C(new Uri("http://connector.test/")).ConfigurePrimaryHttpMessageHandler(() => _handler);
            _connector = services.BuildServiceProvider().GetRequiredService<IConnector1C>();
        }

        private void AssertSent(HttpMethod method, string path, string? body)
        {
            Assert.Equal(method, _handler.Request!.Method);
            Assert.Equal("http://connector.test/" + path, _handler.Request.RequestUri!.ToString());
            Assert.Equal(body, _handler.Body);
        }

        // A disposed response has disposed its content, which then refuses to be read.
        private Task AssertResponseDisposed() =>
            Assert.ThrowsAsync<ObjectDisposedException>(() => _handler.Response!.Content.ReadAsStringAsync());

        [Fact]
        public async Task GetPendingMessagesPostsTypeNamesAndReadsTheAnswer()
        {
            var id = Guid.NewGuid();
            // Doubled braces are literal, so the answer reads [{"id":"the
            // id","type":"VacationOrder","jsonValue":"{}"}].
            _handler.Answer = $"[{{\"id\":\"{id}\",\"type\":\"VacationOrder\",\"jsonValue\":\"{{}}\"}}]";
            var messages = await _connector.GetPendingMessages(new List<ConnectorMessageType>
            {
                ConnectorMessageType.VacationOrder, ConnectorMessageType.PlanningVacationDays
            }, CancellationToken.None);
            AssertSent(HttpMethod.Post, "api/v1/getMessages", "[\"VacationOrder\",\"PlanningVacationDays\"]");
            Assert.Equal(id, Assert.Single(messages).Id);
            Assert.Equal(ConnectorMessageType.VacationOrder, messages[0].Type);
            await AssertResponseDisposed();

            // A JSON null answer must come back as an empty list, not null.
            _handler.Answer = "null";
            Assert.Empty(await _connector.GetPendingMessages(new List<ConnectorMessageType>(), CancellationToken.None));
        }

        [Fact]
        public async Task SendAndConfirmPostTheirBodies()
        {
            var message = new ConnectorMessage { Id = Guid.NewGuid(), Type = ConnectorMessageType.VacationSchedule };
            await _connector.SendMessages(new List<ConnectorMessage> { message }, CancellationToken.None);
            // JsonValue was never set yet goes out as "{}", so that is its default.
            AssertSent(HttpMethod.Post, "api/v1/sendMessages",
                $"[{{\"Id\":\"{message.Id}\",\"Type\":\"VacationSchedule\",\"JsonValue\":\"{{}}\"}}]");
            await AssertResponseDisposed();
            await _connector.ConfirmProcessedMessages(new List<Guid> { message.Id }, CancellationToken.None);
            AssertSent(HttpMethod.Post, "api/v1/confirmProcessedMessages", $"[\"{message.Id}\"]");
            await AssertResponseDisposed();
        }

        [Fact]
        public async Task GetOutgoingMessageStatusesPostsIdsAndReadsStatuses()
        {
            var id = Guid.NewGuid();
            // The answer leaves out handleTime and jsonValue, which must not stop it from being
            // read.
            _handler.Answer = $"[{{\"id\":\"{id}\",\"exists\":true,\"conducted\":true}}]";
            var statuses = await _connector.GetOutgoingMessageStatuses(new List<Guid> { id }, CancellationToken.None);
            AssertSent(HttpMethod.Post, "api/v1/getOutgoingMessageStatuses", $"[\"{id}\"]");
            Assert.True(Assert.Single(statuses).Conducted);
        }

        [Fact]
        public async Task GetScheduledVacationOrderRequestsGetsAPage()
        {
            _handler.Answer = $"[{{\"operationId\":\"{Guid.NewGuid()}\",\"revision\":2}}]";
            var requests = await _connector.GetScheduledVacationOrderRequests(5, 10, CancellationToken.None);
            // The paging numbers travel in the query string, and the GET carries no body.
            AssertSent(HttpMethod.Get, "api/v1/scheduledVacationOrderRequests?offset=5&count=10", null);
            Assert.Equal(2, Assert.Single(requests).Revision);
        }

        [Fact]
        public async Task NonSuccessStatusesThrow()
        {
            _handler.Status = HttpStatusCode.InternalServerError;
            // Assert.ThrowsAsync<Exception> passes only for that exact type, so these three calls
            // must throw a plain Exception naming the reason phrase, and still dispose the
            // response.
            foreach (var call in new Func<Task>[]
            {
                () => _connector.GetPendingMessages(new List<ConnectorMessageType>(), CancellationToken.None),
                () => _connector.SendMessages(new List<ConnectorMessage>(), CancellationToken.None),
                () => _connector.ConfirmProcessedMessages(new List<Guid>(), CancellationToken.None),
            })
            {
                Assert.Contains("Broken", (await Assert.ThrowsAsync<Exception>(call)).Message);
                await AssertResponseDisposed();
            }
            // The status and paging calls instead throw HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(
                () => _connector.GetOutgoingMessageStatuses(new List<Guid>(), CancellationToken.None));
            await Assert.ThrowsAsync<HttpRequestException>(
                () => _connector.GetScheduledVacationOrderRequests(0, 1, CancellationToken.None));
        }
    }
}
