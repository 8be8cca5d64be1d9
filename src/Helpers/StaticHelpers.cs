/*
 * Sends outbound messages over HTTP: chat messages and one-time codes to Bale, SMS through
 * Asiatech with Kavenegar as the fallback, e-mail through SendGrid, and calls to an n8n webhook.
 * Each method reads its settings from ValmedexLegacyConfig.Current when it is called, so values
 * applied later by AddValmedexLegacyHelpers apply to later calls. Clients are created per call
 * rather than shared. The synchronous SMS overloads block on SMSAsync, while AsiatechOTP and
 * SMSToArray use HttpClient.Send directly.
 */
using SendGrid;
using SendGrid.Helpers.Mail;
using System.Text;
using System.Web;
using Valmedex.Corelib.Helpers.Extensions;

namespace Valmedex.Corelib.Helpers;

/// <summary>
/// Globally-reachable helper methods (SMS, e-mail, chat alerts, webhook calls).
/// Provider endpoints, tokens, sender numbers and chat ids are read from
/// <see cref="ValmedexLegacyConfig.Current"/>.
/// </summary>
public static class StaticHelpers
{
    /// <summary>
    /// Sends a text message to the configured Bale chat. Does nothing if no bot token is configured.
    /// </summary>
    public static async Task BaleAsync(string? text, long chatid = 0)
    {
        var options = ValmedexLegacyConfig.Current;
        if (string.IsNullOrWhiteSpace(options.BaleBotToken))
            return;

        // A chatid of 0 means no chat was given, so the configured default chat id is used.
        if (chatid == 0)
            chatid = options.BaleDefaultChatId;

        using var client = new HttpClient();
        // The text travels in the query string, so it is URL-encoded before it is inserted.
        var encodedText = HttpUtility.UrlEncode(text);
        // The response body is discarded; a non-success status makes GetStringAsync throw.
        await client.GetStringAsync($"https://tapi.bale.ai/bot{options.BaleBotToken}/sendmessage?chat_id={chatid}&text={encodedText}");
    }

    /// <summary>
    /// Sends the login code as a fixed-text SMS and waits for it to complete.
    /// The <paramref name="template"/> argument is not used.
    /// </summary>
    public static void SMS(string mobile, string template, string token)
    {
        // The message is a fixed prefix followed by the code, sent through the same
        // Asiatech-then-Kavenegar path as SMSAsync.
        SMSAsync(mobile, "کد ورود به سامانه: " + token).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Calls the n8n webhook of the given type, passing the arguments as the query string.
    /// </summary>
    public static async Task<string> N8N(string type, params string[] args)
    {
        using var client = new HttpClient();
        // Trailing slashes are trimmed so that the base URL joins "/webhook/" with a single slash.
        var baseUrl = ValmedexLegacyConfig.Current.N8nBaseUrl.TrimEnd('/');
        // The args are joined with "&" without encoding, so each must already be an encoded
        // "name=value" pair; for example, "a=1" and "b=2" give "?a=1&b=2".
        return await client.GetStringAsync($"{baseUrl}/webhook/{type}?{string.Join("&", args)}");
    }

    /// <summary>
    /// Sends an SMS and waits for the send to complete.
    /// </summary>
    public static void SMS(string mobile, string message)
    {
        // Blocks the calling thread until the send finishes. Provider failures are swallowed
        // inside SMSAsync, so they do not surface here.
        SMSAsync(mobile, message).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Sends an SMS via Asiatech, falling back to Kavenegar. Returns the provider response,
    /// or <c>"ok"</c> if the configured providers failed. Throws if no provider is configured.
    /// </summary>
    public static async Task<string> SMSAsync(string mobile, string message)
    {
        var options = ValmedexLegacyConfig.Current;
        // Separates two cases: if nothing is configured, the method throws; if every configured
        // provider fails, it returns "ok".
        var attempted = false;

        if (!string.IsNullOrWhiteSpace(options.AsiatechAuthorizationHeader))
        {
            attempted = true;
            try
            {
                // The token limits the whole send and body read to 15 seconds. A timeout surfaces
                // as an exception and falls through to Kavenegar.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using var client = new HttpClient();
                var url = "https://smsapi.asiatech.ir/api/message/send?returnLongId=true&api-version=1";
                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);
                httpRequestMessage.Headers.Add("Authorization", options.AsiatechAuthorizationHeader);
                httpRequestMessage.Headers.Add("Scope", "ApiAccess");

                // The body is a one-element array, the same shape that SMSToArray fills with one
                // element per number.
                var requestBody = new System.Text.Json.Nodes.JsonArray
                {
                    new System.Text.Json.Nodes.JsonObject
                    {
                        // A local number such as 09121234567 loses its leading zeros and gains the
                        // 98 prefix, giving 989121234567.
                        ["sourceAddress"] = options.AsiatechSourceAddress,
                        ["destinationAddress"] = "98" + mobile.TrimStart('0'),
                        ["messageText"] = message
                    }
                };
                httpRequestMessage.Content = new StringContent(requestBody.ToString(), null, "application/json");

                var response = await client.SendAsync(httpRequestMessage, cts.Token);
                // A non-success status throws here and is caught below, so it also triggers the
                // fallback.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync(cts.Token);
            }
            catch
            {
                // Continue with the Kavenegar fallback.
            }
        }

        if (!string.IsNullOrWhiteSpace(options.KavenegarApiKey))
        {
            attempted = true;
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                using var client = new HttpClient();
                // Kavenegar receives the number exactly as passed, without the 98 conversion, and
                // the API key travels in the URL path.
                var url = $"https://api.kavenegar.com/v1/{options.KavenegarApiKey}/sms/send.json?receptor={mobile}&message={HttpUtility.UrlEncode(message)}";
                var response = await client.GetAsync(url, cts.Token);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync(cts.Token);
            }
            catch
            {
            }
        }

        if (!attempted)
        {
            throw new InvalidOperationException(
                "Valmedex.Corelib: no SMS provider is configured. Set " +
                "'ValmedexLegacyHelpers:AsiatechAuthorizationHeader' and/or " +
                "'ValmedexLegacyHelpers:KavenegarApiKey' (via AddValmedexLegacyHelpers or the matching environment variables).");
        }

        // At least one provider was tried and all of them failed, yet the caller still receives
        // "ok".
        return "ok";
    }

