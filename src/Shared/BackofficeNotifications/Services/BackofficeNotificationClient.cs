/*
 * Sends two kinds of POST request to a back-office service: TriggerAsync starts a named flow for
 * one phone number, and RunScheduledAsync asks for the scheduled run. Both first call IsConfigured
 * to derive the base URL; a blank one logs a warning and returns false without sending. Each
 * request carries its own secret header. The bool result is true only for a success status, and
 * false for an error status or any exception except cancellation, which is rethrown.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.BackofficeNotifications.Models;

namespace Valmedex.Corelib.Shared.BackofficeNotifications.Services;

public sealed class BackofficeNotificationClient : IBackofficeNotificationClient
{
    private readonly HttpClient _httpClient;
    private readonly BackofficeNotificationOptions _options;
    private readonly ILogger<BackofficeNotificationClient> _logger;

    public BackofficeNotificationClient(
        HttpClient httpClient,
        IOptions<BackofficeNotificationOptions> options,
        ILogger<BackofficeNotificationClient> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        // A null options wrapper and a null Value both throw here, so missing configuration fails
        // at construction rather than at the first send.
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<bool> TriggerAsync(
        string slug,
        string phoneNumber,
        IReadOnlyDictionary<string, object>? variables = null,
        CancellationToken cancellationToken = default)
    {
        // The slug is checked before configuration, so a blank slug throws even when notifications
        // are switched off.
        if (string.IsNullOrWhiteSpace(slug))
            throw new ArgumentException("Slug is required", nameof(slug));

        if (!IsConfigured(out var baseUrl))
        {
            _logger.LogWarning("Backoffice notifications not configured; skipping flow {Slug}", slug);
            return false;
        }

        // EscapeDataString escapes path-delimiters too, so the route value cannot be altered by a
        // crafted slug.
        var url = baseUrl + "/api/internal/martech/flows/trigger/" + Uri.EscapeDataString(slug);

        try
        {
            // Null variables become an empty map, and entries with null values are dropped: a = 1
            // and b = null is sent as just a = 1.
            var body = new
            {
                phoneNumber,
                variables = (variables ?? new Dictionary<string, object>())
                    .Where(kv => kv.Value != null)
                    .ToDictionary(kv => kv.Key, kv => kv.Value!)
            };

            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = JsonContent.Create(body)
            };
            request.Headers.Add("x-flow-trigger-secret", _options.FlowTriggerSecret);

            using var response = await _httpClient.SendAsync(request, cancellationToken);

            // Any status outside 200–299 is logged with its numeric code and reported as false
            // rather than thrown.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "Backoffice flow trigger failed. Slug: {Slug}, Status: {Status}",
                    slug,
                    (int)response.StatusCode);

                return false;
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation reaches the caller instead of becoming false, and so does HttpClient's
            // own timeout, which surfaces as a TaskCanceledException.
            throw;
        }
        catch (Exception ex)
        {
            // Network, serialization and header errors are logged and show up to the caller as a
            // plain false.
            _logger.LogError(ex, "Error calling Backoffice flow trigger. Slug: {Slug}", slug);
            return false;
        }
    }

    public async Task<bool> RunScheduledAsync(CancellationToken cancellationToken = default)
    {
        if (!IsConfigured(out var baseUrl))
        {
            _logger.LogWarning("Backoffice notifications not configured; skipping scheduled run");
            return false;
        }

        var url = baseUrl + "/api/internal/martech/flows/run-scheduled";

        try
        {
            // The endpoint takes no parameters, but an empty JSON object, {}, is still sent as the
            // body.
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = JsonContent.Create(new { })
            };
            request.Headers.Add("x-dispatch-secret", _options.DispatchSecret);

            using var response = await _httpClient.SendAsync(request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "Backoffice scheduled-run failed. Status: {Status}",
                    (int)response.StatusCode);

                return false;
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error calling Backoffice scheduled-run");
            return false;
        }
    }

    private bool IsConfigured(out string baseUrl)
    {
        // Trailing slashes are trimmed so the fixed paths, which start with "/", join without
        // doubling: "host/" becomes "host". A null or whitespace-only BaseUrl counts as not
        // configured.
        baseUrl = (_options.BaseUrl ?? string.Empty).TrimEnd('/');
        return !string.IsNullOrWhiteSpace(baseUrl);
    }
}
