// Stand-in for Serilog.Sinks.BrowserConsole and Serilog.Sinks.BrowserHttp: console output and batched JSON posts of log events.
using System.Net.Http.Json;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class BrowserSinkExtensions
    {
        public static LoggerConfiguration BrowserConsole(this LoggerSinkConfiguration sinkConfiguration, LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum) =>
            sinkConfiguration.Sink(new Sinks.BrowserConsole.BrowserConsoleSink(), restrictedToMinimumLevel);

        public static LoggerConfiguration BrowserHttp(this LoggerSinkConfiguration sinkConfiguration, LoggingLevelSwitch controlLevelSwitch, string endpointUrl) =>
            sinkConfiguration.Sink(new Sinks.BrowserHttp.BrowserHttpSink(endpointUrl),
                new BatchingOptions { BatchSizeLimit = 100, BufferingTimeLimit = TimeSpan.FromSeconds(2) }, LevelAlias.Minimum, controlLevelSwitch);
    }
}

namespace Serilog.Sinks.BrowserConsole
{
    /// <summary>Writes each event as one line; Console output goes to the browser console in WebAssembly.</summary>
    public class BrowserConsoleSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            // The line format is fixed here and the level is spelled out in full. The real
            // BrowserConsole sink takes an output template and writes through the browser's
            // JavaScript console API.
            Console.WriteLine($"[{logEvent.Timestamp:HH:mm:ss} {logEvent.Level}] {logEvent.RenderMessage()}");
            if (logEvent.Exception != null) Console.WriteLine(logEvent.Exception);
        }
    }
}

namespace Serilog.Sinks.BrowserHttp
{
    /// <summary>Posts {"events":[{Timestamp, Level, MessageTemplate, RenderedMessage, Exception, Properties}]} to the endpoint; failures are ignored.</summary>
    public class BrowserHttpSink : IBatchedLogEventSink
    {
        private static readonly HttpClient Client = new();
        private readonly string endpointUrl;

        public BrowserHttpSink(string endpointUrl) => this.endpointUrl = endpointUrl;

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var events = batch.Select(e => new
            {
                Timestamp = e.Timestamp,
                Level = e.Level.ToString(),
                MessageTemplate = e.MessageTemplate.Text,
                RenderedMessage = e.RenderMessage(),
                Exception = e.Exception?.ToString(),
                Properties = e.Properties.ToDictionary(p => p.Key, p => p.Value is ScalarValue s ? s.Value?.ToString() : p.Value.ToString())
            });
            try { await Client.PostAsJsonAsync(endpointUrl, new { events }); }
            catch (Exception) { }
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;
    }
}
