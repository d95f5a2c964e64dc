/*
 * Sends each IConnector1C call to a remote HTTP API as JSON. Every method creates the named client
 * "Connector1CHttpClient" from the factory, calls a relative api/v1 path and reads list results
 * with the shared Connector1CJsonHelper.Options. The relative paths need that named client to
 * carry a base address. In three methods a failed status becomes a plain Exception carrying the
 * reason phrase; in the other two, EnsureSuccessStatusCode throws HttpRequestException.
 */
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Solo.Connector1C.Client
{
    internal class Connector1C : IConnector1C
    {
        /// <summary>
        /// Only the factory is held. A client is created on each call, so the class keeps no
        /// per-request state.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        public Connector1C(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<List<ConnectorMessage>> GetPendingMessages(List<ConnectorMessageType> messageTypes, CancellationToken ct)
        {
            var httpclient = _httpClientFactory.CreateClient("Connector1CHttpClient");

            // The type list is the request body, and the shared options write enum values as their
            // names rather than numbers.
            using var response = await httpclient.PostAsJsonAsync("api/v1/getMessages", messageTypes, Connector1CJsonHelper.Options, ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Failed to get pending messages: " + response.ReasonPhrase);
            }
            var result = await response.Content.ReadFromJsonAsync<List<ConnectorMessage>>(Connector1CJsonHelper.Options, ct);
            // A body of JSON null deserializes to null and is returned as an empty list.
            return result ?? new List<ConnectorMessage>();
        }


        public async Task<List<OutgoingMessageStatus>> GetOutgoingMessageStatuses(List<Guid> messageIds, CancellationToken ct)
        {
            var httpClient = _httpClientFactory.CreateClient("Connector1CHttpClient");
            var response = await httpClient.PostAsJsonAsync(
                "api/v1/getOutgoingMessageStatuses", messageIds, Connector1CJsonHelper.Options, ct);
            // The finally block disposes the response whether the status check throws, the read
            // fails or the read succeeds.
            try
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<List<OutgoingMessageStatus>>(
                    Connector1CJsonHelper.Options, ct) ?? new();
            }
            finally
            {
                response.Dispose();
            }
        }

        public async Task<List<ScheduledVacationOrderRequest>> GetScheduledVacationOrderRequests(int offset, int count, CancellationToken ct)
        {
            var httpClient = _httpClientFactory.CreateClient("Connector1CHttpClient");
            // GetAsync sends no body, and offset and count go into the query string unchecked.
            var response = await httpClient.GetAsync(
                $"api/v1/scheduledVacationOrderRequests?offset={offset}&count={count}", ct);
            try
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<List<ScheduledVacationOrderRequest>>(
                    Connector1CJsonHelper.Options, ct) ?? new();
            }
            finally
            {
                response.Dispose();
            }
        }

        public async Task SendMessages(List<ConnectorMessage> messages, CancellationToken ct)
        {
            var httpclient = _httpClientFactory.CreateClient("Connector1CHttpClient");

            // Only the status code is checked, and any response body is ignored.
            using var response = await httpclient.PostAsJsonAsync("api/v1/sendMessages", messages, Connector1CJsonHelper.Options, ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Failed to send messages: " + response.ReasonPhrase);
            }
        }

        public async Task ConfirmProcessedMessages(List<Guid> processedMessagesIds, CancellationToken ct)
        {
            var httpclient = _httpClientFactory.CreateClient("Connector1CHttpClient");
            // The ids of handled incoming messages are posted, and a non-success status throws.
            using var response = await httpclient.PostAsJsonAsync("api/v1/confirmProcessedMessages", processedMessagesIds, Connector1CJsonHelper.Options, ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Failed to send confirmation messages: " + response.ReasonPhrase);
            }
        }
    }
}
