using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using StackExchange.Redis;
using Valmedex.Corelib.Configurations;
using Valmedex.Corelib.Filters;
using Valmedex.Corelib.RateLimit.ApiResults;
using Valmedex.Corelib.RateLimit.Attributes;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Exceptions;
using Valmedex.Corelib.RateLimit.Extensions;
using Valmedex.Corelib.RateLimit.Models;
using Valmedex.Corelib.RateLimit.Services;
using Valmedex.Corelib.Security.Extensions;
using Valmedex.Corelib.Settings;
using Valmedex.Corelib.Utilities;

namespace Valmedex.Corelib.Tests;

/// <summary>
/// Five actions, one per attribute variant; the settings key "ratelimited.dual" configures Dual by
/// controller and action name, while Tiered falls back to DefaultEndpoint.
/// </summary>
[ApiController]
[Route("rl")]
public class RateLimitedController : ControllerBase
{
    [HttpGet("tiered")]
    [ApiRateLimit]
    public IActionResult Tiered() => Ok("ok");

    /// <summary>
    /// The result code given to the attribute replaces the generic denial code and message in the
    /// 429 body, as the first test checks.
    /// </summary>
    [HttpGet("coded")]
    [ApiRateLimit(CompanyApiResults.GetContact)]
    public IActionResult Coded() => Ok("ok");

    [HttpGet("dual")]
    [ApiRateLimit]
    public IActionResult Dual() => Ok("ok");

    [HttpGet("page")]
    [RequestLimit]
    public IActionResult Page() => Ok("ok");

    [HttpGet("otp")]
    [RequestLimitOtp]
    public IActionResult Otp() => Ok("ok");
}

/// <summary>
/// Signs a caller in from the X-Test-User, X-Test-Name and X-Test-Package headers.
/// </summary>
internal sealed class HeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // Without X-Test-User the request stays anonymous, so the rate limiter applies its
        // Unauthenticated or fingerprint rules.
        if (!Request.Headers.TryGetValue("X-Test-User", out var user))
            return Task.FromResult(AuthenticateResult.NoResult());
        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, user.ToString()) };
        if (Request.Headers.TryGetValue("X-Test-Name", out var name))
            claims.Add(new Claim(ClaimTypes.Name, name.ToString()));
        // Only this claim chooses a tier; a user sent without it is limited by the Free numbers (2
        // per window), as Package_claim_selects_its_tier_limit shows.
        if (Request.Headers.TryGetValue("X-Test-Package", out var package))
            claims.Add(new Claim("package", package.ToString()));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, "Test")));
    }
}

public sealed class RateLimitTests : IAsyncLifetime
{
    /// <summary>
    /// The first eight hex digits of a new Guid; the identity helpers below parse them as numbers.
    /// </summary>
    private readonly string _run = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Opened at construction, so every test needs a Redis server listening on the default local
    /// port.
    /// </summary>
    private readonly IConnectionMultiplexer _redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
    private WebApplication _app = null!;

