/*
 * Guard helpers that throw when an argument is missing or empty. The exception's parameter name
 * joins the given name with the type, e.g. "id : System.Guid". Overloads split reference types
 * from nullable value types.
 */
namespace Valmedex.Corelib.Extensions;

public static class Assert
{
    public static void NotNull<T>(T? obj, string name, string? message = null)
        where T : class
    {
        if (obj is null)
            throw new ArgumentNullException(name + " : " + typeof(T), message);
    }

    public static void NotNull<T>(T? obj, string name, string? message = null)
        where T : struct
    {
        if (!obj.HasValue)
            throw new ArgumentNullException(name + " : " + typeof(T), message);
    }

    /// <summary>
    /// Empty means equal by reference to defaultValue (null by default, so null throws), a blank or
    /// whitespace-only string, or a sequence with no elements; Any() reads at most one element.
    /// </summary>
    public static void NotEmpty<T>(T obj, string name, string? message = null, T? defaultValue = null)
        where T : class
    {
        if (obj == defaultValue || (obj is string s && string.IsNullOrWhiteSpace(s)) ||
            (obj is System.Collections.IEnumerable list && !list.Cast<object>().Any()))
        {
            throw new ArgumentException("Argument is empty : " + message, name + " : " + typeof(T));
        }
    }
}
