/*
 * Declares the five calls a client makes, each cancellable: fetch and confirm incoming messages,
 * send outgoing ones, query their statuses, and page through order requests.
 */
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solo.Connector1C.Client
{
    /// <summary>
    /// Message exchange with the connector server: Connector1C over HTTP, FakeConnector1C in memory.
    /// </summary>
    public interface IConnector1C
    {
        Task<List<ConnectorMessage>> GetPendingMessages(List<ConnectorMessageType> messageTypes, CancellationToken ct);

        Task<List<OutgoingMessageStatus>> GetOutgoingMessageStatuses(List<Guid> messageIds, CancellationToken ct);

        /// <summary>
        /// offset skips that many requests and count caps the page.
        /// </summary>
        Task<List<ScheduledVacationOrderRequest>> GetScheduledVacationOrderRequests(int offset, int count, CancellationToken ct);

        Task SendMessages(List<ConnectorMessage> messages, CancellationToken ct);

        Task ConfirmProcessedMessages(List<Guid> processedMessagesIds, CancellationToken ct);
    }
}
