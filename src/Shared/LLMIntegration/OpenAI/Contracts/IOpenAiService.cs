/*
 * Declares a single async method that returns a Semantic Kernel Kernel.
 */
using Microsoft.SemanticKernel;

namespace Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Contracts;

public interface IOpenAiService
{
    Task<Kernel> GetKernelAsync();
}
