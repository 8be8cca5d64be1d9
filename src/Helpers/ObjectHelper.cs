/*
 * Converts objects to and from UTF-8 JSON bytes with System.Text.Json. A null input gives
 * default(T) or null rather than an exception.
 */
using System.IO;
using System.Text.Json;

namespace Valmedex.Corelib.Helpers
{
    public static class ObjectHelper
    {
        public static T FromByteArray<T>(this byte[] data)
        {
            if (data == null)
                return default(T);
            using var ms = new MemoryStream(data);
            return JsonSerializer.Deserialize<T>(ms)!;
        }
        public static byte[] ToByteArray<T>(T obj)
        {
            if (obj == null)
                return null!;
            using var ms = new MemoryStream();
            JsonSerializer.Serialize(ms, obj);
            return ms.ToArray();
        }
    }
}
