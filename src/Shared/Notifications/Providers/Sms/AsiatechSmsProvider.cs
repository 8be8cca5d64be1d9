/*
 * Sends one SMS by posting a JSON array that holds a single message object to a relative path.
 * That path needs a base address on the injected HttpClient. The Authorization value comes raw
 * from the options, and any non-success status throws HttpRequestException.
 */
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Sms;

public sealed class AsiatechSmsProvider : ISmsProvider
{
    private readonly HttpClient _httpClient;
    private readonly AsiatechOptions _options;

    public AsiatechSmsProvider(HttpClient httpClient, IOptions<AsiatechOptions> options)
    {
        _httpClient = httpClient;
        _options = options.Value;
    }

    public string Name => "Asiatech";

    public async Task SendAsync(SmsMessage message, CancellationToken cancellationToken = default)
    {
        var payload = new JsonArray
        {
            new JsonObject
            {
                ["sourceAddress"] = _options.SourceAddress,
                ["destinationAddress"] = "98" + message.PhoneNumber.TrimStart('0'),
                ["messageText"] = message.Message
            }
        };

        using var request = new HttpRequestMessage(
            HttpMethod.Post,
            "/api/message/send?returnLongId=true&api-version=1")
        {
            Content = new StringContent(payload.ToString(), Encoding.UTF8, "application/json")
        };
        // TryAddWithoutValidation passes the configured value through as-is, whereas Add would
        // parse it and could reject an unusual format.
        request.Headers.TryAddWithoutValidation("Authorization", _options.AuthorizationHeader);
        request.Headers.Add("Scope", "ApiAccess");

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}
