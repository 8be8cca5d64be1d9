/*
 * Holds settings for the legacy helpers. Secret values such as keys, tokens and passwords default
 * to empty strings. Sender identity, chat and bot ids, and the base URL have fixed defaults, which
 * configuration can replace.
 */
namespace Valmedex.Corelib.Helpers
{
    public sealed class LegacyHelperOptions
    {
        /// <summary>
        /// Name of the configuration section these settings belong to. Code that reads the options
        /// must use this exact key.
        /// </summary>
        public const string SectionName = "ValmedexLegacyHelpers";

        public string AsiatechAuthorizationHeader { get; set; } = string.Empty;
        public string AsiatechSourceAddress { get; set; } = "9890000000";

        public string KavenegarApiKey { get; set; } = string.Empty;

        public string SendGridApiKey { get; set; } = string.Empty;
        public string SendGridFromEmail { get; set; } = "noreply@mail.example";
        public string SendGridFromName { get; set; } = "نمونه";

        public string BaleBotToken { get; set; } = string.Empty;
        public long BaleDefaultChatId { get; set; } = 1463410933;

        public string BaleSafirApiAccessKey { get; set; } = string.Empty;
        public long BaleSafirBotId { get; set; } = 502457471;

        public string PayPingToken { get; set; } = string.Empty;

        public string Neo4jUri { get; set; } = string.Empty;
        public string Neo4jUsername { get; set; } = string.Empty;
        public string Neo4jPassword { get; set; } = string.Empty;

        public string N8nBaseUrl { get; set; } = "https://n8n.example";
    }
}
