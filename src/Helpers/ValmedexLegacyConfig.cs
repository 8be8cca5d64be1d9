namespace Valmedex.Corelib.Helpers;

/// <summary>
/// Process-wide holder of the <see cref="LegacyHelperOptions"/> that the static helpers read.
/// </summary>
public static class ValmedexLegacyConfig
{
    private static LegacyHelperOptions _current = new();

    /// <summary>
    /// The options in force; the defaults until <see cref="Apply"/> is called. Never null.
    /// </summary>
    public static LegacyHelperOptions Current => Volatile.Read(ref _current);

    public static void Apply(LegacyHelperOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        Volatile.Write(ref _current, options);
    }

    /// <summary>
    /// Returns <paramref name="value"/>, or throws when the setting is blank.
    /// </summary>
    public static string Require(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new InvalidOperationException($"{LegacyHelperOptions.SectionName}:{name} is not configured.");
        return value;
    }
}
