/*
 * Declares a named rule that checks an IFormFile and returns a StorageOperationResult of bool.
 */
using Microsoft.AspNetCore.Http;

namespace Valmedex.Corelib.Shared.ObjectStorage.Models.Validation;

public interface IFileValidationRule
{
    string RuleName { get; }
    StorageOperationResult<bool> Validate(IFormFile file);
}
