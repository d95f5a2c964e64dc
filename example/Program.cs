// Sends a vacation schedule and an order request to the connector server given as the argument,
// prints their statuses, then fetches, reads and confirms the incoming messages.
using Microsoft.Extensions.DependencyInjection;
using Solo.Connector1C.Client;
using Solo.Connector1C.Client.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;

var services = new ServiceCollection();
// new Uri throws UriFormatException unless args[0] is an absolute URI; it becomes the base address
// that the connector's relative routes resolve against.
services.AddConnector1C(new Uri(args[0]));
var connector = services.BuildServiceProvider().GetRequiredService<IConnector1C>();
var ct = CancellationToken.None;
// Payloads are written with the options the stub and the tests read them with, so enum names and
// dates agree on both ends.
string ToJson(object value) => JsonSerializer.Serialize(value, Connector1CJsonHelper.Options);

// Fixed ids and dates, so that a second run resends the same messages.
var schedule = new VacationSchedule
{
    Id = Guid.Parse("5f1d2c3a-0000-4000-8000-000000000001"),
    ExternalLegalEntityId = "LE-001",
    DocumentDate = new DateTime(2026, 12, 1),
    VacationPeriods =
    {
        new VacationSchedulePeriod
        {
            // FinishDate counts as the last day off: 1 to 14 July gives 14 days, 2 to 8 August
            // gives 7.
            ExternalEmployeeContractId = "EC-001",
            VacationTypeId = Guid.Parse("5f1d2c3a-0000-4000-8000-0000000000aa"),
            StartDate = new DateTime(2027, 7, 1),
            FinishDate = new DateTime(2027, 7, 14),
            DaysCount = 14,
        },
        new VacationSchedulePeriod
        {
            ExternalEmployeeContractId = "EC-002",
            VacationTypeId = Guid.Parse("5f1d2c3a-0000-4000-8000-0000000000aa"),
            StartDate = new DateTime(2027, 8, 2),
            FinishDate = new DateTime(2027, 8, 8),
            DaysCount = 7,
        },
    },
};
// ScheduledVacationOrderContract.Validate rejects an empty OperationId or a Revision below 1.
var request = new ScheduledVacationOrderRequest
{
    OperationId = Guid.Parse("5f1d2c3a-0000-4000-8000-000000000002"),
    Revision = 1,
};
// The id is MD5 of the UTF-8 text scheduled-vacation-order|operation id|1; its 16 bytes make 32
// hex digits, which Guid.Parse reads as a Guid, so every run gets the same id.
var requestId = ScheduledVacationOrderContract.MessageId(request.OperationId, request.Revision);
// One call carries both: the schedule under its own Id, the request under the derived id, which
// the fake requires for that type.
await connector.SendMessages(new List<ConnectorMessage>
{
    new() { Id = schedule.Id, Type = ConnectorMessageType.VacationSchedule, JsonValue = ToJson(schedule) },
    new() { Id = requestId, Type = ConnectorMessageType.ScheduledVacationOrderRequest, JsonValue = ToJson(request) },
}, ct);
Console.WriteLine($"Sent schedule {schedule.Id} and order request {requestId}");

foreach (var sent in await connector.GetScheduledVacationOrderRequests(0, 10, ct))
    Console.WriteLine($"Order request: operation {sent.OperationId}, revision {sent.Revision}");
// A null HandleTime, Conducted or JsonValue means not yet confirmed, not reported or no payload
// returned, hence the fallbacks.
foreach (var status in await connector.GetOutgoingMessageStatuses(new List<Guid> { schedule.Id, requestId }, ct))
    Console.WriteLine($"Status of {status.Id}: exists {status.Exists}, handled {status.HandleTime?.ToString("s") ?? "not yet"}, "
        + $"conducted {status.Conducted?.ToString() ?? "not reported"}, payload {status.JsonValue ?? "none"}");

// Only incoming types are asked for; the three outgoing ones are left out.
var pending = await connector.GetPendingMessages(new List<ConnectorMessageType>
{
    ConnectorMessageType.VacationOrder, ConnectorMessageType.ScheduledVacationOrderResult,
    ConnectorMessageType.VacationRequest, ConnectorMessageType.SignedVacationOrder,
    ConnectorMessageType.PlanningVacationDays, ConnectorMessageType.PlannedVacationsSnapshot,
}, ct);
Console.WriteLine($"Pending messages: {pending.Count}");
foreach (var message in pending)
{
    Console.WriteLine($"{message.Type} {message.Id}");
    // This type carries a JSON array, while a snapshot is one object with Items.
    if (message.Type == ConnectorMessageType.PlanningVacationDays)
        foreach (var days in JsonSerializer.Deserialize<List<PlanningVacationDays>>(message.JsonValue, Connector1CJsonHelper.Options)!)
            Console.WriteLine($"  contract {days.EmployeeContractExternalId}: {days.DaysCount} days of type {days.VacationTypeId}, used {days.IsUsed}");
    else if (message.Type == ConnectorMessageType.PlannedVacationsSnapshot)
    {
        var snapshot = JsonSerializer.Deserialize<PlannedVacationsSnapshot>(message.JsonValue, Connector1CJsonHelper.Options)!;
        Console.WriteLine($"  ready {snapshot.IsReady}, covers all source {snapshot.CoversAllSource}");
        // The catalog id depends on the day of StartDate, not its time.
        foreach (var vacation in snapshot.Items)
            Console.WriteLine($"  {vacation.StartDate:yyyy-MM-dd}..{vacation.FinishDate:yyyy-MM-dd}, {vacation.DaysCount} days, catalog id "
                + PlannedVacationIdentity.CreateCatalogId(vacation.LegalEntityExternalId, vacation.EmployeeContractExternalId,
                    vacation.VacationTypeId, vacation.StartDate));
    }
    else
        Console.WriteLine($"  {message.JsonValue}");
}
// Confirming only after every message was printed means a failure above leaves all of them
// unconfirmed, to be offered again.
await connector.ConfirmProcessedMessages(pending.Select(m => m.Id).ToList(), ct);
Console.WriteLine($"Confirmed {pending.Count} messages");
