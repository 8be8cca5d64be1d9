// Stand-in for Microsoft.SemanticKernel.Connectors.Ollama, which is not served here. It hands the
// chat completion on to the served OllamaSharp client.
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel.ChatCompletion;
using OllamaSharp;

namespace Microsoft.SemanticKernel;

public static class OllamaServiceCollectionExtensions
{
    /// <summary>
    /// Registers an Ollama chat model at <paramref name="endpoint"/> as the kernel's <see cref="IChatCompletionService"/>.
    /// </summary>
    public static IServiceCollection AddOllamaChatCompletion(this IServiceCollection services, string modelId, Uri endpoint)
    {
        return services.AddSingleton<IChatCompletionService>(_ =>
            ((IChatClient)new OllamaApiClient(endpoint, modelId)).AsChatCompletionService());
    }
}
