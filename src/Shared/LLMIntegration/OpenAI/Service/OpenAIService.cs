/*
 * Wraps a Semantic Kernel with an OpenAI chat-completion connector built from OpenAISettings. The
 * constructor builds it once, and GetKernelAsync hands back that same kernel as a completed task.
 */
using OpenAI;
using System.ClientModel;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Valmedex.Corelib.Shared.LLMIntegration.Base;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Service;

public class OpenAIService : ILLMService
{
    private readonly OpenAISettings _settings;
    private readonly Kernel _kernel;

    public OpenAIService(OpenAISettings settings)
    {
        _settings = settings;
        _kernel = CreateKernel();
    }

    public LLMType ModelType => LLMType.OpenAI;
    
    public Task<Kernel> GetKernelAsync() => Task.FromResult(_kernel);

    private Kernel CreateKernel()
    {
        // A non-blank EndPoint routes requests to that address through an OpenAIClient holding the
        // API key; a whitespace-only value counts as unset.
        if (!string.IsNullOrWhiteSpace(_settings.EndPoint))
        {
            // new Uri throws for a value that is not an absolute URI, which fails service
            // construction.
            var options = new OpenAIClientOptions { Endpoint = new Uri(_settings.EndPoint) };
            var client = new OpenAIClient(new ApiKeyCredential(_settings.ApiKey), options);
            var builder = Kernel.CreateBuilder();
            
            #pragma warning disable SKEXP0010, SKEXP0001, OPENAI001
            builder.Services
                .AddOpenAIChatCompletion(_settings.ModelId, client);
            #pragma warning restore SKEXP0010, SKEXP0001, OPENAI001

            return builder.Build();
        }
        else
        {
            // With no endpoint, the connector gets the model id and key directly and uses its
            // default service address.
            var builder = Kernel.CreateBuilder();
            #pragma warning disable SKEXP0010, SKEXP0001, OPENAI001
            builder.Services
                .AddOpenAIChatCompletion(_settings.ModelId, _settings.ApiKey);
            #pragma warning restore SKEXP0010, SKEXP0001, OPENAI001
            
            return builder.Build();
        }
    }
}
