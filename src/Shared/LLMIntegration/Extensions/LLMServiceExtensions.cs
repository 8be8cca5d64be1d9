/*
 * Registers a language-model provider. It builds the settings once through the caller's callback
 * and registers that instance as a singleton of its concrete type. It then registers the service
 * class for the chosen provider and always registers LLMServiceFactory.
 */
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.LLMIntegration.Base;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Extensions;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Service;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

namespace Valmedex.Corelib.Shared.LLMIntegration.Extensions;

public static class LLMServiceExtensions
{
    public static IServiceCollection AddLLMService<TSettings>(
        this IServiceCollection services,
        LLMType type,
        Action<TSettings> configureSettings) where TSettings : LLMSettings, new()
    {
        var settings = new TSettings();
        configureSettings(settings);
        services.AddSingleton<TSettings>(settings);

        // An LLMType value with no case here registers no service class, though the settings and
        // factory are still registered.
        switch (type)
        {
            case LLMType.OpenAI:
                services.AddSingleton<OpenAIService>();
                break;
            
            case LLMType.Llama:
                services.AddSingleton<LlamaService>();
                break;
        }

        services.AddSingleton<LLMServiceFactory>();
        return services;
    }
}
