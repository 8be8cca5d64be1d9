/*
 * Fluent helpers that change the given settings instance in place and return that same instance,
 * so calls can be chained. Added rules run in the order they were added, after the default checks.
 * The two toggles set the flag that ValidateFile reads.
 */
using Valmedex.Corelib.Shared.ObjectStorage.Models;
using Valmedex.Corelib.Shared.ObjectStorage.Models.Validation;

namespace Valmedex.Corelib.Shared.ObjectStorage.Extensions;

public static class ObjectStorageSettingsExtensions
{
    public static ObjectStorageSettings AddValidationRule(this ObjectStorageSettings settings, IFileValidationRule rule)
    {
        settings.CustomValidationRules.Add(rule);
        return settings;
    }
    
    public static ObjectStorageSettings DisableDefaultValidations(this ObjectStorageSettings settings)
    {
        settings.SkipDefaultValidations = true;
        return settings;
    }
    
    public static ObjectStorageSettings EnableDefaultValidations(this ObjectStorageSettings settings)
    {
        settings.SkipDefaultValidations = false;
        return settings;
    }
}
