/*
 * Declares storage calls that each return a StorageOperationResult: two upload overloads that
 * yield a string, and a delete by bucket and key that yields a bool.
 */
using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.Shared.ObjectStorage.Models;

namespace Valmedex.Corelib.Shared.ObjectStorage.Base;

public interface IObjectStorageService
{
    Task<StorageOperationResult<string>> UploadFileAsync(IFormFile file, BucketTypes bucket, bool? isPrivate = false, CancellationToken cancellationToken = default);
    Task<StorageOperationResult<bool>> DeleteFileAsync(BucketTypes bucket, string key, CancellationToken cancellationToken = default);
       
    /// <summary>
    /// A string passed third binds to this overload, since the other upload overload takes a
    /// nullable bool in that slot.
    /// </summary>
    Task<StorageOperationResult<string>> UploadFileAsync(IFormFile file, BucketTypes bucket, string prefixPath, bool? isPrivate = false, CancellationToken cancellationToken = default);
   
}
