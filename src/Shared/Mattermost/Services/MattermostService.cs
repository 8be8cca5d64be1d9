/*
 * Posts text messages to messenger webhooks and returns the post id the server reports.
 * SendMessageAsync looks up the URL in the configured channel map. SendMessageToChannelAsync posts
 * to the URL passed as channelId, and SendThreadReplyAsync does the same with a root post id. All
 * three validate their arguments and then call PostAsync; because they are not async, argument
 * errors are thrown directly from the call rather than stored in the returned task. PostAsync
 * throws on an error status and logs replies that were not threaded.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Mattermost.Enums;
using Valmedex.Corelib.Shared.Mattermost.Models;
using Microsoft.Extensions.Logging.Abstractions;

namespace Valmedex.Corelib.Shared.Mattermost.Services;

public class MattermostService
{
    /// <summary>
    /// Named <see cref="HttpClient"/> used for Incoming Webhook posts. Registered in
    /// <see cref="MattermostServiceExtensions"/>.
    /// </summary>
    internal const string HttpClientName = "MattermostClient";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<MattermostService> _logger;

    public MattermostSetting MattermostSetting { get; }

    public MattermostService(
        IOptions<MattermostSetting> mattermostSetting,
        IHttpClientFactory httpClientFactory,
        ILogger<MattermostService>? logger = null)
    {
        // The options value is read once here; IOptions does not pick up later configuration
        // changes.
        MattermostSetting = mattermostSetting.Value ?? throw new ArgumentNullException(nameof(mattermostSetting));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        // Without a logger, warnings go to NullLogger and are discarded.
        _logger = logger ?? NullLogger<MattermostService>.Instance;
    }

    public Task<string?> SendMessageAsync(
        MattermostChannel channel,
        string message,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(message));
        }

        var webhookUrl = ResolveWebhookUrl(channel);
        // An unmapped channel and one mapped to a blank URL both come back as null and end in
        // ArgumentOutOfRangeException.
        if (string.IsNullOrWhiteSpace(webhookUrl))
        {
            throw new ArgumentOutOfRangeException(nameof(channel), $"Messenger channel '{channel}' is not mapped to a webhook URL. Provide the mapping in configuration.");
        }

        return PostAsync(webhookUrl, message, cancellationToken);
    }

    public Task<string?> SendMessageToChannelAsync(
        string channelId,
        string message,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(channelId))
        {
            throw new ArgumentException("Channel webhook URL cannot be empty.", nameof(channelId));
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(message));
        }

        // channelId is posted to as the full webhook URL; the named client is registered without a
        // base address, so it must be absolute.
        return PostAsync(channelId, message, cancellationToken);
    }

    /// <summary>
    /// Posts <paramref name="message"/> as a reply in an existing messenger thread identified by
    /// <paramref name="rootPostId"/>.
    /// </summary>
    public Task<string?> SendThreadReplyAsync(
        string channelId,
        string rootPostId,
        string message,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(channelId))
        {
            throw new ArgumentException("Channel webhook URL cannot be empty.", nameof(channelId));
        }

        if (string.IsNullOrWhiteSpace(rootPostId))
        {
            throw new ArgumentException("Root post ID cannot be empty.", nameof(rootPostId));
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(message));
        }

        return PostAsync(channelId, message, cancellationToken, rootPostId);
    }

    private string? ResolveWebhookUrl(MattermostChannel channel)
    {
        if (MattermostSetting.ChannelWebhookUrls.TryGetValue(channel, out var url)
            && !string.IsNullOrWhiteSpace(url))
        {
            return url;
        }

        return null;
    }

    private async Task<string?> PostAsync(
        string webhookUrl,
        string text,
        CancellationToken cancellationToken,
        string? rootPostId = null)
    {
        // RootId is left out of the JSON when null, so a plain post sends only "text" and a reply
        // adds "root_id".
        var payload = new MessengerWebhookPayload(text, rootPostId);

        // A client is taken from the factory on every post; the factory manages the underlying
        // handlers.
        var httpClient = _httpClientFactory.CreateClient(HttpClientName);
        // Network failures from the post are not caught here and propagate to the caller.
        using var response = await httpClient.PostAsJsonAsync(webhookUrl, payload, cancellationToken);

        // The body is read before the status check so that a failure message can carry the
        // server's error text.
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        MessengerWebhookResponse? result = null;
        try
        {
            result = JsonSerializer.Deserialize<MessengerWebhookResponse>(body, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            // An empty or plain-text body (a webhook may answer a bare "ok") carries no fields,
            // and the status decides alone.
        }

        if (!response.IsSuccessStatusCode)
        {
            // A body that is not JSON or lacks an error field falls back to "unknown error", e.g.
            // "status 404: unknown error".
            var error = result?.Error ?? "unknown error";
            throw new InvalidOperationException($"Messenger post failed with status {(int)response.StatusCode}: {error}");
        }

        // A reply that came back with a warning was accepted but not threaded under its root — log it.
        if (rootPostId is not null && !string.IsNullOrWhiteSpace(result?.Warning))
        {
            _logger.LogWarning(
                "Messenger accepted a post under root {RootPostId} but did not thread it: {Warning}",
                rootPostId, result.Warning);
        }

        // A success status does not guarantee an id: a non-JSON body, or one without "id", returns
        // null.
        return result?.Id;
    }

    /// <summary>
    /// Request body for a webhook post, with JSON names fixed by JsonPropertyName.
    /// </summary>
    private sealed record MessengerWebhookPayload(
        [property: JsonPropertyName("text")] string Text,
        [property: JsonPropertyName("root_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? RootId);

    /// <summary>
    /// Fields read from the webhook's JSON answer; any of them may be absent, leaving null or
    /// false.
    /// </summary>
    private sealed record MessengerWebhookResponse(
        [property: JsonPropertyName("ok")] bool Ok,
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("error")] string? Error,
        [property: JsonPropertyName("warning")] string? Warning);
}
