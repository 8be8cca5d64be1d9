/*
 * Sends one SMS with a GET request whose path embeds the API key and whose query carries the
 * escaped receptor and message, plus a sender when one is configured. Non-success statuses throw,
 * and the response body is read only for debug logging.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Sms;

public sealed class KavenegarSmsProvider : ISmsProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<KavenegarSmsProvider> _logger;
    private readonly KavenegarOptions _options;

    public KavenegarSmsProvider(
        HttpClient httpClient,
        IOptions<KavenegarOptions> options,
        ILogger<KavenegarSmsProvider> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
        _options = options.Value;
    }

    public string Name => "Kavenegar";

    public async Task SendAsync(SmsMessage message, CancellationToken cancellationToken = default)
    {
        // Example: the message "Hi there" becomes message=Hi%20there, and the &sender part is left
        // out entirely when Sender is null or blank.
        var path = $"/v1/{_options.ApiKey}/sms/send.json" +
                   $"?receptor={Uri.EscapeDataString(message.PhoneNumber)}&message={Uri.EscapeDataString(message.Message)}" +
                   (string.IsNullOrWhiteSpace(_options.Sender) ? string.Empty : $"&sender={Uri.EscapeDataString(_options.Sender)}");

        using var response = await _httpClient.GetAsync(path, cancellationToken);
        response.EnsureSuccessStatusCode();

        // The check skips reading the body when debug output would be discarded anyway.
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger.LogDebug("Kavenegar response for {PhoneNumber}: {Body}", message.PhoneNumber, body);
        }
    }
}
