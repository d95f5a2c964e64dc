// Stand-in for the connector server, which can't be had here: its state is one FakeConnector1C,
// served on the five routes that Connector1C calls, plus three routes for the server's own side.
using Solo.Connector1C.Client;
using Solo.Connector1C.Client.Types;

var app = WebApplication.Create(args);
var connector = new FakeConnector1C();

async Task<T> Read<T>(HttpRequest request) =>
    (await request.ReadFromJsonAsync<T>(Connector1CJsonHelper.Options, request.HttpContext.RequestAborted))!;
IResult Json(object value) => Results.Json(value, Connector1CJsonHelper.Options);

app.MapPost("api/v1/getMessages", async (HttpRequest request, CancellationToken ct) =>
    Json(await connector.GetPendingMessages(await Read<List<ConnectorMessageType>>(request), ct)));
app.MapPost("api/v1/sendMessages", async (HttpRequest request, CancellationToken ct) =>
{
    try
    {
        await connector.SendMessages(await Read<List<ConnectorMessage>>(request), ct);
        return Results.Ok();
    }
    catch (Exception e) when (e is ArgumentException or InvalidOperationException)
    {
        return Results.BadRequest(e.Message);
    }
});
app.MapPost("api/v1/confirmProcessedMessages", async (HttpRequest request, CancellationToken ct) =>
    await connector.ConfirmProcessedMessages(await Read<List<Guid>>(request), ct));
app.MapPost("api/v1/getOutgoingMessageStatuses", async (HttpRequest request, CancellationToken ct) =>
    Json(await connector.GetOutgoingMessageStatuses(await Read<List<Guid>>(request), ct)));
app.MapGet("api/v1/scheduledVacationOrderRequests", async (int offset, int count, CancellationToken ct) =>
    Json(await connector.GetScheduledVacationOrderRequests(offset, count, ct)));

// The server's own side.
app.MapPost("stub/incomingMessages", async (HttpRequest request) =>
    connector.AddIncomingMessages(await Read<List<ConnectorMessage>>(request)));
app.MapPost("stub/confirmOutgoingMessages", async (HttpRequest request) =>
    connector.ConfirmOutgoingMessages(await Read<List<Guid>>(request), DateTime.Now));
app.MapPost("stub/conductSchedule/{id:guid}", (Guid id) => connector.MarkScheduleConducted(id));

app.Run();
