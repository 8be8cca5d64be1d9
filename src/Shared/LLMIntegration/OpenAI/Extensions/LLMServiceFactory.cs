/*
 * Creates an ILLMService on demand. Each call builds a new instance with constructor arguments
 * taken from the service provider, rather than returning a registered singleton.
 */
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.LLMIntegration.Base;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Service;

namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Extensions;

public class LLMServiceFactory
{
    private readonly IServiceProvider _serviceProvider;

    public LLMServiceFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public ILLMService CreateService(LLMType type)
    {
        // The matching settings type must be registered, or ActivatorUtilities throws.
        return type switch
        {
            LLMType.OpenAI => ActivatorUtilities.CreateInstance<OpenAIService>(_serviceProvider),
            LLMType.Llama => ActivatorUtilities.CreateInstance<LlamaService>(_serviceProvider),
            _ => throw new ArgumentException($"Unsupported LLM type: {type}")
        };
    }
}
