/*
 * Notification tests: each provider is pointed at a local server and the requests it records are
 * inspected. Email covers SMTP delivery with failover, STARTTLS with a self-signed certificate and
 * named SMTP accounts, along with the SendGrid and Brevo JSON shapes. SMS covers two HTTP
 * providers tried in turn. The Slack, Mattermost, backoffice and Arvan VOD clients are tested the
 * same way. SMTP tests use netDumbster's SimpleSmtpServer or a hand-written server on a free
 * loopback port, and HTTP tests use LocalHttpServer. Some providers are redirected through
 * environment variables, which are process-wide and stay set after the test.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using netDumbster.smtp;
using Valmedex.Corelib.Shared.ArvanVod.Extensions;
using Valmedex.Corelib.Shared.ArvanVod.Models;
using Valmedex.Corelib.Shared.ArvanVod.Services;
using Valmedex.Corelib.Shared.BackofficeNotifications.Extensions;
using Valmedex.Corelib.Shared.BackofficeNotifications.Services;
using Valmedex.Corelib.Shared.Mattermost.Enums;
using Valmedex.Corelib.Shared.Mattermost.Extensions;
using Valmedex.Corelib.Shared.Mattermost.Models;
using Valmedex.Corelib.Shared.Mattermost.Services;
using Valmedex.Corelib.Shared.Notifications;
using Valmedex.Corelib.Shared.Notifications.Extensions;
using Valmedex.Corelib.Shared.Notifications.Models;
using Valmedex.Corelib.Shared.Notifications.Providers.Email;
using Valmedex.Corelib.Shared.Slack.Enums;
using Valmedex.Corelib.Shared.Slack.Models;
using Valmedex.Corelib.Shared.Slack.Services;

namespace Valmedex.Corelib.Tests;

public class NotificationTests
{
    /// <summary>
    /// Builds a provider from AddNotifications over in-memory settings. The optional callback runs
    /// after AddNotifications, so it can extend registrations such as a provider's HttpClient.
    /// </summary>
    private static ServiceProvider Build(Dictionary<string, string?> settings, Action<IServiceCollection>? more = null)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddNotifications(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        more?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Binding to port 0 lets the operating system choose an unused loopback port; the listener is
    /// then stopped so the port can be used elsewhere.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Settings for one SMTP provider under the given section. MaxAttempts of 1 and a 5-second
    /// timeout make an unreachable provider fail quickly on its first and only attempt.
    /// </summary>
    private static Dictionary<string, string?> Smtp(string section, int port) => new()
    {
        [$"Notifications:{section}:Host"] = "127.0.0.1",
        [$"Notifications:{section}:Port"] = port.ToString(),
        [$"Notifications:{section}:EnableSsl"] = "false",
        [$"Notifications:{section}:FromEmail"] = "noreply@corelib.test",
        [$"Notifications:{section}:FromName"] = "Corelib",
        [$"Notifications:{section}:TimeoutSeconds"] = "5",
        [$"Notifications:{section}:MaxAttempts"] = "1"
    };

    [Fact]
    public async Task Email_is_delivered_over_SMTP_and_fails_over_to_the_next_provider()
    {
        // The real server listens on the first port. The primary "Smtp" section points at a second
        // free port where nothing listens, and "LiaraSmtp" points at the real server, forcing a
        // failover.
        var port = FreePort();
        using var smtp = SimpleSmtpServer.Start(port);
        var settings = Smtp("Smtp", FreePort());
        foreach (var (key, value) in Smtp("LiaraSmtp", port))
            settings[key] = value;
        await using var provider = Build(settings);

        var result = await provider.GetRequiredService<IEmailSender>()
            .SendAsync(new EmailMessage("user@corelib.test", "Welcome", "Hello there", "User"));

        Assert.True(result.Succeeded);
        // Attempts are listed in the order they were tried: the dead primary fails with an error
        // recorded, then the second provider delivers.
        Assert.Equal(["Smtp", "LiaraSmtp"], result.Attempts.Select(a => a.Provider));
        Assert.False(result.Attempts[0].Succeeded);
        Assert.NotNull(result.Attempts[0].Error);
        Assert.True(result.Attempts[1].Succeeded);
        // Exactly one message arrives, so the failed attempt sent nothing partial.
        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("Welcome", mail.Headers["Subject"]);
        Assert.Equal("user@corelib.test", mail.ToAddresses.Single().Address);
        Assert.Contains("Hello there", mail.MessageParts[0].BodyData);
    }

    [Fact]
    public async Task Ignored_certificate_errors_relax_only_the_sends_own_TLS_connection()
    {
        // Self-signed certificate valid from one day before to one day after now. It fails chain
        // validation, so the send only works if certificate errors are ignored.
        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=smtp.corelib.test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Set from inside the DATA handler while the client's send is still open.
        bool? otherConnectionAccepted = null;
        // A one-message SMTP server that offers STARTTLS with a self-signed certificate.
        var server = Task.Run(async () =>
        {
            using var tcp = await listener.AcceptTcpClientAsync();
            Stream stream = tcp.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            var data = new StringBuilder();
            await writer.WriteLineAsync("220 smtp.corelib.test");
            for (var line = await reader.ReadLineAsync(); line is not null && line != "QUIT"; line = await reader.ReadLineAsync())
            {
                // Before TLS the EHLO reply is multi-line and offers STARTTLS. Once the stream is
                // an SslStream the reply is a single line without STARTTLS, so the client does not
                // try to upgrade again.
                if (line.StartsWith("EHLO"))
                    await writer.WriteLineAsync(stream is SslStream ? "250 smtp.corelib.test" : "250-smtp.corelib.test\r\n250 STARTTLS");
                else if (line == "STARTTLS")
                {
                    await writer.WriteLineAsync("220 ready");
                    // The TLS stream wraps the raw network stream. The reader and writer are
                    // replaced so that every later command and reply goes over TLS.
                    var tls = new SslStream(stream);
                    await tls.AuthenticateAsServerAsync(certificate);
                    (stream, reader, writer) = (tls, new StreamReader(tls), new StreamWriter(tls) { AutoFlush = true, NewLine = "\r\n" });
                }
                else if (line == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    // The message body is collected up to the line holding a single "." that ends
                    // SMTP DATA.
                    for (line = await reader.ReadLineAsync(); line != "."; line = await reader.ReadLineAsync())
                        data.AppendLine(line);
                    // What a TLS connection opened elsewhere in the process meets while the send is open.
                    otherConnectionAccepted = ServicePointManager.ServerCertificateValidationCallback?
                        .Invoke(this, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors) ?? false;
                    await writer.WriteLineAsync("250 queued");
                }
                else
                    await writer.WriteLineAsync("250 ok");
            }
            // Replies to QUIT and returns the collected body for the assertion below.
            await writer.WriteLineAsync("221 bye");
            return data.ToString();
        });
        var settings = Smtp("Smtp", ((IPEndPoint)listener.LocalEndpoint).Port);
        // EnableSsl makes the sender upgrade with STARTTLS, and IgnoreCertificateErrors lets it
        // accept the self-signed certificate.
        settings["Notifications:Smtp:EnableSsl"] = "true";
        settings["Notifications:Smtp:IgnoreCertificateErrors"] = "true";
        await using var provider = Build(settings);

        var result = await provider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("user@corelib.test", "Secure", "Over TLS"));

        // If the send fails, the first attempt's error text is shown as the assertion message.
        Assert.True(result.Succeeded, result.Attempts[0].Error);
        Assert.Contains("Over TLS", await server.WaitAsync(TimeSpan.FromSeconds(10)));
        // false means the process-wide ServicePointManager callback did not accept a bad
        // certificate while the send was open, so ignoring errors stayed limited to the send's own
        // connection.
        Assert.False(otherConnectionAccepted);
        listener.Stop();
    }

    [Fact]
    public async Task Named_SMTP_accounts_are_tried_and_a_send_with_no_working_provider_fails()
    {
        // Accounts under the indexed SmtpAccounts list are used as providers, and each attempt is
        // labelled with the account's Name.
        var port = FreePort();
        using var smtp = SimpleSmtpServer.Start(port);
        var settings = new Dictionary<string, string?>();
        foreach (var (key, value) in Smtp("SmtpAccounts:0", port))
            settings[key] = value;
        settings["Notifications:SmtpAccounts:0:Name"] = "Marketing";
        await using var provider = Build(settings);

        var sent = await provider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("a@corelib.test", "S", "B"));
        Assert.Equal("Marketing", Assert.Single(sent.Attempts).Provider);
        Assert.Equal(1, smtp.ReceivedEmailCount);

        // Once the only account's server is stopped, the send fails with one failed attempt; no
        // other provider is tried.
        smtp.Stop();
        var failed = await provider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("a@corelib.test", "S", "B"));
        Assert.False(failed.Succeeded);
        Assert.False(Assert.Single(failed.Attempts).Succeeded);

        await using var unconfigured = Build(new());
        // With nothing configured, SMS still goes through a single provider named "Log".
        Assert.Equal("Log", Assert.Single((await unconfigured.GetRequiredService<ISmsSender>().SendAsync(new SmsMessage("0912", "x"))).Attempts).Provider);
    }

    [Fact]
    public async Task Sms_goes_through_Asiatech_then_Kavenegar_in_their_request_shapes()
    {
        // Requests to the first provider's /api/message/send path get 500 and every other request
        // gets a status-200 JSON body, so the sender must fall through to the second provider.
        using var server = new LocalHttpServer(request => request.PathAndQuery.StartsWith("/api/message/send") ? (500, "down", null) : (200, "{\"return\":{\"status\":200}}", null));
        await using var provider = Build(new()
        {
            ["Notifications:Asiatech:BaseAddress"] = server.BaseUrl,
            ["Notifications:Asiatech:SourceAddress"] = "98100",
            ["Notifications:Asiatech:AuthorizationHeader"] = "Bearer asia",
            ["Notifications:Kavenegar:BaseAddress"] = server.BaseUrl,
            ["Notifications:Kavenegar:ApiKey"] = "kave-key",
            ["Notifications:Kavenegar:Sender"] = "1000"
        });

        var result = await provider.GetRequiredService<ISmsSender>().SendAsync(new SmsMessage("09121234567", "code 1234"));

        Assert.True(result.Succeeded);
        Assert.Equal(["Asiatech", "Kavenegar"], result.Attempts.Select(a => a.Provider));
        var asiatech = server.Next();
        Assert.Equal("POST", asiatech.Method);
        Assert.Equal("/api/message/send?returnLongId=true&api-version=1", asiatech.PathAndQuery);
        Assert.Equal("Bearer asia", asiatech.Headers["Authorization"]);
        // The first provider's body is a JSON array of messages, and the number is rewritten:
        // "09121234567" becomes "989121234567", with the leading 0 replaced by 98.
        var message = JsonDocument.Parse(asiatech.Body).RootElement[0];
        Assert.Equal("989121234567", message.GetProperty("destinationAddress").GetString());
        Assert.Equal("98100", message.GetProperty("sourceAddress").GetString());
        var kavenegar = server.Next();
        Assert.Equal("GET", kavenegar.Method);
        // The second provider is called with GET, with the API key in the path and the fields in
        // the query, where the space in "code 1234" is encoded as %20.
        Assert.Equal("/v1/kave-key/sms/send.json?receptor=09121234567&message=code%201234&sender=1000", kavenegar.PathAndQuery);
    }

    /// <summary>
    /// Sends every request to baseUrl and keeps only the original path and query. It is used to
    /// point SendGrid's typed HttpClient at the local server.
    /// </summary>
    private sealed class RedirectHandler(string baseUrl) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(baseUrl + request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    [Fact]
    public async Task SendGrid_and_Brevo_post_their_json()
    {
        using var server = new LocalHttpServer(_ => (202, "{}", null));
        // Brevo is redirected through an environment variable and SendGrid through the handler
        // added to its HttpClient.
        Environment.SetEnvironmentVariable("BREVO_BASE_PATH", server.BaseUrl + "/v3");
        await using var provider = Build(new()
        {
            ["Notifications:SendGrid:ApiKey"] = "SG.key",
            ["Notifications:SendGrid:FromEmail"] = "from@corelib.test",
            ["Notifications:Brevo:ApiKey"] = "brevo-key",
            ["Notifications:Brevo:FromEmail"] = "from@corelib.test",
            ["Notifications:Brevo:FromName"] = "Corelib"
        }, services => services.AddHttpClient<SendGridEmailProvider>().AddHttpMessageHandler(() => new RedirectHandler(server.BaseUrl)));
        var providers = provider.GetServices<Valmedex.Corelib.Shared.Notifications.Providers.IEmailProvider>().ToList();
        // IsHtml is true here; the record is copied with `with` further down to check the
        // plain-text branches.
        var message = new EmailMessage("to@corelib.test", "Report", "<b>Ready</b>", "To", IsHtml: true);

        await providers.Single(p => p.Name == "SendGrid").SendAsync(message);
        var sendGrid = server.Next();
        Assert.Equal("/v3/mail/send", sendGrid.PathAndQuery);
        Assert.Equal("Bearer SG.key", sendGrid.Headers["Authorization"]);
        var mail = JsonDocument.Parse(sendGrid.Body).RootElement;
        Assert.Equal("to@corelib.test", mail.GetProperty("personalizations")[0].GetProperty("to")[0].GetProperty("email").GetString());
        // The subject is checked in the raw body text instead of by walking the JSON tree.
        Assert.Contains("\"subject\":\"Report\"", sendGrid.Body);

        await providers.Single(p => p.Name == "Brevo").SendAsync(message);
        var brevo = server.Next();
        Assert.Equal("/v3/smtp/email", brevo.PathAndQuery);
        Assert.Equal("brevo-key", brevo.Headers["api-key"]);
        var transactional = JsonDocument.Parse(brevo.Body).RootElement;
        Assert.Equal("Corelib", transactional.GetProperty("sender").GetProperty("name").GetString());
        Assert.Equal("to@corelib.test", transactional.GetProperty("to")[0].GetProperty("email").GetString());
        Assert.Equal("<b>Ready</b>", transactional.GetProperty("htmlContent").GetString());

        // For a plain-text body, SendGrid sends only text/plain content and Brevo sends
        // textContent and omits htmlContent.
        var plain = message with { Body = "line one\nline two", IsHtml = false };
        await providers.Single(p => p.Name == "SendGrid").SendAsync(plain);
        Assert.Equal(["text/plain"], JsonDocument.Parse(server.Next().Body).RootElement.GetProperty("content")
            .EnumerateArray().Select(content => content.GetProperty("type").GetString()));
        await providers.Single(p => p.Name == "Brevo").SendAsync(plain);
        var plainBrevo = JsonDocument.Parse(server.Next().Body).RootElement;
        Assert.Equal("line one\nline two", plainBrevo.GetProperty("textContent").GetString());
        Assert.False(plainBrevo.TryGetProperty("htmlContent", out _));
    }

    [Fact]
    public async Task Slack_posts_chat_postMessage_with_the_channel_and_block()
    {
        using var server = new LocalHttpServer(_ => (200, "{\"ok\":true}", null));
        // This environment variable sends the Slack client's API calls to the local server.
        Environment.SetEnvironmentVariable("SLACK_API_BASE_URL", server.BaseUrl);
        var slack = new SlackService(Options.Create(new SlackSetting { AccessToken = "xoxb-test" }));

        // "*not bold*" is sent as a plain_text block, so the asterisks are not treated as markup.
        await slack.SendMessageAsync(SlackChannel.Verification, "*not bold*");

        var request = server.Next();
        Assert.Equal("/chat.postMessage", request.PathAndQuery);
        Assert.Equal("Bearer xoxb-test", request.Headers["Authorization"]);
        var body = JsonDocument.Parse(request.Body).RootElement;
        // SlackChannel.Verification is translated into a fixed channel id in the request body.
        Assert.Equal("C08RQ52MAMT", body.GetProperty("channel").GetString());
        var block = body.GetProperty("blocks")[0];
        Assert.Equal("section", block.GetProperty("type").GetString());
        Assert.Equal("plain_text", block.GetProperty("text").GetProperty("type").GetString());
        Assert.Equal("*not bold*", block.GetProperty("text").GetProperty("text").GetString());

        // A setting without an AccessToken makes sending throw InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            new SlackService(Options.Create(new SlackSetting())).SendMessageAsync(SlackChannel.Verification, "x"));
    }

    [Fact]
    public async Task Mattermost_posts_to_the_webhook_and_returns_the_post_id()
    {
        // The reply depends on the body text: "broken" gets a 400 with a JSON error, "plain" gets
        // a non-JSON 200, "down" gets a 502, and anything else gets a JSON post id.
        using var server = new LocalHttpServer(request => request.Body.Contains("broken")
            ? (400, "{\"ok\":false,\"error\":\"bad text\"}", null)
            : request.Body.Contains("plain") ? (200, "ok", null)
            : request.Body.Contains("down") ? (502, "Bad Gateway", null)
            : (200, "{\"ok\":true,\"id\":\"post-1\"}", null));
        // Only the Crm channel has a webhook URL, which the AiLog call at the end relies on.
        await using var provider = new ServiceCollection().AddLogging()
            .AddMattermostIntegration(new MattermostSetting { ChannelWebhookUrls = { [MattermostChannel.Crm] = server.BaseUrl + "/hooks/crm" } })
            .BuildServiceProvider();
        var mattermost = provider.GetRequiredService<MattermostService>();

        Assert.Equal("post-1", await mattermost.SendMessageAsync(MattermostChannel.Crm, "deal closed"));
        var request = server.Next();
        Assert.Equal("/hooks/crm", request.PathAndQuery);
        Assert.Equal("deal closed", JsonDocument.Parse(request.Body).RootElement.GetProperty("text").GetString());

        // A thread reply takes the webhook URL directly and sends the root post id as root_id.
        await mattermost.SendThreadReplyAsync(server.BaseUrl + "/hooks/crm", "root-9", "reply");
        Assert.Equal("root-9", JsonDocument.Parse(server.Next().Body).RootElement.GetProperty("root_id").GetString());
        // For a 400 reply the exception carries the server's error text. A 200 that is not JSON
        // yields a null id, and a 502 produces an exception mentioning the status.
        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => mattermost.SendMessageAsync(MattermostChannel.Crm, "broken"));
        Assert.Contains("bad text", failure.Message);
        Assert.Null(await mattermost.SendMessageAsync(MattermostChannel.Crm, "plain ack"));
        Assert.Contains("502", (await Assert.ThrowsAsync<InvalidOperationException>(() => mattermost.SendMessageAsync(MattermostChannel.Crm, "down"))).Message);
        // A channel without a configured webhook throws ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => mattermost.SendMessageAsync(MattermostChannel.AiLog, "x"));
    }

    [Fact]
    public async Task Backoffice_client_posts_trigger_and_run_scheduled_with_their_secrets()
    {
        using var server = new LocalHttpServer(_ => (200, "{}", null));
        // Builds a separate provider for each base URL so that the blank-URL case below gets its
        // own client.
        static IBackofficeNotificationClient Client(string baseUrl) => new ServiceCollection().AddLogging()
            .AddBackofficeNotificationClient(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Backoffice:BaseUrl"] = baseUrl,
                ["Backoffice:FlowTriggerSecret"] = "flow-secret",
                ["Backoffice:DispatchSecret"] = "dispatch-secret"
            }).Build())
            .BuildServiceProvider().GetRequiredService<IBackofficeNotificationClient>();
        // The base URL ends in "/", and the recorded paths show it is not doubled.
        var client = Client(server.BaseUrl + "/");

        Assert.True(await client.TriggerAsync("welcome/flow", "09120000000", new Dictionary<string, object> { ["name"] = "Ali" }));
        var trigger = server.Next();
        // The flow name is escaped as one path segment: "welcome/flow" becomes "welcome%2Fflow".
        Assert.Equal("/api/internal/martech/flows/trigger/welcome%2Fflow", trigger.PathAndQuery);
        Assert.Equal("flow-secret", trigger.Headers["x-flow-trigger-secret"]);
        Assert.Equal("Ali", JsonDocument.Parse(trigger.Body).RootElement.GetProperty("variables").GetProperty("name").GetString());

        Assert.True(await client.RunScheduledAsync());
        var scheduled = server.Next();
        Assert.Equal("/api/internal/martech/flows/run-scheduled", scheduled.PathAndQuery);
        Assert.Equal("dispatch-secret", scheduled.Headers["x-dispatch-secret"]);

        // With a whitespace base URL, TriggerAsync returns false. Next removes requests from the
        // server's record, so once both earlier requests were taken, the empty record shows this
        // call sent nothing.
        Assert.False(await Client(" ").TriggerAsync("welcome", "0912"));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task ArvanVod_starts_a_tus_upload_and_returns_the_location()
    {
        // The server answers with 201 and a Location header, which the service returns as the
        // upload location.
        using var server = new LocalHttpServer(_ => (201, "", new() { ["Location"] = "https://upload.test/files/abc" }));
        await using var provider = new ServiceCollection()
            .AddArvanVodIntegration(new ArvanVodSettings { ApiKey = "Apikey vod", ChannelId = "ch-1", BaseUrl = server.BaseUrl + "/vod/2.0/" })
            .BuildServiceProvider();

        var location = await provider.GetRequiredService<IArvanVodService>().InitiateUploadAsync("clip.mp4", "video/mp4", 1024);

        Assert.Equal("https://upload.test/files/abc", location);
        var request = server.Next();
        // The path is the configured BaseUrl followed by channels/{ChannelId}/files.
        Assert.Equal("/vod/2.0/channels/ch-1/files", request.PathAndQuery);
        Assert.Equal("1024", request.Headers["Upload-Length"]);
        Assert.Equal("1.0.0", request.Headers["tus-resumable"]);
        Assert.Equal("Apikey vod", request.Headers["Authorization"]);
        // Upload-Metadata follows the tus format: each key, a space and the Base64 of its UTF-8
        // value, with pairs joined by commas.
        Assert.Equal($"filename {Convert.ToBase64String(Encoding.UTF8.GetBytes("clip.mp4"))},filetype {Convert.ToBase64String(Encoding.UTF8.GetBytes("video/mp4"))}",
            request.Headers["Upload-Metadata"]);
    }
}