    /// <summary>
    /// Sends one message synchronously to Asiatech's OTP endpoint and returns the raw response
    /// body. Unlike SMSAsync, it has no fallback, timeout or exception handling, so failures reach
    /// the caller.
    /// </summary>
    public static string AsiatechOTP(string mobile, string message)
    {
        var options = ValmedexLegacyConfig.Current;
        using var httpClient = new HttpClient();
        var url = "https://smsapi.asiatech.ir/api/1/Otp/SendOtp?returnLongId=true&api-version=1";
        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);
        httpRequestMessage.Headers.Add("Authorization", ValmedexLegacyConfig.Require(options.AsiatechAuthorizationHeader, nameof(options.AsiatechAuthorizationHeader)));
        // The scope here is OtpAccess, whereas the normal send endpoint uses ApiAccess. The OTP
        // body below is a single object rather than an array.
        httpRequestMessage.Headers.Add("Scope", "OtpAccess");
        var requestBody = new System.Text.Json.Nodes.JsonObject
        {
            ["sourceAddress"] = options.AsiatechSourceAddress,
            ["destinationAddress"] = "98" + mobile.TrimStart('0'),
            ["messageText"] = message
        };
        var httpContent = new StringContent(requestBody.ToString(), null, "application/json");
        httpRequestMessage.Content = httpContent;
        using var response = httpClient.Send(httpRequestMessage);
        response.EnsureSuccessStatusCode();
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Sends the same message to every number in one Asiatech request, with one array element per
    /// number. An empty sequence sends an empty array, and failures throw to the caller.
    /// </summary>
    public static string SMSToArray(IEnumerable<string> mobile, string message)
    {
        var options = ValmedexLegacyConfig.Current;
        using var httpClient = new HttpClient();
        var url = "https://smsapi.asiatech.ir/api/message/send?returnLongId=true&api-version=1";
        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);
        httpRequestMessage.Headers.Add("Authorization", ValmedexLegacyConfig.Require(options.AsiatechAuthorizationHeader, nameof(options.AsiatechAuthorizationHeader)));
        httpRequestMessage.Headers.Add("Scope", "ApiAccess");
        var requestBody = new System.Text.Json.Nodes.JsonArray();
        foreach (var item in mobile)
        {
            requestBody.Add(new System.Text.Json.Nodes.JsonObject
            {
                ["sourceAddress"] = options.AsiatechSourceAddress,
                ["destinationAddress"] = "98" + item.TrimStart('0'),
                ["messageText"] = message
            });
        }
        var httpContent = new StringContent(requestBody.ToString(), null, "application/json");
        httpRequestMessage.Content = httpContent;
        using var response = httpClient.Send(httpRequestMessage);
        response.EnsureSuccessStatusCode();
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Transactional e-mail via SendGrid. API key and sender come from
    /// <see cref="LegacyHelperOptions.SendGridApiKey"/>, <see cref="LegacyHelperOptions.SendGridFromEmail"/>
    /// and <see cref="LegacyHelperOptions.SendGridFromName"/>.
    /// </summary>
    public static async Task<Response> Email(string toEmail, string? toName, string subject, string body, string htmlbody = "")
    {
        var options = ValmedexLegacyConfig.Current;
        var client = new SendGridClient(ValmedexLegacyConfig.Require(options.SendGridApiKey, nameof(options.SendGridApiKey)));
        var from = new EmailAddress(options.SendGridFromEmail, options.SendGridFromName);
        var recipient = new EmailAddress(toEmail, toName);
        // An empty htmlbody makes the plain body double as the HTML part.
        var msg = MailHelper.CreateSingleEmail(from, recipient, subject, body, htmlbody == "" ? body : htmlbody);
        return await client.SendEmailAsync(msg);
    }

    /// <summary>
    /// Sends the code through Bale's Safir API as an OTP message addressed by phone number. The
    /// response body is not read, and a non-success status throws.
    /// </summary>
    public static async Task SendBaleOTPAsync(string mobile, string code)
    {
        var options = ValmedexLegacyConfig.Current;
        var client = new HttpClient();

        // The code is nested under message_data.otp_message.otp, and the phone number gets the
        // same 98 conversion as the SMS methods.
        var payload = new System.Text.Json.Nodes.JsonObject
        {
            ["bot_id"] = options.BaleSafirBotId,
            ["phone_number"] = "98" + mobile.TrimStart('0'),
            ["message_data"] = new System.Text.Json.Nodes.JsonObject
            {
                ["otp_message"] = new System.Text.Json.Nodes.JsonObject { ["otp"] = code }
            }
        };

        var request = new HttpRequestMessage(HttpMethod.Post, "https://safir.bale.ai/api/v3/send_message");
        request.Headers.Add("api-access-key", ValmedexLegacyConfig.Require(options.BaleSafirApiAccessKey, nameof(options.BaleSafirApiAccessKey)));
        request.Content = new StringContent(payload.ToString(), Encoding.UTF8, "application/json");

        var response = await client.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }
}
