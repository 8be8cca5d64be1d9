using System.Net;
using System.Reflection;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Valmedex.Corelib.Filters;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Helpers.Extensions;
using Valmedex.Corelib.Scheduler;
using static Valmedex.Corelib.Helpers.TempFeatureUsage;

namespace Valmedex.Corelib.Tests;

/// <summary>
/// Endpoint that the feature-usage test calls over HTTP. Its attribute records VisitGraph with
/// version 2 for the calling user on every request.
/// </summary>
[ApiController]
[Route("features")]
public class FeatureController : ControllerBase
{
    [HttpGet("graph")]
    [LogFeatureUsage(LogableFeatures.VisitGraph, 2)]
    public IActionResult Graph() => Ok("graph");
}

/// <summary>
/// Tests that change the process-wide legacy helper settings run one at a time.
/// </summary>
[CollectionDefinition("LegacyConfig", DisableParallelization = true)]
public class LegacyConfigCollection;

/// <summary>
/// This class shares the non-parallel collection with SchedulerTests, so no two of these tests
/// change the shared settings at the same time.
/// </summary>
[Collection("LegacyConfig")]
public class LegacyHelperTests
{
    /// <summary>
    /// Reflection handle to TempFeatureUsage's private static driver. Clearing it makes the next
    /// instance build a driver from the current settings instead of reusing one made under earlier
    /// settings.
    /// </summary>
    private static readonly FieldInfo SharedDriver = typeof(TempFeatureUsage).GetField("_driver", BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>
    /// The cached driver is cleared first and the new settings installed second. The
    /// ServiceCollection is thrown away; the call matters only for the shared settings it installs.
    /// </summary>
    private static void UseLegacySettings(Dictionary<string, string?> settings)
    {
        SharedDriver.SetValue(null, null);
        new ServiceCollection().AddValmedexLegacyHelpers(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
    }

    [Fact]
    public async Task LogFeatureUsage_logs_each_call_and_the_used_features_come_back_with_their_latest_version()
    {
        UseLegacySettings(new()
        {
            ["ValmedexLegacyHelpers:Neo4jUri"] = "bolt://127.0.0.1:7687",
            ["ValmedexLegacyHelpers:Neo4jUsername"] = "neo4j",
            ["ValmedexLegacyHelpers:Neo4jPassword"] = "secret"
        });
        // The Test authentication scheme turns the X-Test-User header into the request's user.
        // That is why the three visits below are recorded for user 501.
        await using var app = await TestApp.StartAsync(builder =>
        {
            TestApp.AddTestControllers(builder.Services);
            builder.Services.AddAuthentication("Test").AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, HeaderAuthenticationHandler>("Test", null);
        }, app =>
        {
            app.UseAuthentication();
            app.MapControllers();
        });

        // Three identical visits still yield only one VisitGraph entry further down, so used
        // features are grouped by name.
        for (var i = 0; i < 3; i++)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/features/graph");
            request.Headers.Add("X-Test-User", "501");
            Assert.Equal(HttpStatusCode.OK, (await app.GetTestClient().SendAsync(request)).StatusCode);
        }

        var usage = new TempFeatureUsage();
        // VisitGeo is logged with version 1 and then version 4; the query reports 4.
        await usage.LogFeatureUsageAsync(501, LogableFeatures.VisitGeo, 1);
        await usage.LogFeatureUsageAsync(501, LogableFeatures.VisitGeo, 4);
        // User 777's usage must not appear among user 501's features.
        await usage.LogFeatureUsageAsync(777, LogableFeatures.HSPage, 1);

        var features = (await usage.GetUsedFeatures(501)).OrderBy(f => f.FeatureName).ToList();
        Assert.Equal(2, features.Count);
        Assert.Equal(("VisitGeo", 4), (features[0].FeatureName, features[0].Version));
        Assert.Equal(("VisitGraph", 2), (features[1].FeatureName, features[1].Version));
        // A user who never logged anything gets an empty list.
        Assert.Empty(await usage.GetUsedFeatures(502));
    }

    [Fact]
    public void TempFeatureUsage_without_Neo4j_settings_throws_its_message()
    {
        // With no Neo4j settings, the constructor throws, and the message names the missing
        // ValmedexLegacyHelpers:Neo4jUri key.
        UseLegacySettings(new());
        var error = Assert.Throws<InvalidOperationException>(() => new TempFeatureUsage());
        Assert.Contains("ValmedexLegacyHelpers:Neo4jUri", error.Message);
    }

    [Fact]
    public async Task Static_helpers_call_n8n_and_take_their_offline_branches()
    {
        // The server replies with the path it received, so the helper's result shows the exact URL
        // it built.
        using var n8n = new LocalHttpServer(request => (200, "hooked " + request.PathAndQuery, null));
        UseLegacySettings(new() { ["ValmedexLegacyHelpers:N8nBaseUrl"] = n8n.BaseUrl + "/" });
        Assert.Equal("hooked /webhook/signup?a=1&b=2", await StaticHelpers.N8N("signup", "a=1", "b=2"));

        // With no KavenegarApiKey configured, SMSAsync throws, and the message names the key.
        var sms = await Assert.ThrowsAsync<InvalidOperationException>(() => StaticHelpers.SMSAsync("09120000000", "hi"));
        Assert.Contains("KavenegarApiKey", sms.Message);
        // BaleAsync without any settings completes without throwing.
        await StaticHelpers.BaleAsync("nobody listens");
        // Require throws for an absent value and names the key in its message.
        var payPing = Assert.Throws<InvalidOperationException>(() => ValmedexLegacyConfig.Require(ValmedexLegacyConfig.Current.PayPingToken, "PayPingToken"));
        Assert.Contains("PayPingToken", payPing.Message);
    }
}

public class CallApiTests
{
    [Fact]
    public async Task GetSyncAsync_retries_transient_failures_and_reads_the_body()
    {
        // calls is updated with Interlocked because the server may handle requests on other
        // threads. The first two calls get 503 and the third gets a 200 JSON body with failed set
        // to 0.
        var calls = 0;
        using var server = new LocalHttpServer(_ => Interlocked.Increment(ref calls) < 3
            ? (503, "busy", null)
            : (200, "{\"failed\":0,\"_id\":7}", null));

        // The helper retries the two 503 replies and succeeds on the third call, and exactly 3
        // calls show that it stops retrying after success.
        Assert.True(await CallApi.GetSyncAsync(server.BaseUrl + "/sync"));
        Assert.Equal(3, calls);

        // A 200 reply whose body has failed set to 1 yields false, so the result depends on the
        // body as well as the status code.
        using var failing = new LocalHttpServer(_ => (200, "{\"failed\":1}", null));
        Assert.False(await CallApi.GetSyncAsync(failing.BaseUrl + "/sync"));
    }
}

public class CompanyCacheQueueTests
{
    [Theory]
    [InlineData("UpdateCompanySearch.txt")]
    [InlineData("CompanyCacheInvalidate.txt")]
    public void Company_ids_are_queued_to_their_file_only_for_real_ids(string fileName)
    {
        // Both helpers share one signature, so the theory picks the one that matches the file name
        // being checked.
        Func<HttpClient, long, bool> queue = fileName == "UpdateCompanySearch.txt"
            ? InvalidateCompanyCacheHelper.QueueUpdateCompanySearch
            : InvalidateCompanyCacheHelper.QueueInvalidateCompanyData;
        // The queue file is expected in the current directory and is deleted first so earlier runs
        // leave nothing behind.
        var file = Path.Combine(Directory.GetCurrentDirectory(), fileName);
        File.Delete(file);
        using var client = new HttpClient();

        // Id 999 is accepted (returns true) but writes nothing: the file is still absent
        // afterwards.
        Assert.True(queue(client, 999));
        Assert.False(File.Exists(file));
        Assert.True(queue(client, 1500));
        Assert.True(queue(client, 1500));
        // Id 1500 queued twice appears twice, each followed by CRLF, so ids are appended without
        // de-duplication.
        Assert.Equal("1500\r\n1500\r\n", File.ReadAllText(file));
        File.Delete(file);
    }
}

/// <summary>
/// EVERY_HOUR is registered with Hangfire as "0 * * * *", as the scheduler test asserts.
/// </summary>
[Cron(CronExpression.EVERY_HOUR)]
public class CountingJob : ICronJob
{
    /// <summary>
    /// Static run counter so the test can see executions made by Hangfire's worker. Interlocked
    /// keeps the worker's increment and the test's reads consistent.
    /// </summary>
    public static int Runs;

