/*
 * Wraps a Semantic Kernel wired to an Ollama chat-completion connector, using the model id and
 * endpoint from LlamaSettings. The kernel is built once in the constructor, and GetKernelAsync
 * returns that same instance as an already-completed task.
 */
using System.ClientModel;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Valmedex.Corelib.Shared.LLMIntegration.Base;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;

namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Service;

public class LlamaService : ILLMService
{
    private readonly LlamaSettings _settings;
    private readonly Kernel _kernel;

    public LlamaService(LlamaSettings settings)
    {
        _settings = settings;
        _kernel = CreateKernel();
    }

    public LLMType ModelType => LLMType.Llama;
    public Task<Kernel> GetKernelAsync() => Task.FromResult(_kernel);

    private Kernel CreateKernel()
    {
        var credential = new ApiKeyCredential(_settings.ApiKey);
        var builder = Kernel.CreateBuilder();
        
        #pragma warning disable SKEXP0001, SKEXP0003
        // EndPoint must be an absolute URI; the default empty string makes new Uri throw, so
        // constructing the service fails.
        builder.Services
            .AddOllamaChatCompletion(
                _settings.ModelId,
                new Uri(_settings.EndPoint)
            );
        #pragma warning restore SKEXP0001, SKEXP0003

        return builder.Build();
    }
}
