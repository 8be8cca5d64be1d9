/*
 * Validates an uploaded form file against storage settings and reports the outcome as a result
 * object rather than by throwing. A null or zero-length file fails first. Unless
 * SkipDefaultValidations is set, the size limit and the MIME allow-list are checked next. Each
 * custom rule then runs in list order, and the first failing rule's result is returned. Any
 * exception, from a rule or from the checks themselves, becomes a failure result that carries the
 * exception.
 */
using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.Shared.ObjectStorage.Models;

namespace Valmedex.Corelib.Shared.ObjectStorage.Extensions;

public static class IFormFileExtensions
{
    public static StorageOperationResult<bool> ValidateFile(this IFormFile file, ObjectStorageSettings settings)
    {
        try
        {
            // Handle null file first
            if (!ValidateFileBasics(file))
                return StorageOperationResult<bool>.Failure("File is null or empty");

            // Only run default validations if not explicitly disabled
            if (!settings.SkipDefaultValidations)
            {
                var defaultValidationResult = RunDefaultValidations(file, settings);
                if (!defaultValidationResult.IsSuccess)
                    return defaultValidationResult;
            }

            // Always run custom validation rules
            foreach (var rule in settings.CustomValidationRules)
            {
                // A rule that throws ends the loop at once, so later rules never run for this
                // file.
                try
                {
                    var ruleResult = rule.Validate(file);
                    if (!ruleResult.IsSuccess)
                        return ruleResult;
                }
                catch (Exception ex)
                {
                    return StorageOperationResult<bool>.Failure(ex);
                }
            }
            
            return StorageOperationResult<bool>.Success(true);
        }
        catch (Exception ex)
        {
            return StorageOperationResult<bool>.Failure(ex);
        }
    }

    /// <summary>
    /// The size check runs before the MIME check. An oversized file with a disallowed type
    /// therefore reports only the size error.
    /// </summary>
    private static StorageOperationResult<bool> RunDefaultValidations(IFormFile file, ObjectStorageSettings settings)
    {
        if (!ValidateFileSize(file, settings))
            return StorageOperationResult<bool>.Failure($"File size exceeds limit of {MaxSizeFor(file, settings)} bytes");

        if (!ValidateMimeType(file, settings))
            return StorageOperationResult<bool>.Failure($"Unsupported MIME type: {file.ContentType}");

        return StorageOperationResult<bool>.Success(true);
    }

    private static bool ValidateFileBasics(IFormFile file)
    {
        // The property pattern is false for null as well as for Length 0, so a missing file never
        // reaches the size or type checks.
        return file is { Length: > 0 };
    }

    private static bool ValidateFileSize(IFormFile file, ObjectStorageSettings settings)
    {
        var maxAllowed = MaxSizeFor(file, settings);
        return file.Length <= maxAllowed;
    }

    /// <summary>
    /// A per-type limit overrides the default. For example, if "image/png" maps to 2000000, a 3 MB
    /// png fails, while a type with no entry uses DefaultMaxSize (10485760 unless changed). A null
    /// ContentType makes the lookup throw, and the outer catch turns that into a failure.
    /// </summary>
    private static long MaxSizeFor(IFormFile file, ObjectStorageSettings settings) =>
        settings.MimeTypeMaxSizes.GetValueOrDefault(file.ContentType, settings.DefaultMaxSize);

    private static bool ValidateMimeType(IFormFile file, ObjectStorageSettings settings)
    {
        // Membership is exact string matching under the set's comparer. When default validations
        // are on, an empty set rejects every file.
        return settings.AllowedMimeTypes.Contains(file.ContentType);
    }
}
