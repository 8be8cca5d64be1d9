// Stand-in for the brevo_csharp package, which is not served here: only what the library calls.
// SendTransacEmailAsync posts the message as JSON, with the api-key header, to
// Configuration.BasePath (Brevo's API unless the BREVO_BASE_PATH environment variable names
// another address).
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace brevo_csharp.Client
{
    public class Configuration
    {
        public string BasePath { get; set; } =
            Environment.GetEnvironmentVariable("BREVO_BASE_PATH") ?? "https://api.brevo.com/v3";

        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public IDictionary<string, string> ApiKey { get; } = new Dictionary<string, string>();
    }
}

namespace brevo_csharp.Api
{
    using brevo_csharp.Client;
    using brevo_csharp.Model;

    public class TransactionalEmailsApi
    {
        private readonly Configuration _configuration;

        public TransactionalEmailsApi(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Unlike the library, which returns a CreateSmtpEmail carrying the message id and throws
        /// its ApiException on a failed call, this stub returns no result and throws
        /// HttpRequestException with the status code and response body.
        /// </summary>
        public async Task SendTransacEmailAsync(SendSmtpEmail sendSmtpEmail)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_configuration.Timeout) };
            using var request = new HttpRequestMessage(HttpMethod.Post, _configuration.BasePath.TrimEnd('/') + "/smtp/email")
            {
                Content = JsonContent.Create(sendSmtpEmail)
            };
            foreach (var (name, value) in _configuration.ApiKey)
                request.Headers.Add(name, value);

            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(
                    $"Error calling SendTransacEmail: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}",
                    null, response.StatusCode);
        }
    }
}

namespace brevo_csharp.Model
{
    public class SendSmtpEmailSender(string? name = null, string? email = null)
    {
        [JsonPropertyName("name")] public string? Name { get; set; } = name;
        [JsonPropertyName("email")] public string? Email { get; set; } = email;
    }

    public class SendSmtpEmailTo(string email, string? name = null)
    {
        [JsonPropertyName("email")] public string Email { get; set; } = email;
        [JsonPropertyName("name")] public string? Name { get; set; } = name;
    }

    public class SendSmtpEmail(SendSmtpEmailSender? sender = null, List<SendSmtpEmailTo>? to = null,
        string? htmlContent = null, string? textContent = null, string? subject = null)
    {
        [JsonPropertyName("sender")] public SendSmtpEmailSender? Sender { get; set; } = sender;
        [JsonPropertyName("to")] public List<SendSmtpEmailTo>? To { get; set; } = to;
        [JsonPropertyName("htmlContent"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? HtmlContent { get; set; } = htmlContent;
        [JsonPropertyName("textContent"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? TextContent { get; set; } = textContent;
        [JsonPropertyName("subject")] public string? Subject { get; set; } = subject;
    }
}
