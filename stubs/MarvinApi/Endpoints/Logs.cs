// Stands in for the product's backend log store (Application Insights behind ILogViewApi) and the client-log ingestion endpoint.
using Marvin.Models.Dtos;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static partial class PeopleEndpoints
{
    /// <summary>Severity as the log viewer counts it: 0 Verbose, 1 Information, 2 Warning, 3 Error, 4 Critical.</summary>
    private static int Severity(string level) => level switch
    {
        "Information" => 1, "Warning" => 2, "Error" => 3, "Fatal" or "Critical" => 4, _ => 0
    };

    public static void AddLog(this Store store, AzureLogInformationDto entry)
    {
        lock (store)
        {
            store.Logs.Add(entry);
            // Only the latest 10000 entries are kept, with the oldest dropped first, whereas
            // Application Insights keeps log data for a retention period rather than up to a fixed
            // count.
            if (store.Logs.Count > 10000) store.Logs.RemoveAt(0);
        }
    }

    private static void MapLogs(this WebApplication app)
    {
        // The latest entries at or above the severity, newest first.
        app.MapGet("/api/logs", (int amount, int minimumSeverityLevel, Store store) =>
        {
            lock (store)
                return store.Logs.Where(l => l.SeverityLevel >= minimumSeverityLevel).OrderByDescending(l => l.TimestampUTC).Take(Math.Max(amount, 0)).ToList();
        }).RequireAuthorization();

        // The client's Serilog HTTP sink posts {"events":[...]} without a bearer token.
        app.MapPost("/api/ingest", (IngestBatch batch, HttpContext context, Store store) =>
        {
            foreach (var e in batch.Events ?? new())
                store.AddLog(new AzureLogInformationDto
                {
                    TimestampUTC = e.Timestamp.UtcDateTime, SeverityLevel = Severity(e.Level),
                    Message = e.Exception == null ? e.RenderedMessage ?? e.MessageTemplate : $"{e.RenderedMessage ?? e.MessageTemplate}\n{e.Exception}",
                    ClientType = "Browser", ClientIP = context.Connection.RemoteIpAddress?.ToString(), DeviceName = context.Request.Headers.UserAgent.ToString()
                });
            return Results.Ok();
        });
    }

    public class IngestBatch
    {
        public List<IngestEvent> Events { get; set; }
    }

    public class IngestEvent
    {
        public DateTimeOffset Timestamp { get; set; }
        public string Level { get; set; }
        public string MessageTemplate { get; set; }
        public string RenderedMessage { get; set; }
        public string Exception { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}

/// <summary>Keeps the backend's own log events in the store, next to the ingested client events.</summary>
public class StoreLoggerProvider(Store store) : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new StoreLogger(store, categoryName);

    public void Dispose() { }

    private class StoreLogger(Store store, string category) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
            store.AddLog(new AzureLogInformationDto
            {
                TimestampUTC = DateTime.UtcNow, SeverityLevel = logLevel switch { LogLevel.Information => 1, LogLevel.Warning => 2, LogLevel.Error => 3, LogLevel.Critical => 4, _ => 0 },
                Message = $"{category}: {formatter(state, exception)}" + (exception == null ? "" : $"\n{exception}"),
                ClientType = "Server", DeviceName = Environment.MachineName
            });
    }
}
