/*
 * Holds the connection values and generation defaults shared by the provider settings types;
 * defaults such as temperature 0.7 and 2000 max tokens stand unless the registration callback
 * overwrites them.
 */
namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

public abstract class LLMSettings
{
    public string ModelId { get; set; } = string.Empty;
    public string EndPoint { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
    public string OrganizationId { get; set; } = string.Empty;
    public float Temperature { get; set; } = 0.7f;
    public int MaxTokens { get; set; } = 2000;
    public float TopP { get; set; } = 1.0f;
    public float FrequencyPenalty { get; set; } = 0.0f;
    public float PresencePenalty { get; set; } = 0.0f;
}
