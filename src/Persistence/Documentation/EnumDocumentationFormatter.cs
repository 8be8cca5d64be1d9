/*
 * Turns an enum type into a one-line legend for a column comment. Each member becomes "value =
 * Name", with its label added in parentheses when attributes supply different text. The entries
 * are joined after the prefix and an optional flags marker. ColumnDocumentationExtensions appends
 * this legend to column comments. The validator later passes an enum column only if its comment
 * contains a member name, and this legend always includes every name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;

namespace Valmedex.Corelib.Persistence.Documentation;

/// <summary>
/// Renders an enum's members as a legend suitable for a column comment.
/// </summary>
public static class EnumDocumentationFormatter
{
    /// <summary>
    /// Returns a legend such as <c>Values: 0 = Inactive, 1 = Active</c>.
    /// Returns an empty string when <paramref name="enumType"/> is not an enum.
    /// </summary>
    public static string Format(Type enumType, ColumnDocumentationOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(enumType);
        options ??= new ColumnDocumentationOptions();

        // A nullable enum is unwrapped so its column still gets a legend. Any non-enum type
        // returns an empty string, which ApplyColumnComment reads as nothing to append.
        var underlying = Nullable.GetUnderlyingType(enumType) ?? enumType;
        if (!underlying.IsEnum)
        {
            return string.Empty;
        }

        // The stored value is what a query filters on, so it is always shown.
        var valueType = Enum.GetUnderlyingType(underlying);
        // Enum.GetNames orders names by unsigned value and lists aliases separately, so two names
        // sharing one value give two entries.
        var names = Enum.GetNames(underlying);
        var entries = new List<string>(names.Length);

        foreach (var name in names)
        {
            var raw = Enum.Parse(underlying, name);
            // Converting to the integral type makes the output show the stored number, not the
            // name. Invariant culture keeps it free of local formatting, so Active = 1 renders as
            // "1".
            var value = Convert.ChangeType(raw, valueType, CultureInfo.InvariantCulture) is IFormattable f
                ? f.ToString(null, CultureInfo.InvariantCulture)
                : raw.ToString() ?? name;

            var label = GetMemberLabel(underlying, name);
            // A label equal to the name is dropped to avoid output like "1 = Active (Active)".
            // With [Display(Description = "In use")], the entry is "1 = Active (In use)".
            entries.Add(label is not null && label != name
                ? $"{value} = {name} ({label})"
                : $"{value} = {name}");
        }

        // With default options, a [Flags] enum with Read = 1 and Write = 2 yields "[Flags] Values:
        // 1 = Read, 2 = Write".
        var marker = underlying.IsDefined(typeof(FlagsAttribute), inherit: false) ? options.FlagsMarker : string.Empty;

        return $"{marker}{options.EnumValuesPrefix}{string.Join(options.EnumValueSeparator, entries)}";
    }

    private static string? GetMemberLabel(Type enumType, string memberName)
    {
        var member = enumType.GetMember(memberName).FirstOrDefault();
        if (member is null)
        {
            return null;
        }

        // The label comes from the Display description first, then the Display name, then
        // DescriptionAttribute. DisplayNameAttribute is not consulted here.
        var display = member.GetCustomAttribute<DisplayAttribute>(inherit: false);
        if (display is not null)
        {
            var description = SafeResolve(display.GetDescription);
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            var name = SafeResolve(display.GetName);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
        }

        var plainDescription = member.GetCustomAttribute<DescriptionAttribute>(inherit: false)?.Description;
        return string.IsNullOrWhiteSpace(plainDescription) ? null : plainDescription;
    }

    /// <summary>
    /// DisplayAttribute getters throw InvalidOperationException when a ResourceType lookup fails.
    /// Returning null lets the next label source apply instead of failing the whole call.
    /// </summary>
    private static string? SafeResolve(Func<string?> resolve)
    {
        try
        {
            return resolve();
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