    /// <summary>
    /// Limits are deliberately small so that a few requests reach them: anonymous with fingerprint
    /// 3, without fingerprint 2, Free 2, Person 4; Dual also counts 4 per client IP.
    /// </summary>
    private static readonly Dictionary<string, string?> Settings = new()
    {
        ["ApiEndpointRateLimitSettings:UnauthenticatedWithoutFingerprintDefaultRequestsPerWindowSize"] = "2",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Unauthenticated:RequestsPerWindowSize"] = "3",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Unauthenticated:WindowSizeMinutes"] = "5",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Free:RequestsPerWindowSize"] = "2",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Free:WindowSizeMinutes"] = "5",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Person:RequestsPerWindowSize"] = "4",
        ["ApiEndpointRateLimitSettings:DefaultEndpoint:Person:WindowSizeMinutes"] = "5",
        ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:Unauthenticated:RequestsPerWindowSize"] = "3",
        ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:Unauthenticated:WindowSizeMinutes"] = "5",
        ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:IsAnonymousIpLimitEnabled"] = "true",
        ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:AnonymousIpRequestsPerWindowSize"] = "4",
        ["ApiEndpointRateLimitSettings:Whitelist:IpAddresses:0"] = "203.0.113.7",
        ["ApiEndpointRateLimitSettings:Whitelist:IpRanges:0"] = "198.51.100.0/24",
        ["ApiEndpointRateLimitSettings:Whitelist:UserAgents:0"] = "trustedbot",
        ["ApiEndpointRateLimitSettings:Whitelist:DnsVerification:Enabled"] = "true",
        ["ApiEndpointRateLimitSettings:Whitelist:DnsVerification:UserAgentDnsMapping:trustedbot"] = "localhost",
        ["SecuritySettings:ClientIp:TrustedProxies:0"] = "127.0.0.1",
        ["Redis:ConnectionString"] = "127.0.0.1:6379",
        ["Redis:InstanceName"] = "corelib-tests:"
    };

    /// <summary>
    /// Order matters: configuration is added before the services that read it, and in the pipeline
    /// the loopback address is set before UseAuthentication and MapControllers run.
    /// </summary>
    internal static Task<WebApplication> StartHostAsync(Dictionary<string, string?> settings) =>
        TestApp.StartAsync(builder =>
        {
            builder.Configuration.AddInMemoryCollection(settings);
            TestApp.AddTestControllers(builder.Services);
            builder.Services.AddAuthentication("Test").AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>("Test", null);
            builder.Services.AddCustomRedis(builder.Configuration.GetSection("Redis").Get<RedisSettings>()!);
            builder.Services.AddRateLimiting(builder.Configuration);
            builder.Services.AddValmedexClientIp(builder.Configuration);
        }, app =>
        {
            // Every request arrives through the trusted proxy on 127.0.0.1, which names the client
            // in X-Forwarded-For after whatever the client wrote there itself.
            app.Use((context, next) => { context.Connection.RemoteIpAddress = IPAddress.Loopback; return next(context); });
            app.UseAuthentication();
            app.MapControllers();
        });

    /// <summary>
    /// xUnit builds a new test-class instance per test, so each test gets a fresh host and a fresh
    /// run id.
    /// </summary>
    public async Task InitializeAsync() => _app = await StartHostAsync(Settings);

    public async Task DisposeAsync()
    {
        // The host is disposed before the keys are removed, so no request can recreate a counter
        // after the sweep.
        await _app.DisposeAsync();
        var server = _redis.GetServer(_redis.GetEndPoints()[0]);
        // Ip(0)[..^1] drops the trailing "0" and leaves e.g. "10.26.43.", which matches the keys
        // of every Ip(n) of this run; the user patterns cover the two users from the tier test.
        foreach (var pattern in new[] { $"*{_run}*", $"*{Ip(0)[..^1]}*", $"*{User(8)}*", $"*{User(9)}*" })
            foreach (var key in server.Keys(pattern: pattern).ToArray())
                await _redis.GetDatabase().KeyDeleteAsync(key);
        _redis.Dispose();
    }

    /// <summary>
    /// With _run "1a2b3c4d" this parses 0x1a2b3c4d = 439041101, takes % 100000 = 41101 and gives
    /// User(9) = "941101".
    /// </summary>
    private string User(int first) => $"{first}{Convert.ToInt64(_run, 16) % 100000}";

    private string Ip(int last) => $"10.{Convert.ToInt32(_run[..2], 16)}.{Convert.ToInt32(_run[2..4], 16)}.{last}";

    private async Task<HttpResponseMessage> GetAsync(string path, string? ip = null, string? fingerprint = null,
        string? user = null, string? package = null, string? userAgent = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        if (ip is not null) request.Headers.Add("X-Forwarded-For", ip);
        if (fingerprint is not null) request.Headers.Add("Fingerprint", fingerprint);
        if (user is not null) request.Headers.Add("X-Test-User", user);
        if (package is not null) request.Headers.Add("X-Test-Package", package);
        if (userAgent is not null) request.Headers.Add("User-Agent", userAgent);
        return await _app.GetTestClient().SendAsync(request);
    }

    private string Fingerprint(string device)
    {
        var payload = device + _run;
        // The payload is followed by the first five characters of its own MD5 hash, so the
        // fingerprint differs per device name and per run.
        return payload + MD5HashUtils.ComputeMd5Hash(payload)![..5];
    }

    private static string? Remaining(HttpResponseMessage response) =>
        response.Headers.TryGetValues("X-RateLimit-Remaining", out var values) ? values.Single() : null;

    [Fact]
    public async Task Limited_action_counts_down_then_answers_429_with_the_resource_message()
    {
        var fingerprint = Fingerprint("a");
        var remaining = new List<string?>();
        for (var i = 0; i < 3; i++)
        {
            var allowed = await GetAsync("/rl/tiered", Ip(1), fingerprint);
            Assert.Equal(HttpStatusCode.OK, allowed.StatusCode);
            remaining.Add(Remaining(allowed));
        }
        // Three anonymous requests against a limit of 3 report 2, 1, then 0 remaining.
        Assert.Equal(["2", "1", "0"], remaining);

        var denied = await GetAsync("/rl/tiered", Ip(1), fingerprint);
        Assert.Equal(HttpStatusCode.TooManyRequests, denied.StatusCode);
        var body = JsonDocument.Parse(await denied.Content.ReadAsStringAsync()).RootElement;
        Assert.False(body.GetProperty("isSuccess").GetBoolean());
        // The plain attribute answers with the generic rate-limit error code and the anonymous
        // denial message.
        Assert.Equal(2, body.GetProperty("errorCode").GetInt32());
        Assert.StartsWith(ApiResultMessages.RateLimit_DenialAnonymous, body.GetProperty("exceptionMessage").GetString());
        Assert.False(string.IsNullOrEmpty(body.GetProperty("reason").GetString()));

        // Coded has its own counter: three admitted calls, then the fourth is the one whose body
        // is read.
        for (var i = 0; i < 3; i++)
            await GetAsync("/rl/coded", Ip(1), fingerprint);
        var coded = JsonDocument.Parse(await (await GetAsync("/rl/coded", Ip(1), fingerprint)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal((int)CompanyApiResults.GetContact, coded.GetProperty("errorCode").GetInt32());
        Assert.Equal(ApiResultMessages.Company_GetContact, coded.GetProperty("exceptionMessage").GetString());
    }

    [Fact]
    public async Task Package_claim_selects_its_tier_limit()
    {
        var person = new List<string?>();
        for (var i = 0; i < 4; i++)
            person.Add(Remaining(await GetAsync("/rl/tiered", Ip(2), user: User(9), package: "Person")));
        // The Person tier allows 4, so the remaining count starts at 3.
        Assert.Equal(["3", "2", "1", "0"], person);

        var freeUser = User(8);
        Assert.Equal("1", Remaining(await GetAsync("/rl/tiered", Ip(2), user: freeUser)));
        Assert.Equal("0", Remaining(await GetAsync("/rl/tiered", Ip(2), user: freeUser)));
        Assert.Equal(HttpStatusCode.TooManyRequests, (await GetAsync("/rl/tiered", Ip(2), user: freeUser)).StatusCode);
    }

    [Theory]
    [InlineData("203.0.113.7", null)]
    [InlineData("198.51.100.23", null)]
    [InlineData("127.0.0.1", "Mozilla/5.0 (compatible; TrustedBot/1.0)")]
    public async Task Whitelisted_ip_range_and_verified_user_agent_are_never_limited(string ip, string? userAgent)
    {
        for (var i = 0; i < 4; i++)
            Assert.Equal(HttpStatusCode.OK, (await GetAsync("/rl/tiered", ip, Fingerprint(ip), userAgent: userAgent)).StatusCode);
    }

    [Fact]
    public async Task Unlisted_user_agent_is_limited()
    {
        var fingerprint = Fingerprint("bot");
        // Same proxy address and fingerprint pattern as the whitelisted bot, but the user agent is
        // unlisted, so the fourth request is refused.
        for (var i = 0; i < 3; i++)
            await GetAsync("/rl/tiered", "127.0.0.1", fingerprint, userAgent: "OtherBot/2.0");
        Assert.Equal(HttpStatusCode.TooManyRequests, (await GetAsync("/rl/tiered", "127.0.0.1", fingerprint, userAgent: "OtherBot/2.0")).StatusCode);
    }

    [Fact]
    public async Task Gift_check_reads_the_gift_limit_that_the_increment_counts_under()
    {
        var service = _app.Services.GetRequiredService<IApiEndpointRateLimitService>();
        var client = $"user:{_run}";
        var context = new RateLimitContext { Controller = "ratelimited", IsGift = true };
        // Three increments are recorded with IsGift set, directly on the service and without HTTP.
        for (var i = 0; i < 3; i++)
            await service.IncrementRequestCountAsync(context, client, "Tiered", true);

        // The check without isGift finds the limit reached, while the gift check, reading the gift
        // counter, does not.
        Assert.True(await service.IsRateLimitExceededAsync(client, "Tiered", true, "ratelimited"));
        Assert.False(await service.IsRateLimitExceededAsync(client, "Tiered", true, "ratelimited", isGift: true));
    }

    /// <summary>
    /// Reads the raw counter the library keeps for Dual under one anonymous scope, with 0 when the
    /// key is absent.
    /// </summary>
    private long Count(RateLimitScope scope, string identity) =>
        (long?)_redis.GetDatabase().StringGet(RateLimitKeyNaming.BuildAnonymousScopeKey(scope, identity, "Dual", "ratelimited")) ?? 0;

    [Fact]
    public async Task Anonymous_dual_limit_admits_both_counters_or_neither()
    {
        var ip = Ip(3);
        var first = Fingerprint("dual-1");
        for (var i = 0; i < 3; i++)
            Assert.Equal(HttpStatusCode.OK, (await GetAsync("/rl/dual", ip, first)).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, (await GetAsync("/rl/dual", ip, first)).StatusCode);
        // The refused fourth request raised neither counter, so both stay at 3.
        Assert.Equal(3, Count(RateLimitScope.Fingerprint, first));
        Assert.Equal(3, Count(RateLimitScope.Ip, ip));

        var withoutFingerprint = await GetAsync("/rl/dual", ip);
        Assert.Equal(HttpStatusCode.OK, withoutFingerprint.StatusCode);
        // Admitted under the no-fingerprint scope, but the IP counter has now reached its limit of
        // 4, so 0 remains.
        Assert.Equal("0", Remaining(withoutFingerprint));
        Assert.Equal(1, Count(RateLimitScope.NoFingerprint, ip));

        // A new fingerprint has no count of its own yet is refused because the IP counter is full,
        // and its fingerprint counter is not raised.
        var shielded = await GetAsync("/rl/dual", ip, Fingerprint("dual-2"));
        Assert.Equal(HttpStatusCode.TooManyRequests, shielded.StatusCode);
        Assert.Equal("0", Remaining(shielded));
        Assert.Equal(0, Count(RateLimitScope.Fingerprint, Fingerprint("dual-2")));
        Assert.Equal(HttpStatusCode.TooManyRequests, (await GetAsync("/rl/dual", ip)).StatusCode);
        Assert.Equal(1, Count(RateLimitScope.NoFingerprint, ip));
        Assert.Equal(4, Count(RateLimitScope.Ip, ip));
        // The whitelisted range address written by the client in front of the appended one does
        // not exempt the request, which the test expects to be refused.
        Assert.Equal(HttpStatusCode.TooManyRequests, (await GetAsync("/rl/dual", $"198.51.100.77, {ip}", Fingerprint("dual-3"))).StatusCode);
    }

    [Fact]
    public async Task Misconfigured_anonymous_policy_stops_start_up()
    {
        var malformed = new Dictionary<string, string?>(Settings)
        {
            ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:AnonymousIpRequestsPerWindowSize"] = "many"
        };
        // A non-numeric value fails at start-up with an exception naming the endpoint key.
        var error = await Assert.ThrowsAsync<RateLimitConfigurationException>(() => StartHostAsync(malformed));
        Assert.Contains("ratelimited.dual", error.Message);

        var negative = new Dictionary<string, string?>(Settings)
        {
            ["ApiEndpointRateLimitSettings:Endpoints:ratelimited.dual:AnonymousIpRequestsPerWindowSize"] = "-1"
        };
        // A negative value must also stop start-up, with any exception type.
        await Assert.ThrowsAnyAsync<Exception>(() => StartHostAsync(negative));
    }

    private static string? Message(string json) => JsonDocument.Parse(json).RootElement.GetProperty("message").GetString();

    [Fact]
    public async Task RequestLimit_and_RequestLimitOtp_answer_their_messages_past_their_counts()
    {
        // The client writes a fresh address of its own in front of the one the proxy appends.
        for (var i = 0; i < 20; i++)
            Assert.Equal(HttpStatusCode.OK, (await GetAsync("/rl/page", $"198.51.100.{i}, {Ip(4)}")).StatusCode);
        var page = await GetAsync("/rl/page", Ip(4));
        // After 20 admitted visits from the appended address, the 21st answers 400 with the
        // page-limit message.
        Assert.Equal(HttpStatusCode.BadRequest, page.StatusCode);
        Assert.StartsWith("تعداد صفحات بازدید شده شما زیاد بوده", Message(await page.Content.ReadAsStringAsync()));

        // Page visits do not count against the OTP attempts.
        for (var i = 0; i < 11; i++)
            Assert.Contains("ok", await (await GetAsync("/rl/otp", $"198.51.100.{i}, {Ip(4)}")).Content.ReadAsStringAsync());
        // The twelfth OTP call still answers 200; the refusal is carried only in the message of
        // the body.
        var otp = await GetAsync("/rl/otp", Ip(4));
        Assert.Equal(HttpStatusCode.OK, otp.StatusCode);
        Assert.StartsWith("به دلیل تلاش‌های بیش از حد", Message(await otp.Content.ReadAsStringAsync()));
    }
}
