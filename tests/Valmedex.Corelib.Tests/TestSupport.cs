/*
 * Shared test infrastructure: TestApp builds and starts a web application on the ASP.NET Core
 * in-memory test server, ListLoggerProvider collects formatted log lines with their active scopes,
 * and LocalHttpServer is a real loopback HTTP listener that queues each incoming request and
 * answers through a caller-supplied handler.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Valmedex.Corelib.Configurations;

namespace Valmedex.Corelib.Tests;

/// <summary>
/// Starts a web application on the in-memory test server.
/// </summary>
internal static class TestApp
{
    /// <summary>
    /// configure runs against the builder before Build and pipeline against the built app before
    /// StartAsync; the environment defaults to Production.
    /// </summary>
    public static async Task<WebApplication> StartAsync(
        Action<WebApplicationBuilder> configure, Action<WebApplication> pipeline, string environment = "Production")
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.WebHost.UseTestServer();
        // Providers are cleared before configure runs, so a test can add a provider of its own,
        // such as ListLoggerProvider, and receive the logs.
        builder.Logging.ClearProviders();
        configure(builder);
        var app = builder.Build();
        pipeline(app);
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// The controllers of this assembly; some derive from the library's versioned base controllers.
    /// </summary>
    public static void AddTestControllers(IServiceCollection services)
    {
        services.AddControllers().AddApplicationPart(typeof(TestApp).Assembly);
        services.AddCustomApiVersioning();
    }
}

/// <summary>
/// Keeps every log line with the scopes it was written in.
/// </summary>
internal sealed class ListLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    /// <summary>
    /// The logging factory can swap this in through SetScopeProvider, so scopes pushed by any
    /// logger are recorded.
    /// </summary>
    private IExternalScopeProvider _scopes = new LoggerExternalScopeProvider();
    public ConcurrentQueue<string> Lines { get; } = new();

    public ILogger CreateLogger(string categoryName) => new Logger(this);
    public void SetScopeProvider(IExternalScopeProvider scopeProvider) => _scopes = scopeProvider;
    public void Dispose() { }

    private sealed class Logger(ListLoggerProvider owner) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => owner._scopes.Push(state);
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            var line = new StringBuilder(formatter(state, exception));
            // Each active scope is appended to the message after " | ".
            owner._scopes.ForEachScope((scope, builder) => builder.Append(" | ").Append(scope), line);
            owner.Lines.Enqueue(line.ToString());
        }
    }
}

/// <summary>
/// A small HTTP server on 127.0.0.1 that records each request and answers through a handler.
/// </summary>
internal sealed class LocalHttpServer : IDisposable
{
    public sealed record Request(string Method, string PathAndQuery, Dictionary<string, string> Headers, string Body);

    private readonly HttpListener _listener = new();
    private readonly Func<Request, (int Status, string Body, Dictionary<string, string>? Headers)> _handler;

    public LocalHttpServer(Func<Request, (int Status, string Body, Dictionary<string, string>? Headers)> handler)
    {
        _handler = handler;
        // Binding to port 0 lets the OS pick a free port; the probe is stopped so that
        // HttpListener can claim that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        // The serve loop runs in the background for the listener's lifetime.
        _ = Task.Run(ServeAsync);
    }

    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";
    public BlockingCollection<Request> Requests { get; } = new();

    private async Task ServeAsync()
    {
        // Requests are handled one at a time: the next context is awaited only after the previous
        // response is closed.
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // After Dispose closes the listener, the pending wait throws and the loop ends.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            var input = context.Request.Headers["Content-Encoding"] == "gzip"
                ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress)
                : context.Request.InputStream;
            using var reader = new StreamReader(input, Encoding.UTF8);
            // Header lookups ignore case.
            var request = new Request(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                context.Request.Headers.AllKeys.ToDictionary(key => key!, key => context.Request.Headers[key]!, StringComparer.OrdinalIgnoreCase),
                await reader.ReadToEndAsync());
            // The request is queued before the handler runs, so Next can return it even if the
            // handler throws.
            Requests.Add(request);
            var (status, body, headers) = _handler(request);
            context.Response.StatusCode = status;
            foreach (var (name, value) in headers ?? [])
                context.Response.Headers[name] = value;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Waits up to the given seconds for the next recorded request in arrival order, and throws
    /// TimeoutException if none arrives.
    /// </summary>
    public Request Next(int seconds = 10) =>
        Requests.TryTake(out var request, TimeSpan.FromSeconds(seconds)) ? request : throw new TimeoutException("No request arrived.");

    public void Dispose() => _listener.Close();
}
