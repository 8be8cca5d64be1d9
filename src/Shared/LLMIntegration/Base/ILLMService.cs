/*
 * Declares getting a Semantic Kernel Kernel asynchronously and reporting the service's LLMType;
 * OpenAI is 0 and therefore the default.
 */
using Microsoft.SemanticKernel;

namespace Valmedex.Corelib.Shared.LLMIntegration.Base;

public interface ILLMService
{
    Task<Kernel> GetKernelAsync();
    LLMType ModelType { get; }
}

public enum LLMType
{
    OpenAI,
    Llama
}
