/*
 * End-to-end tests that start the example Program in memory through WebApplicationFactory, so
 * routing, Swagger, paging, call logging, API keys, validation and exception mapping are checked
 * as a real service wires them. Test services replace the message bus with the MassTransit test
 * harness, register CountingJob, and add a startup filter that gives every request a loopback peer
 * address. xUnit builds a new instance, and so a new host, for each test, and Dispose shuts it
 * down. The LegacyConfig collection keeps these tests from running in parallel with the other
 * tests in that collection, which matters because one of them sets a process-wide environment
 * variable.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MassTransit;
using MassTransit.Testing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Utilities;

namespace Valmedex.Corelib.Tests;

/// <summary>
/// Runs the example's Program, which wires the library the way a service does.
/// </summary>
[Collection("LegacyConfig")]
public sealed class ExampleHostTests : IDisposable
{
    /// <summary>
    /// ConfigureTestServices runs after the Program's own registrations, so these replace or add to
    /// them. The host is built lazily on the first CreateClient or Services call.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>()
        .WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services
            .AddMassTransitTestHarness()
            // Job discovery sees every loaded assembly, and this test assembly holds a cron job too.
            .AddTransient<CountingJob>()
            .AddSingleton<IStartupFilter, LoopbackClient>()));

    /// <summary>
    /// The test server leaves the peer address empty; a real connection always has one.
    /// </summary>
    private sealed class LoopbackClient : IStartupFilter
    {
        /// <summary>
        /// The middleware is added before next(app) runs, so it sits ahead of every middleware the
        /// Program adds, and all of them see the loopback address.
        /// </summary>
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress = IPAddress.Loopback;
                return nextMiddleware(context);
            });
            next(app);
        };
    }

    public void Dispose() => _factory.Dispose();

    [Fact]
    public async Task Versioned_routing_serves_v1_and_refuses_an_unknown_version()
    {
        var client = _factory.CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/Sample/numbers")).StatusCode);
        // Only the 4xx range is asserted, not an exact status, for a version that no controller
        // declares.
        var unknown = await client.GetAsync("/api/v7/Sample/numbers");
        Assert.False(unknown.IsSuccessStatusCode);
        Assert.InRange((int)unknown.StatusCode, 400, 499);
    }

    [Fact]
    public async Task Swagger_document_carries_versions_in_paths_and_the_Bearer_requirement()
    {
        var document = await _factory.CreateClient().GetFromJsonAsync<JsonElement>("/swagger/v1/swagger.json");
        var paths = document.GetProperty("paths");

        // The path key has no "/api" prefix. That prefix is moved into the per-path servers entry,
        // and the version route parameter is filled in, so the operation text has no "version"
        // parameter left.
        Assert.True(paths.TryGetProperty("/v1/Sample/numbers", out var numbers));
        Assert.Equal("/api/", numbers.GetProperty("servers")[0].GetProperty("url").GetString());
        Assert.DoesNotContain("version", numbers.GetProperty("get").ToString());
        // The authorized action documents 401 and 403 and carries a Bearer security requirement,
        // while the anonymous numbers action has none.
        var me = paths.GetProperty("/v1/Sample/me").GetProperty("get");
        Assert.True(me.GetProperty("responses").TryGetProperty("401", out _));
        Assert.True(me.GetProperty("responses").TryGetProperty("403", out _));
        Assert.True(me.GetProperty("security")[0].TryGetProperty("Bearer", out _));
        Assert.False(paths.GetProperty("/v1/Sample/numbers").GetProperty("get").TryGetProperty("security", out _));
    }

    [Fact]
    public async Task Paged_action_returns_its_next_and_previous_links_inside_the_envelope()
    {
        var body = await _factory.CreateClient().GetFromJsonAsync<JsonElement>("/api/v1/Sample/numbers?pageNumber=2&pageSize=5");

        Assert.True(body.GetProperty("isSuccess").GetBoolean());
        // Page 2 at size 5 skips the first five numbers and gives 6 through 10. Five total pages
        // at size 5 means the sample holds 21 to 25 numbers.
        Assert.Equal([6, 7, 8, 9, 10], body.GetProperty("data").GetProperty("items").EnumerateArray().Select(i => i.GetInt32()));
        var paging = body.GetProperty("data").GetProperty("paging");
        // The links keep the route and swap only pageNumber, here 1 and 3 around page 2. The JSON
        // property names are matched exactly as the server writes them.
        Assert.EndsWith("/api/v1/Sample/numbers?pageNumber=1&pageSize=5", paging.GetProperty("previousePageLink").GetString());
        Assert.EndsWith("/api/v1/Sample/numbers?pageNumber=3&pageSize=5", paging.GetProperty("nextPageLink").GetString());
        Assert.Equal(5, paging.GetProperty("totalPages").GetInt32());
    }

    [Fact]
    public async Task Response_time_header_is_set_the_call_log_is_published_and_a_bad_fingerprint_is_refused()
    {
        var client = _factory.CreateClient();
        var harness = _factory.Services.GetRequiredService<ITestHarness>();
        var payload = "browser-1";
        // A valid fingerprint is the payload followed by the first five characters of the
        // payload's MD5 hash, the same rule MD5HashUtils.IsMD5SuffixValid checks.
        var fingerprint = payload + MD5HashUtils.ComputeMd5Hash(payload)![..5];

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/Sample/numbers?pageNumber=1&pageSize=2");
        request.Headers.Add("Fingerprint", fingerprint);
        var response = await client.SendAsync(request);

        Assert.True(long.TryParse(response.Headers.GetValues("X-Response-Time-ms").Single(), out _));
        // The harness records every published message. The call log must carry the fingerprint,
        // the raw query string with its leading '?', and the final 200 status.
        Assert.True(await harness.Published.Any<ISendUserCallLogRequest>(message =>
            message.Context.Message.Fingerprint == fingerprint
            && message.Context.Message.Querystring == "?pageNumber=1&pageSize=2"
            && message.Context.Message.ResponseStatusCode == 200));

        var forged = new HttpRequestMessage(HttpMethod.Get, "/api/v1/Sample/numbers");
        // "00000" does not match the hash prefix, and the host answers the forged fingerprint with
        // a 500, not a 4xx.
        forged.Headers.Add("Fingerprint", payload + "00000");
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.SendAsync(forged)).StatusCode);
        // Swagger requests bypass the response-time middleware, while the Hangfire dashboard is
        // served under /hangfire.
        Assert.False((await client.GetAsync("/swagger/v1/swagger.json")).Headers.Contains("X-Response-Time-ms"));
        Assert.Contains("Valmedex Hangfire Dashboard", await client.GetStringAsync("/hangfire"));
    }

    [Fact]
    public async Task ApiKey_Internal_ModelStateValidator_and_AppException_answer_through_the_host()
    {
        // The double underscore maps to the SecuritySettings:ApiKey configuration key. It is set
        // before CreateClient builds the host, and it stays set for the rest of the process.
        Environment.SetEnvironmentVariable("SecuritySettings__ApiKey", "example-api-key");
        var client = _factory.CreateClient();

        // Sends a GET with at most one header and returns only the status, so each access rule
        // below fits on one line.
        async Task<HttpStatusCode> Get(string path, string? header = null, string? value = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (header is not null) request.Headers.Add(header, value);
            return (await client.SendAsync(request)).StatusCode;
        }

        Assert.Equal(HttpStatusCode.OK, await Get("/api/v1/Sample/partner", "X-API-Key", "example-api-key"));
        Assert.Equal(HttpStatusCode.Unauthorized, await Get("/api/v1/Sample/partner", "X-API-Key", "wrong"));
        Assert.Equal(HttpStatusCode.Unauthorized, await Get("/api/v1/Sample/partner"));
        // The internal secret is the value the example's configuration accepts. For a wrong or
        // missing secret the test asserts only that the answer is not 200.
        Assert.Equal(HttpStatusCode.OK, await Get("/api/v1/Sample/internal", "X-Internal-Secret", "example-internal-secret"));
        Assert.NotEqual(HttpStatusCode.OK, await Get("/api/v1/Sample/internal", "X-Internal-Secret", "guess"));
        Assert.NotEqual(HttpStatusCode.OK, await Get("/api/v1/Sample/internal"));

        // Model validation fails before the action runs. The 400 body is an ApiResult whose data
        // is keyed by the property name "Email".
        var invalid = await client.PostAsJsonAsync("/api/v1/Sample/contacts", new { email = "not-an-email" });
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        var result = await invalid.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal((int)ApiResultStatusCode.BadRequest, result.GetProperty("statusCode").GetInt32());
        Assert.True(result.GetProperty("data").TryGetProperty("Email", out _));
        var valid = await client.PostAsJsonAsync("/api/v1/Sample/contacts", new { email = "a@b.test" });
        Assert.Equal("a@b.test", (await valid.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetString());

        var failure = await client.GetAsync("/api/v1/Sample/fail");
        Assert.Equal(HttpStatusCode.Conflict, failure.StatusCode);
        // AppException text is built as the ApiResultStatusCode name, a colon, and the message,
        // and its own HTTP status (409) is kept.
        Assert.Equal("LogicError: Sample failure", (await failure.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }
}
