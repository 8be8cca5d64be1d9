/*
 * Adds nothing; its own type lets OpenAIService resolve separate settings.
 */
namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

public class OpenAISettings : LLMSettings
{
    
}
