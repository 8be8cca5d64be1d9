/*
 * Adds nothing; its own type lets LlamaService resolve separate settings.
 */
namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

public class LlamaSettings : LLMSettings
{
    
}
