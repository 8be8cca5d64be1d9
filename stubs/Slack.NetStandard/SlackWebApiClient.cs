// Stand-in for the Slack.NetStandard package, which is not served here: only what the library
// calls. Chat.Post sends chat.postMessage with the bearer token to the Slack Web API, or to the
// address in the SLACK_API_BASE_URL environment variable.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Slack.NetStandard.Messages.Blocks;
using Slack.NetStandard.Messages.Elements;
using Slack.NetStandard.WebApi.Chat;

namespace Slack.NetStandard
{
    public class SlackWebApiClient
    {
        public SlackWebApiClient(string token)
        {
            var baseAddress = Environment.GetEnvironmentVariable("SLACK_API_BASE_URL") ?? "https://slack.com/api/";
            var client = new HttpClient { BaseAddress = new Uri(baseAddress.TrimEnd('/') + "/") };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            Chat = new ChatApi(client);
        }

        public ChatApi Chat { get; }
    }
}

namespace Slack.NetStandard.WebApi.Chat
{
    public class ChatApi
    {
        private static readonly JsonSerializerOptions Json = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new RuntimeTypeConverter<IMessageBlock>(), new RuntimeTypeConverter<IMessageElement>() }
        };

        private readonly HttpClient _client;

        internal ChatApi(HttpClient client) => _client = client;

        /// <summary>
        /// Posts the message; Slack answers 200 with ok=false on a refused call, which throws here.
        /// </summary>
        public async Task<JsonElement> Post(PostMessageRequest request)
        {
            using var response = await _client.PostAsJsonAsync("chat.postMessage", request, Json);
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadFromJsonAsync<JsonElement>();
            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty("ok", out var ok) || !ok.GetBoolean())
                throw new HttpRequestException($"chat.postMessage failed: {body}");
            return body;
        }

        private sealed class RuntimeTypeConverter<T> : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                throw new NotSupportedException();

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
                JsonSerializer.Serialize(writer, value, value!.GetType(), options);
        }
    }

    public class PostMessageRequest
    {
        [JsonPropertyName("channel")] public string Channel { get; set; } = string.Empty;
        [JsonPropertyName("blocks")] public IList<IMessageBlock>? Blocks { get; set; }
    }
}

namespace Slack.NetStandard.Messages.Blocks
{
    public interface IMessageBlock
    {
        [JsonPropertyName("type")] string Type { get; }
    }

    public class Section : IMessageBlock
    {
        [JsonPropertyName("type")] public string Type => "section";
        [JsonPropertyName("text")] public PlainText? Text { get; set; }
        [JsonPropertyName("accessory")] public IMessageElement? Accessory { get; set; }
    }
}

namespace Slack.NetStandard.Messages.Elements
{
    public interface IMessageElement
    {
        [JsonPropertyName("type")] string Type { get; }
    }

    public class PlainText(string text)
    {
        [JsonPropertyName("type")] public string Type => "plain_text";
        [JsonPropertyName("text")] public string Text { get; set; } = text;
    }
}
