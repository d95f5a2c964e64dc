/*
 * Keeps connector traffic in memory instead of calling HTTP. AddIncomingMessages seeds the
 * incoming store, GetPendingMessages hands back unhandled messages of the requested types, and
 * ConfirmProcessedMessages stamps them handled so they stop appearing. SendMessages validates and
 * stores outgoing messages. ConfirmOutgoingMessages and MarkScheduleConducted update those
 * messages, and GetOutgoingMessageStatuses and GetScheduledVacationOrderRequests read them back.
 * The outgoing members lock on the outgoing dictionary, which also guards the conducted set; the
 * incoming members take no lock.
 */
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Solo.Connector1C.Client
{
    public class FakeConnector1C : IConnector1C
    {
        /// <summary>
        /// Holds a copy of a message plus the time it was marked handled. The constructor copies
        /// the three fields, so the stored object is separate from the one passed in.
        /// </summary>
        public class FakeConnectorMessage : ConnectorMessage
        {
            public DateTime? HandleTime { get; set; }

            public FakeConnectorMessage(ConnectorMessage message)
            {
                this.Id = message.Id;
                this.Type = message.Type;
                this.JsonValue = message.JsonValue;
            }
        }

        /// <summary>
        /// Incoming messages by id. The first message with a given id is kept, and later ones with
        /// that id are dropped even if their JSON differs.
        /// </summary>
        private readonly Dictionary<Guid, FakeConnectorMessage> _incomingMessageById = new();
        /// <summary>
        /// Ids of stored VacationSchedule messages that have been marked conducted. It is read and
        /// written only under the outgoing lock.
        /// </summary>
        private readonly HashSet<Guid> _conductedSchedules = [];
        public IReadOnlyDictionary<Guid, FakeConnectorMessage> IncomingMessageById => _incomingMessageById;
        private readonly Dictionary<Guid, FakeConnectorMessage> _outgoingMessageById = new();
        public IReadOnlyDictionary<Guid, FakeConnectorMessage> OutgoingMessageById => _outgoingMessageById;
        /// <summary>
        /// Only the latest PlanningVacationDays and PlannedVacationsSnapshot messages are kept,
        /// outside the dictionary. They are never marked handled, so every GetPendingMessages call
        /// that asks for their type returns them.
        /// </summary>
        private ConnectorMessage? _planningVacationDays;
        private ConnectorMessage? _plannedVacations;

        public void AddIncomingMessages(List<ConnectorMessage> messages)
        {
            messages.ForEach(x =>
            {
                if (x.Type == ConnectorMessageType.PlannedVacationsSnapshot)
                    _plannedVacations = new ConnectorMessage { Id = x.Id, Type = x.Type, JsonValue = x.JsonValue };
                else if (x.Type == ConnectorMessageType.PlanningVacationDays)
                    _planningVacationDays = new ConnectorMessage
                    {
                        Id = x.Id,
                        Type = x.Type,
                        JsonValue = x.JsonValue,
                    };
                else if (!_incomingMessageById.ContainsKey(x.Id))
                    _incomingMessageById.Add(x.Id, new FakeConnectorMessage(x));
            });
        }

        public Task<List<ConnectorMessage>> GetPendingMessages(
            List<ConnectorMessageType> messageTypes,
            CancellationToken ct)
        {
            // Only these four types are served from the dictionary. For example, asking for
            // VacationOrder and PlanningVacationDays returns the unhandled VacationOrder messages
            // followed by a copy of the latest planning message.
            var availableMessageTypes = new HashSet<ConnectorMessageType>(
                messageTypes.Intersect(
                    new[]
                    {
                        ConnectorMessageType.VacationOrder,
                        ConnectorMessageType.ScheduledVacationOrderResult,
                        ConnectorMessageType.VacationRequest,
                        ConnectorMessageType.SignedVacationOrder,
                    }));
            // Cast keeps the stored FakeConnectorMessage references, so callers receive the live
            // objects. Only messages with no HandleTime pass the filter.
            var pendingMessages = _incomingMessageById.Values
                .Where(x => availableMessageTypes.Contains(x.Type))
                .Where(x => x.HandleTime == null).Cast<ConnectorMessage>().ToList();
            if (messageTypes.Contains(ConnectorMessageType.PlanningVacationDays) &&
                _planningVacationDays != null)
                pendingMessages.Add(new ConnectorMessage
                {
                    Id = _planningVacationDays.Id,
                    Type = _planningVacationDays.Type,
                    JsonValue = _planningVacationDays.JsonValue
                });
            if (messageTypes.Contains(ConnectorMessageType.PlannedVacationsSnapshot) &&
                _plannedVacations != null)
                pendingMessages.Add(new ConnectorMessage
                {
                    Id = _plannedVacations.Id,
                    Type = _plannedVacations.Type,
                    JsonValue = _plannedVacations.JsonValue
                });
            return Task.FromResult(pendingMessages);
        }

        public Task<List<OutgoingMessageStatus>> GetOutgoingMessageStatuses(
            List<Guid> messageIds,
            CancellationToken ct)
        {
            // Cancellation is checked once, before the lock, and the work then runs synchronously.
            ct.ThrowIfCancellationRequested();
            // ToList runs inside the lock, so the lazy Select is fully evaluated while the
            // dictionary and the conducted set are guarded.
            lock (_outgoingMessageById)
                return Task.FromResult(
                    messageIds.Distinct().Select(id =>
                {
                    // Only the three outgoing types count as existing. An id stored under another
                    // type, such as VacationOrder, reports Exists false and null in every other
                    // field.
                    var exists = _outgoingMessageById.TryGetValue(id, out var message)
                        && message.Type is ConnectorMessageType.VacationSchedule
                            or ConnectorMessageType.ScheduledVacationOrderRequest
                            or ConnectorMessageType.SignedScheduledVacationOrder;
                    return new OutgoingMessageStatus
                    {
                        Id = id,
                        Exists = exists,
                        HandleTime = exists ? message!.HandleTime : null,
                        Conducted = exists && _conductedSchedules.Contains(id) ? true : null,
                        JsonValue = exists
                            && message!.Type == ConnectorMessageType.ScheduledVacationOrderRequest
                                ? message.JsonValue
                                : null,
                    };
                }).ToList());
        }

        /// <summary>
        /// Unknown ids are ignored, as are ids whose stored message is not a VacationSchedule.
        /// Marking the same id twice has no further effect.
        /// </summary>
        public void MarkScheduleConducted(Guid id)
        {
            lock (_outgoingMessageById)
                if (_outgoingMessageById.TryGetValue(id, out var message)
                    && message.Type == ConnectorMessageType.VacationSchedule)
                    _conductedSchedules.Add(id);
        }

        /// <summary>
        /// The ??= keeps the first handle time, so confirming an id again does not move it. Unknown
        /// ids are skipped.
        /// </summary>
        public void ConfirmOutgoingMessages(List<Guid> ids, DateTime handleTime)
        {
            lock (_outgoingMessageById)
                foreach (var id in ids)
                    if (_outgoingMessageById.TryGetValue(id, out var message))
                        message.HandleTime ??= handleTime;
        }

        public Task<List<ScheduledVacationOrderRequest>> GetScheduledVacationOrderRequests(
            int offset,
            int count,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Ordering by Id keeps paging the same across calls while the store is unchanged. Skip
            // treats a negative offset as zero, and Take returns nothing for a count of zero or
            // less.
            lock (_outgoingMessageById)
                return Task.FromResult(_outgoingMessageById.Values
                    .Where(x => x.Type == ConnectorMessageType.ScheduledVacationOrderRequest)
                    .OrderBy(x => x.Id).Skip(offset).Take(count)
                    .Select(x => JsonSerializer.Deserialize<ScheduledVacationOrderRequest>(
                        x.JsonValue, Connector1CJsonHelper.Options)!).ToList());
        }

        public Task SendMessages(List<ConnectorMessage> messages, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Messages are handled in list order under one lock. A throw stops the batch, and
            // messages earlier in the list stay stored.
            lock (_outgoingMessageById)
                messages.ForEach(x =>
                {
                    if (x.Type is ConnectorMessageType.ScheduledVacationOrderRequest
                        or ConnectorMessageType.SignedScheduledVacationOrder)
                    {
                        if (x.Type == ConnectorMessageType.ScheduledVacationOrderRequest)
                        {
                            var request = JsonSerializer.Deserialize<ScheduledVacationOrderRequest>(
                                x.JsonValue, Connector1CJsonHelper.Options);
                            ScheduledVacationOrderContract.Validate(request);
                            // The id must equal the one MessageId derives from OperationId and
                            // Revision, so a resend of the same operation and revision has to
                            // reuse that id.
                            if (x.Id != ScheduledVacationOrderContract.MessageId(
                                    request!.OperationId, request.Revision))
                                throw new ArgumentException(
                                    "Invalid scheduled vacation order message ID.");
                        }

                        // Reliable-delivery retry must be idempotent.
                        if (_outgoingMessageById.TryGetValue(x.Id, out var existing))
                        {
                            // A message with the same id, type and exact JSON text is treated as a
                            // retry and skipped. Any difference throws, so a stored order is never
                            // replaced.
                            if (existing.Type != x.Type
                                || existing.JsonValue != x.JsonValue) throw new
                                    InvalidOperationException(
                                    "Conflicting scheduled vacation order.");
                            return;
                        }
                    }

                    // A non-schedule message may not reuse the id of a stored schedule. The
                    // schedule branch below handles the reverse case.
                    if (x.Type != ConnectorMessageType.VacationSchedule
                        && _outgoingMessageById.TryGetValue(x.Id, out var existingMessage)
                        && existingMessage.Type == ConnectorMessageType.VacationSchedule)
                        throw new InvalidOperationException("Conflicting vacation schedule.");
                    if (x.Type == ConnectorMessageType.VacationSchedule)
                    {
                        // A JSON null throws ArgumentException here, and malformed JSON throws
                        // JsonException from Deserialize.
                        var schedule = JsonSerializer.Deserialize<VacationSchedule>(
                            x.JsonValue,
                            Connector1CJsonHelper.Options)
                            ?? throw new ArgumentException("Invalid vacation schedule.");
                        // The embedded Id must match the message id and must not be empty. Each
                        // period needs a contract id, a vacation type and both dates, its start
                        // must not fall after its finish by date, and its day count must be
                        // positive.
                        if (schedule.Id != x.Id || x.Id == Guid.Empty
                            || string.IsNullOrWhiteSpace(
                                schedule.ExternalLegalEntityId)
                            || schedule.DocumentDate == default
                            || schedule.VacationPeriods == null
                            || schedule.VacationPeriods.Any(p =>
                                p == null || string.IsNullOrWhiteSpace(
                                    p.ExternalEmployeeContractId)
                                || p.VacationTypeId == Guid.Empty
                                || p.StartDate == default
                                || p.FinishDate == default
                                || p.StartDate.Date > p.FinishDate.Date
                                || p.DaysCount <= 0))
                            throw new ArgumentException("Invalid vacation schedule.");
                        // Dates are cut to midnight before re-serializing, so a resend that
                        // differs only in time of day produces the same stored JSON.
                        schedule.DocumentDate = schedule.DocumentDate.Date;
                        schedule.VacationPeriods.ForEach(p =>
                        {
                            p.StartDate = p.StartDate.Date;
                            p.FinishDate = p.FinishDate.Date;
                        });
                        // Comparison and storage use this re-serialized text rather than the
                        // caller's raw JSON, so differences in whitespace or property casing are
                        // not conflicts.
                        var json = JsonSerializer.Serialize(
                            schedule, Connector1CJsonHelper.Options);
                        // An identical resend falls through here and is not added a second time.
                        if (_outgoingMessageById.TryGetValue(x.Id, out var existing)
                            && (existing.Type != x.Type || existing.JsonValue != json))
                            throw new InvalidOperationException(
                                "Conflicting vacation schedule.");
                        // x is replaced so that the stored copy carries the normalized JSON. The
                        // caller's message object is left unchanged.
                        x = new ConnectorMessage
                        {
                            Id = x.Id,
                            Type = x.Type,
                            JsonValue = json,
                        };
                    }
                    // For types not handled above, the first message with a given id is kept and
                    // later ones are silently dropped.
                    if (!_outgoingMessageById.ContainsKey(x.Id))
                        _outgoingMessageById.Add(x.Id, new FakeConnectorMessage(x));
                });
            return Task.CompletedTask;
        }

        public Task ConfirmProcessedMessages(List<Guid> processedMessagesIds, CancellationToken ct)
        {
            // Takes no lock and stamps local time with DateTime.Now, overwriting any earlier time
            // when an id is confirmed again. Unknown ids and the two single-slot messages are not
            // affected.
            foreach (var id in processedMessagesIds)
            {
                if (_incomingMessageById.TryGetValue(id, out var message))
                {
                    message.HandleTime = DateTime.Now;
                }
            }
            return Task.CompletedTask;
        }
    }
}
