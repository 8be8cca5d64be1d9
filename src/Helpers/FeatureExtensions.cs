/*
 * Turns a feature value into its enum member name, which is used as the stored feature name.
 */
namespace Valmedex.Corelib.Helpers;

public static class FeatureExtensions
{
    public static string GetFeatureName(this TempFeatureUsage.LogableFeatures feature)
    {
        return feature.ToString();
    }
}
