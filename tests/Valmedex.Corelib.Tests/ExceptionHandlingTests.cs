/*
 * Tests the library's error handling in small in-memory apps built by TestApp.StartAsync, which
 * takes a builder callback, a pipeline callback and optionally an environment name.
 * GlobalExceptionHandlerMiddleware turns each exception type into a status and a camelCase JSON
 * body with isSuccess, error and apiStatusCode. It also sets the ambient correlation id, times out
 * long requests and reports client aborts. Unauthorized access, UseCustomExceptionHandler and the
 * JWT challenge write the PascalCase ApiResult shape instead. JWT tests build signed and encrypted
 * tokens locally, and the Sentry test points the DSN at a local HTTP server to capture the
 * envelope the SDK sends.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Valmedex.Corelib.Exceptions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Middlewares;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Security;
using Valmedex.Corelib.Tracing;

namespace Valmedex.Corelib.Tests;

public class GlobalExceptionHandlerTests
{
    /// <summary>
    /// Maps a route segment to the exception to throw. Any unknown kind gives an
    /// InvalidOperationException whose message must not reach the body outside Development.
    /// </summary>
    private static Exception Create(string kind) => kind switch
    {
        "business" => new BusinessException("Name is taken"),
        "service" => new ServiceException("Upstream refused"),
        "validation" => new ValidationException("Email is invalid"),
        "forbidden" => new ForbiddenException(),
        "expired" => new PackageExpiredException("Package expired"),
        "credits" => new NotEnoughCreditsException("No credits left"),
        "app" => new AppException(ApiResultStatusCode.LogicError, "Conflict found", HttpStatusCode.Conflict),
        "unauthorized" => new UnauthorizedAccessException("No access"),
        _ => new InvalidOperationException("secret internals")
    };

    /// <summary>
    /// Puts the exception middleware first so it wraps all three endpoints. /correlation echoes the
    /// ambient id, and /wait never finishes until the request is aborted.
    /// </summary>
    private static Task<WebApplication> StartAsync(ListLoggerProvider? logs = null, Action<WebApplicationBuilder>? configure = null) =>
        TestApp.StartAsync(builder =>
        {
            if (logs is not null)
                builder.Logging.AddProvider(logs);
            configure?.Invoke(builder);
        }, app =>
        {
            app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
            app.MapGet("/throw/{kind}", (string kind) => { throw Create(kind); });
            app.MapGet("/correlation", () => CorrelationScope.Current);
            app.MapGet("/wait", async (HttpContext context) => await Task.Delay(Timeout.Infinite, context.RequestAborted));
        });

    /// <summary>
    /// A null apiStatusCode means the property is absent. ForbiddenException gives 403 with a
    /// BadRequest api code and a fixed localized text. Unknown exceptions give a fixed generic text
    /// rather than their own message.
    /// </summary>
    [Theory]
    [InlineData("business", 400, "Name is taken", null)]
    [InlineData("service", 400, "Upstream refused", null)]
    [InlineData("validation", 400, "Email is invalid", null)]
    [InlineData("forbidden", 403, "سرویس در دسترس نیست", "BadRequest")]
    [InlineData("expired", 403, "Package expired", "PackageExpired")]
    [InlineData("credits", 403, "No credits left", "NotEnoughPackageCredits")]
    [InlineData("app", 409, "LogicError: Conflict found", "LogicError")]
    [InlineData("other", 500, "خطایی در سرور رخ داده است", null)]
    public async Task Maps_each_exception_to_its_status_and_body(string kind, int status, string error, string? apiStatusCode)
    {
        await using var app = await StartAsync();

        var response = await app.GetTestClient().GetAsync($"/throw/{kind}");
        var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

        Assert.Equal(status, (int)response.StatusCode);
        Assert.False(body.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(error, body.GetProperty("error").GetString());
        Assert.Equal(apiStatusCode, body.TryGetProperty("apiStatusCode", out var code) ? code.GetString() : null);
        // Outside Development the body carries no exception details. Without Sentry configured, it
        // carries no event id either.
        Assert.False(body.TryGetProperty("exception", out _));
        Assert.False(body.TryGetProperty("sentryTraceId", out _));
    }

    [Fact]
    public async Task Unauthorized_access_is_an_ApiResult_401_with_details_only_outside_production()
    {
        // Without an environment name the app runs outside Development, and
        // UnauthorizedAccessException is answered as an ApiResult with the code's display text in
        // place of its message.
        await using var production = await StartAsync();
        var response = JsonDocument.Parse(await (await production.GetTestClient().GetAsync("/throw/unauthorized")).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal((int)ApiResultStatusCode.UnAuthorized, response.GetProperty("StatusCode").GetInt32());
        Assert.Equal(ApiResultStatusCode.UnAuthorized.ToDisplay(), response.GetProperty("Message").GetString());

        // The same pipeline in Development adds details: the 401 body contains the exception
        // message, and a 500 body holds an exception object with its Message.
        await using var development = await TestApp.StartAsync(_ => { }, app =>
        {
            app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
            app.MapGet("/throw/{kind}", (string kind) => { throw Create(kind); });
        }, "Development");
        var detailed = await development.GetTestClient().GetAsync("/throw/unauthorized");
        Assert.Equal(HttpStatusCode.Unauthorized, detailed.StatusCode);
        Assert.Contains("No access", await detailed.Content.ReadAsStringAsync());
        var failure = JsonDocument.Parse(await (await development.GetTestClient().GetAsync("/throw/other")).Content.ReadAsStringAsync());
        Assert.Equal("secret internals", failure.RootElement.GetProperty("exception").GetProperty("Message").GetString());
    }

    [Fact]
    public async Task Correlation_id_from_the_header_is_ambient_and_logged_and_a_bad_one_is_replaced()
    {
        var logs = new ListLoggerProvider();
        await using var app = await StartAsync(logs);
        var client = app.GetTestClient();

        var request = new HttpRequestMessage(HttpMethod.Get, "/correlation");
        // An id made of letters, digits, '-', '.' and '_' is kept as is. One with a space is
        // replaced by a fresh 32-character lowercase hex id.
        request.Headers.Add("X-Correlation-ID", "req-42.a_b");
        Assert.Equal("req-42.a_b", await (await client.SendAsync(request)).Content.ReadAsStringAsync());

        var forged = new HttpRequestMessage(HttpMethod.Get, "/correlation");
        forged.Headers.Add("X-Correlation-ID", "bad id");
        var replaced = await (await client.SendAsync(forged)).Content.ReadAsStringAsync();
        Assert.Matches("^[0-9a-f]{32}$", replaced);

        var business = new HttpRequestMessage(HttpMethod.Get, "/throw/business");
        business.Headers.Add("X-Correlation-ID", "trace-7");
        await client.SendAsync(business);
        // The log line for the handled 400 must carry both the caller's correlation id and the
        // status.
        Assert.Contains(logs.Lines, line => line.Contains("trace-7") && line.Contains("400"));
    }

    [Fact]
    public async Task A_request_running_past_sixty_seconds_is_answered_504()
    {
        // The endpoint waits forever, so the test lasts as long as the middleware's request
        // timeout. The 504 body uses the PascalCase ErrorMessage property.
        await using var app = await StartAsync();

        var response = await app.GetTestClient().GetAsync("/wait");

        Assert.Equal(HttpStatusCode.GatewayTimeout, response.StatusCode);
        Assert.Equal("Request timed out", JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("ErrorMessage").GetString());
    }

    [Fact]
    public async Task Client_abort_is_answered_499_not_504()
    {
        // The outer middleware records the status after the rest of the pipeline returns. It is
        // placed before GlobalExceptionHandlerMiddleware so it sees the status that middleware
        // set.
        var status = new TaskCompletionSource<int>();
        await using var app = await TestApp.StartAsync(_ => { }, app =>
        {
            app.Use(async (context, next) =>
            {
                await next();
                status.TrySetResult(context.Response.StatusCode);
            });
            app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
            app.MapGet("/wait", async (HttpContext context) => await Task.Delay(Timeout.Infinite, context.RequestAborted));
        });

        // The client gives up after 300 ms and sees a cancellation. The server must then record
        // 499 rather than treating the abort as its own timeout. The ten-second WaitAsync keeps a
        // missing result from hanging the test.
        using var abort = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => app.GetTestClient().GetAsync("/wait", abort.Token));

        Assert.Equal(499, await status.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}

public class CustomExceptionHandlerTests
{
    /// <summary>
    /// The Message is the code's display text in every case except AppException, which keeps its
    /// own message. So the 500 case also proves the internal message is not written.
    /// </summary>
    [Theory]
    [InlineData("forbidden", 403, ApiResultStatusCode.BadRequest, null)]
    [InlineData("expired", 403, ApiResultStatusCode.PackageExpired, null)]
    [InlineData("credits", 403, ApiResultStatusCode.NotEnoughPackageCredits, null)]
    [InlineData("unauthorized", 401, ApiResultStatusCode.UnAuthorized, null)]
    [InlineData("app", 409, ApiResultStatusCode.LogicError, "Conflict found")]
    [InlineData("other", 500, ApiResultStatusCode.ServerError, null)]
    public async Task Answers_an_ApiResult_per_exception_type(string kind, int status, ApiResultStatusCode code, string? message)
    {
        await using var app = await TestApp.StartAsync(_ => { }, app =>
        {
            app.UseCustomExceptionHandler();
            app.MapGet("/throw/{kind}", (string kind) =>
            {
                throw kind switch
                {
                    "forbidden" => new ForbiddenException(),
                    "expired" => new PackageExpiredException(),
                    "credits" => new NotEnoughCreditsException(),
                    "unauthorized" => new UnauthorizedAccessException(),
                    "app" => new AppException(ApiResultStatusCode.LogicError, "Conflict found", HttpStatusCode.Conflict),
                    _ => (Exception)new InvalidOperationException("secret internals")
                };
            });
        });

        var response = await app.GetTestClient().GetAsync($"/throw/{kind}");
        var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

        Assert.Equal(status, (int)response.StatusCode);
        Assert.Equal((int)code, body.GetProperty("StatusCode").GetInt32());
        Assert.Equal(message ?? code.ToDisplay(), body.GetProperty("Message").GetString());
    }
}

public class JwtAuthenticationTests
{
    /// <summary>
    /// HS256 in IdentityModel needs a key of at least 256 bits, and this one is 37 bytes. The
    /// encrypt key is exactly 16 bytes, the 128 bits Aes128KW needs.
    /// </summary>
    private const string SecretKey = "test-signing-key-of-thirty-two-bytes!";
    private const string EncryptKey = "test-encrypt-16b";

    /// <summary>
    /// Builds a signed-then-encrypted token valid for the hour before expires. For example, expires
    /// = now minus 3 hours makes it valid only from now minus 4 to now minus 3 hours.
    /// </summary>
    private static string Token(DateTime expires) => new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
    {
        Issuer = "issuer",
        Audience = "audience",
        Subject = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, "42"), new Claim(ClaimTypes.Name, "ali")]),
        IssuedAt = expires.AddHours(-1),
        NotBefore = expires.AddHours(-1),
        Expires = expires,
        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SecretKey)), SecurityAlgorithms.HmacSha256),
        EncryptingCredentials = new EncryptingCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(EncryptKey)),
            SecurityAlgorithms.Aes128KW, SecurityAlgorithms.Aes128CbcHmacSha256)
    });

    [Fact]
    public async Task Valid_token_passes_Authorize_and_an_expired_one_gets_the_json_401()
    {
        var logs = new ListLoggerProvider();
        await using var app = await TestApp.StartAsync(builder =>
        {
            builder.Logging.AddProvider(logs);
            // These four settings are what AddJWTAutentication reads to validate and decrypt the
            // tokens made by Token.
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["SecuritySettings:Jwt:SecretKey"] = SecretKey,
                ["SecuritySettings:Jwt:EncryptKey"] = EncryptKey,
                ["SecuritySettings:Jwt:Issuer"] = "issuer",
                ["SecuritySettings:Jwt:Audience"] = "audience"
            });
            builder.Services.AddJWTAutentication(builder.Configuration);
            builder.Services.AddAuthorization();
        }, app =>
        {
            app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapGet("/me", [Authorize] (ClaimsPrincipal user) => $"{user.Identity!.GetUserId()}:{user.Identity.Name}");
        });
        var client = app.GetTestClient();

        async Task<HttpResponseMessage> Call(string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/me");
            request.Headers.Add("Authorization", "Bearer " + token);
            return await client.SendAsync(request);
        }

        var ok = await Call(Token(DateTime.UtcNow.AddHours(1)));
        // The text comes from the NameIdentifier and Name claims, proving the token was decrypted
        // and its claims reached the principal.
        Assert.Equal("42:ali", await ok.Content.ReadAsStringAsync());

        var expired = await Call(Token(DateTime.UtcNow.AddHours(-3)));
        Assert.Equal(HttpStatusCode.Unauthorized, expired.StatusCode);
        var body = JsonDocument.Parse(await expired.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal((int)ApiResultStatusCode.UnAuthorized, body.GetProperty("statusCode").GetInt32());
        Assert.False(body.GetProperty("isSuccess").GetBoolean());
        // No "response has already started" log means the JSON 401 was written only once.
        Assert.DoesNotContain(logs.Lines, line => line.Contains("response has already started"));
        // A token expired thirty minutes ago is still refused, so any allowed clock skew is under
        // thirty minutes.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(Token(DateTime.UtcNow.AddMinutes(-30)))).StatusCode);

        // The last segment of a compact encrypted token is its authentication tag, so overwriting
        // its final four characters makes decryption fail. The failure still gets the JSON 401
        // with apiStatusCode UnAuthorized.
        var forged = await Call(Token(DateTime.UtcNow.AddHours(1))[..^4] + "AAAA");
        Assert.Equal(HttpStatusCode.Unauthorized, forged.StatusCode);
        Assert.Equal("UnAuthorized", JsonDocument.Parse(await forged.Content.ReadAsStringAsync()).RootElement.GetProperty("apiStatusCode").GetString());
    }
}

[Collection("LegacyConfig")]
public class SentryTests
{
    [Fact]
    public async Task With_Sentry_on_a_5xx_is_sent_to_the_DSN_and_the_body_carries_its_id()
    {
        // The local server answers every request with 200 and "{}", standing in for the Sentry
        // ingestion endpoint. The DSN's last path segment, 1, is the project id.
        using var sentry = new LocalHttpServer(_ => (200, "{}", null));
        await using var app = await TestApp.StartAsync(builder =>
        {
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Sentry:Enabled"] = "true",
                ["Sentry:Dsn"] = $"http://public@127.0.0.1:{sentry.Port}/1",
                ["Sentry:ServiceName"] = "tests"
            });
            builder.WebHost.UseValmedexSentry(builder.Configuration, builder.Environment);
        }, app =>
        {
            app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
            app.UseMiddleware<SentryUserMiddleware>();
            app.MapGet("/boom", () => { throw new InvalidOperationException("sentry-boom"); });
            app.MapGet("/client", () => { throw new BusinessException("client-side"); });
        });

        var client = app.GetTestClient();
        // A 400 from BusinessException is not reported, so its body has no sentryTraceId.
        var clientError = JsonDocument.Parse(await (await client.GetAsync("/client")).Content.ReadAsStringAsync()).RootElement;
        Assert.False(clientError.TryGetProperty("sentryTraceId", out _));

        var boom = new HttpRequestMessage(HttpMethod.Get, "/boom");
        boom.Headers.Add("Fingerprint", "device-fp-1");
        var response = await client.SendAsync(boom);
        var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // For a 5xx the body carries the Sentry event id as 32 lowercase hex characters. The same
        // id must appear in a captured envelope.
        var eventId = body.GetProperty("sentryTraceId").GetString()!;
        Assert.Matches("^[0-9a-f]{32}$", eventId);

        var deadline = DateTime.UtcNow.AddSeconds(15);
        LocalHttpServer.Request envelope;
        // The SDK may send other envelopes first, so requests are read until one contains the
        // event id or the 15-second deadline passes. After the deadline the last request read is
        // asserted and fails.
        do envelope = sentry.Next(15);
        while (!envelope.Body.Contains(eventId) && DateTime.UtcNow < deadline);
        Assert.Contains("/api/1/envelope", envelope.PathAndQuery);
        Assert.Contains("sentry-boom", envelope.Body);
        // The Fingerprint header value reaches the event through SentryUserMiddleware, and the
        // earlier client-side error must not have been sent.
        Assert.Contains("device-fp-1", envelope.Body);
        Assert.DoesNotContain("client-side", envelope.Body);
    }
}
