/*
 * Tests FakeConnector1C directly, without HTTP, writing payloads with the shared JSON options as a
 * client would. The tests fix the fake's rules: which incoming messages count as pending before
 * and after confirmation, how schedules and order requests are validated, stored and resent, how
 * order requests are paged, and what each outgoing status reports. Outgoing state is inspected
 * through OutgoingMessageById. The server side is played by AddIncomingMessages,
 * ConfirmOutgoingMessages and MarkScheduleConducted.
 */
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Solo.Connector1C.Client.Tests
{
    public class FakeConnector1CTests
    {
        /// <summary>
        /// Static, so every schedule built in a run gets the same vacation type, which keeps
        /// resends of one schedule identical apart from what a test changes.
        /// </summary>
        private static readonly Guid VacationTypeId = Guid.NewGuid();
        private readonly FakeConnector1C _connector = new();

        private Task Send(Guid id, ConnectorMessageType type, object payload) =>
            _connector.SendMessages(new List<ConnectorMessage>
            {
                new() { Id = id, Type = type, JsonValue = JsonSerializer.Serialize(payload, Connector1CJsonHelper.Options) }
            }, CancellationToken.None);

        /// <summary>
        /// hour goes into all three dates, so schedules built with different hours differ only in
        /// their time parts.
        /// </summary>
        private static VacationSchedule Schedule(Guid id, int hour = 0) => new()
        {
            Id = id,
            ExternalLegalEntityId = "LE-1",
            DocumentDate = new DateTime(2025, 1, 10, hour, 0, 0),
            VacationPeriods =
            {
                new VacationSchedulePeriod
                {
                    ExternalEmployeeContractId = "C-1",
                    VacationTypeId = VacationTypeId,
                    StartDate = new DateTime(2025, 3, 1, hour, 0, 0),
                    FinishDate = new DateTime(2025, 3, 14, hour, 0, 0),
                    DaysCount = 14,
                }
            }
        };

        private static ScheduledVacationOrderRequest Request(Guid operationId, int revision) =>
            new() { OperationId = operationId, Revision = revision };

        /// <summary>
        /// Sends under the id MessageId derives, which the fake requires for this type.
        /// </summary>
        private Task SendRequest(ScheduledVacationOrderRequest request) =>
            Send(ScheduledVacationOrderContract.MessageId(request.OperationId, request.Revision),
                ConnectorMessageType.ScheduledVacationOrderRequest, request);

        [Fact]
        public async Task PendingMessagesAreUnhandledOnesOfAskedTypesAndLatestSingleSlots()
        {
            var messages = new[]
            {
                ConnectorMessageType.VacationOrder, ConnectorMessageType.VacationRequest,
                ConnectorMessageType.PlanningVacationDays, ConnectorMessageType.PlanningVacationDays,
                ConnectorMessageType.PlannedVacationsSnapshot,
            }.Select(type => new ConnectorMessage { Id = Guid.NewGuid(), Type = type }).ToList();
            _connector.AddIncomingMessages(messages);
            var types = new List<ConnectorMessageType>
            {
                ConnectorMessageType.VacationOrder, ConnectorMessageType.PlanningVacationDays,
                ConnectorMessageType.PlannedVacationsSnapshot,
            };
            var pending = await _connector.GetPendingMessages(types, CancellationToken.None);
            // VacationRequest was not asked for; of the two PlanningVacationDays only the later,
            // messages[3], is returned, and results follow insertion order.
            Assert.Equal(new[] { messages[0].Id, messages[3].Id, messages[4].Id }, pending.Select(m => m.Id));

            await _connector.ConfirmProcessedMessages(pending.Select(m => m.Id).ToList(), CancellationToken.None);
            pending = await _connector.GetPendingMessages(types, CancellationToken.None);
            // Confirmation removed the VacationOrder, but the latest PlanningVacationDays and the
            // snapshot stay pending in their single slots.
            Assert.Equal(new[] { messages[3].Id, messages[4].Id }, pending.Select(m => m.Id));
        }

        [Fact]
        public async Task InvalidSchedulesThrowArgumentException()
        {
            var backwards = Schedule(Guid.NewGuid());
            // A start on 20 March falls after the finish on 14 March.
            backwards.VacationPeriods[0].StartDate = new DateTime(2025, 3, 20);
            var noLegalEntity = Schedule(Guid.NewGuid());
            // Whitespace counts as no legal entity.
            noLegalEntity.ExternalLegalEntityId = " ";
            foreach (var schedule in new[] { backwards, noLegalEntity })
                await Assert.ThrowsAsync<ArgumentException>(
                    () => Send(schedule.Id, ConnectorMessageType.VacationSchedule, schedule));
            // A rejected schedule is not stored.
            Assert.Empty(_connector.OutgoingMessageById);
        }

        [Fact]
        public async Task ScheduleIsStoredWithoutTimesAndOnlyATimeChangeMayBeResent()
        {
            var id = Guid.NewGuid();
            await Send(id, ConnectorMessageType.VacationSchedule, Schedule(id, hour: 9));
            // The 15:00 resend is accepted, as it matches the stored 09:00 one once times are
            // stripped.
            await Send(id, ConnectorMessageType.VacationSchedule, Schedule(id, hour: 15));
            var stored = JsonSerializer.Deserialize<VacationSchedule>(
                _connector.OutgoingMessageById[id].JsonValue, Connector1CJsonHelper.Options)!;
            Assert.Equal(new DateTime(2025, 1, 10), stored.DocumentDate);
            Assert.Equal(new DateTime(2025, 3, 1), stored.VacationPeriods[0].StartDate);
            Assert.Equal(new DateTime(2025, 3, 14), stored.VacationPeriods[0].FinishDate);

            // Same dates at midnight, which match the stored ones, but 10 days instead of 14: any
            // other change is refused.
            var changed = Schedule(id);
            changed.VacationPeriods[0].DaysCount = 10;
            await Assert.ThrowsAsync<InvalidOperationException>(
                () => Send(id, ConnectorMessageType.VacationSchedule, changed));
        }

        [Fact]
        public async Task OrderRequestNeedsItsRevisionIdAndResendsOnlyUnchanged()
        {
            var request = Request(Guid.NewGuid(), 1);
            // A random id instead of the derived one, revision 0, and an empty operation id are
            // each rejected as arguments.
            await Assert.ThrowsAsync<ArgumentException>(
                () => Send(Guid.NewGuid(), ConnectorMessageType.ScheduledVacationOrderRequest, request));
            await Assert.ThrowsAsync<ArgumentException>(() => SendRequest(Request(request.OperationId, 0)));
            await Assert.ThrowsAsync<ArgumentException>(() => SendRequest(Request(Guid.Empty, 1)));

            await SendRequest(request);
            // Sending the same revision twice leaves one stored message.
            await SendRequest(request);
            var id = Assert.Single(_connector.OutgoingMessageById).Key;
            // Same id and fields plus an extra Note property: a payload that is not identical is
            // refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Send(id,
                ConnectorMessageType.ScheduledVacationOrderRequest, new { request.OperationId, request.Revision, Note = "x" }));
        }

        [Fact]
        public async Task OrderRequestsArePagedByOffsetAndCount()
        {
            var operationId = Guid.NewGuid();
            foreach (var revision in new[] { 1, 2, 3 })
                await SendRequest(Request(operationId, revision));
            var all = await _connector.GetScheduledVacationOrderRequests(0, 10, CancellationToken.None);
            var page = await _connector.GetScheduledVacationOrderRequests(1, 1, CancellationToken.None);
            // Order() makes this check independent of the fake's order, while the page is compared
            // with all[1] in the fake's own order: offset 1 and count 1 give the second item.
            Assert.Equal(new[] { 1, 2, 3 }, all.Select(r => r.Revision).Order());
            Assert.Equal(all[1].Revision, Assert.Single(page).Revision);
        }

        [Fact]
        public async Task StatusesReportFirstHandleTimeConductedSchedulesAndOrderPayloads()
        {
            var scheduleId = Guid.NewGuid();
            await Send(scheduleId, ConnectorMessageType.VacationSchedule, Schedule(scheduleId));
            var request = Request(Guid.NewGuid(), 1);
            await SendRequest(request);
            var requestId = ScheduledVacationOrderContract.MessageId(request.OperationId, 1);
            var first = new DateTime(2025, 2, 1, 12, 0, 0);
            _connector.ConfirmOutgoingMessages(new List<Guid> { scheduleId }, first);
            // The schedule is confirmed a second time a day later, yet its HandleTime stays the
            // first.
            _connector.ConfirmOutgoingMessages(new List<Guid> { scheduleId, requestId }, first.AddDays(1));
            _connector.MarkScheduleConducted(scheduleId);
            // Marking the order request has no effect: only schedules report Conducted, as status
            // 1 shows.
            _connector.MarkScheduleConducted(requestId);

            var statuses = await _connector.GetOutgoingMessageStatuses(
                new List<Guid> { scheduleId, requestId, Guid.NewGuid() }, CancellationToken.None);
            // Statuses come back in the order the ids were asked for, the unknown id included with
            // Exists false.
            Assert.True(statuses[0].Exists);
            Assert.Equal(first, statuses[0].HandleTime);
            Assert.True(statuses[0].Conducted);
            // Only the order request's status carries its payload.
            Assert.Null(statuses[0].JsonValue);
            Assert.Equal(first.AddDays(1), statuses[1].HandleTime);
            Assert.Null(statuses[1].Conducted);
            Assert.Equal(request.OperationId, JsonSerializer.Deserialize<ScheduledVacationOrderRequest>(
                statuses[1].JsonValue!, Connector1CJsonHelper.Options)!.OperationId);
            Assert.False(statuses[2].Exists);
        }
    }
}
