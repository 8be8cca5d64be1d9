/*
 * Reads display text from enum members, falling back to the member name whenever no attribute
 * supplies it. Two attributes are read: Description and Display, the latter through the property
 * chosen by DisplayProperty or a static resource property. Helpers list all enum values, the set
 * flags of a value, or a value-to-text map.
 */
namespace Valmedex.Corelib.Extensions;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

/// <summary>
/// Utility class to get description (and potentially other Data Annotations in the future) from enums.
/// </summary>
public static class EnumExtensions
{
    public static string GetDescription(this Enum @enum)
    {
        // A combined flags value has no single member, e.g. "Read, Write", so GetMember returns
        // nothing and the ToString text is returned.
        var attributes = @enum.GetType().GetMember(@enum.ToString());
        if (attributes != null && attributes.Length > 0)
        {
            var descriptionAttribute = attributes[0]
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (descriptionAttribute != null && descriptionAttribute.Length > 0)
                return ((DescriptionAttribute)descriptionAttribute[0]).Description;
        }

        return @enum.ToString();
    }
    public static IEnumerable<T> GetEnumValues<T>(this T input) where T : struct
    {
        // The struct constraint allows any value type, so the enum check happens at run time.
        if (!typeof(T).IsEnum) throw new NotSupportedException();

        return Enum.GetValues(input.GetType()).Cast<T>();
    }
    public static IEnumerable<T> GetEnumFlags<T>(this T input) where T : struct
    {
        if (!typeof(T).IsEnum) throw new NotSupportedException();

        // A member whose value is 0 is always yielded, because HasFlag(0) is true for every input.
        foreach (var value in Enum.GetValues(input.GetType()))
            if ((input as Enum).HasFlag(value as Enum))
                yield return (T)value;
    }
    public static string ToDisplay(
        this Enum value, DisplayProperty property = DisplayProperty.Name)
    {
        Assert.NotNull(value, nameof(value));

        // The Display property is read by the name of the DisplayProperty value through
        // reflection, and a null property value falls back to the member name.
        var attribute = value.GetType().GetField(value.ToString())
            .GetCustomAttributes(false)
            .OfType<DisplayAttribute>()
            .FirstOrDefault();

        return attribute == null
            ? value.ToString()
            : attribute.GetType().GetProperty(property.ToString()).GetValue(attribute, null)?.ToString() ?? value.ToString();
    }
    public static Dictionary<int, string> ToDictionary(this Enum value)
    {
        // Keys come from Convert.ToInt32, so the underlying values must fit in an int.
        return Enum.GetValues(value.GetType())
            .Cast<Enum>()
            .ToDictionary(p => Convert.ToInt32(p),
            q => q.ToDisplay());
    }


}
public static class EnumExtention
{
    public static string GetDisplayName(this Enum enumValue)
    {
        // First() throws when the value matches no named member, such as an undefined number.
        var attr = enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttribute<DisplayAttribute>();
        if (attr == null) return enumValue.ToString();

        // With a resource type, the text comes from the public static property named by Name, e.g.
        // a localized resource string.
        if (attr.ResourceType != null && !string.IsNullOrEmpty(attr.Name))
        {
            var prop = attr.ResourceType.GetProperty(attr.Name, BindingFlags.Public | BindingFlags.Static);
            if (prop != null)
                return prop.GetValue(null)?.ToString() ?? attr.Name;
        }

        return attr.GetName() ?? enumValue.ToString();
    }

    public static int GetValue(this Enum enumValue)
    {
        return Convert.ToInt32(enumValue);
    }
}
