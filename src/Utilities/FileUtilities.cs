/*
 * Builds an object-storage path from a bucket and a file name.
 */
using Valmedex.Corelib.Shared.ObjectStorage.Models;

namespace Valmedex.Corelib.Utilities
{
    public static class FileUtilities
    {
        public static string GetFileUrl(BucketTypes bucket, string fileName)
        {
            // The enum value is written by its member name, giving "<Member>/fileName".
            return $"{bucket}/{fileName}";
        }
    }
}
