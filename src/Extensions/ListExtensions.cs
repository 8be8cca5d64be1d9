/*
 * Adds a typed list to a list of untyped lists only when the typed list has at least one element.
 */
using System.Collections;

namespace Valmedex.Corelib.Extensions;

public static class ListExtensions
{
    public static void AddIfNotEmpty<T>(this List<IList> destination, List<T> source)
    {
        if (source.Any())
            destination.Add(source);
    }
}