    public Task ExecuteAsync()
    {
        Interlocked.Increment(ref Runs);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Implements ICronJob without a Cron attribute; the scheduler test checks that such a job is not
/// registered.
/// </summary>
public class UnscheduledJob : ICronJob
{
    public Task ExecuteAsync() => Task.CompletedTask;
}

[Collection("LegacyConfig")]
public class SchedulerTests
{
    [Fact]
    public async Task ValmedexHostedService_registers_Cron_jobs_in_Tehran_time_and_runs_them_when_triggered()
    {
        using var host = Host.CreateDefaultBuilder()
            .ValmedexHostedService<CountingJob>()
            // Job discovery sees every loaded assembly; the example's job is loaded in this process too.
            .ConfigureServices(services => services.AddTransient<Valmedex.Corelib.Example.Jobs.HeartbeatJob>())
            .Build();
        await host.StartAsync();

        using var connection = JobStorage.Current.GetConnection();
        var jobs = connection.GetRecurringJobs();
        // The recurring job's id is the job type's full name, and the trigger below uses the same
        // id.
        var counting = Assert.Single(jobs, job => job.Id == typeof(CountingJob).FullName);
        Assert.Equal("0 * * * *", counting.Cron);
        Assert.Equal("Asia/Tehran", counting.TimeZoneId);
        Assert.DoesNotContain(jobs, job => job.Id == typeof(UnscheduledJob).FullName);

        // The static counter is read before triggering, and the loop polls every 100 ms for up to
        // 30 seconds until the worker has run the job once.
        var before = CountingJob.Runs;
        RecurringJob.TriggerJob(typeof(CountingJob).FullName);
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (CountingJob.Runs == before && DateTime.UtcNow < deadline)
            await Task.Delay(100);
        Assert.Equal(before + 1, CountingJob.Runs);

        await host.StopAsync();
    }

    /// <summary>
    /// Public and static so that Hangfire can serialize the call expression and run it on a worker,
    /// where it throws.
    /// </summary>
    public static void FailingWork() => throw new InvalidOperationException("job-broke");

    [Fact]
    public async Task With_Sentry_on_a_failing_job_is_reported()
    {
        // The local server stands in for the Sentry ingestion endpoint. The DSN points at its port
        // with key "public" and project 1.
        using var sentry = new LocalHttpServer(_ => (200, "{}", null));
        using var sdk = Sentry.SentrySdk.Init(options => options.Dsn = $"http://public@127.0.0.1:{sentry.Port}/1");
        using var host = Host.CreateDefaultBuilder()
            .ValmedexHostedService<CountingJob>(enableSentry: true)
            .ConfigureServices(services => services.AddTransient<Valmedex.Corelib.Example.Jobs.HeartbeatJob>())
            .Build();
        await host.StartAsync();

        var jobId = BackgroundJob.Enqueue(() => FailingWork());

        var deadline = DateTime.UtcNow.AddSeconds(30);
        LocalHttpServer.Request envelope;
        // Envelopes are read until one contains the exception text or 30 seconds pass. Its body
        // must also contain the Hangfire job id, which ties the report to the job.
        do envelope = sentry.Next(30);
        while (!envelope.Body.Contains("job-broke") && DateTime.UtcNow < deadline);
        Assert.Contains(jobId, envelope.Body);
        await host.StopAsync();
    }
}
