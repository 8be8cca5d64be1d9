/*
 * Looks up a public concrete class by exact name in the assembly that defines a given type.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Valmedex.Corelib.Helpers
{
    public class AssemblyHelper
    {
        public static Type GetSingleType(Type sourceAssembley, string entityName)
        {
            // Null if nothing matches; throws if several exported classes share the name.
            return sourceAssembley.Assembly.GetExportedTypes()
            .SingleOrDefault(a => a.IsClass && !a.IsAbstract && a.Name.Equals(entityName));
        }
    }
}
