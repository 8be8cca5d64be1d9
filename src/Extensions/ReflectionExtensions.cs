/*
 * Reflection helpers: awaiting a method invoked through reflection, finding an overload by name
 * and parameter count on a property's type, and listing collection-typed properties.
 */
using System.Reflection;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Valmedex.Corelib.Extensions;

public static class ReflectionExtensions
{
    public static async Task<object> InvokeAsync(this MethodInfo @this, object obj, params object[] parameters)
    {
        // The result is cast to dynamic so that any awaitable return type can be awaited. After
        // the await, GetResult yields its value.
        var task = (dynamic)@this.Invoke(obj, parameters);
        await task;
        return task.GetAwaiter().GetResult();
    }

    public static MethodInfo FindMethod(this PropertyInfo propertyInfo, string methodName, int parametersCount)
    {
        // Searches the return type of the getter, not the property's declaring type. Single throws
        // when no overload, or more than one, has that parameter count.
        return propertyInfo.GetMethod.ReturnType.GetRuntimeMethods()
            .Where(m => m.Name.Equals(methodName))
            .Select(m => new
            {
                Method = m,
                Parameters = m.GetParameters()
            })
            .Single(m => m.Parameters.Length == parametersCount)
            ?.Method;
    }

    public static IEnumerable<PropertyInfo> GetNavigationProperties(this Type type)
    {
        // Matches only properties declared exactly as ICollection<T>, so a List<T> property is not
        // included.
        return type.GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ICollection<>));
    }
}
