/*
 * Uploads and deletes objects in an S3-compatible store, with virtual members that subclasses can
 * specialize. Each public upload validates the file against the settings and names it with a fresh
 * GUID plus the lower-cased original extension. It then calls UploadToS3Async, which opens the
 * file stream and sends a request built by CreatePutObjectRequest. S3 exceptions and unexpected
 * statuses come back as failed StorageOperationResult values rather than thrown exceptions.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Valmedex.Corelib.Shared.ObjectStorage.Extensions;
using Valmedex.Corelib.Shared.ObjectStorage.Models;
using System.Net;

namespace Valmedex.Corelib.Shared.ObjectStorage.Base;

public abstract class BaseAmazonS3Service : IObjectStorageService
{
    protected readonly ILogger<BaseAmazonS3Service> _logger;
    protected readonly IAmazonS3 _s3Client;
    protected readonly ObjectStorageSettings _options;

    protected BaseAmazonS3Service(
        ILogger<BaseAmazonS3Service> logger,
        IAmazonS3 client,
        ObjectStorageSettings options)
    {
        _logger = logger;
        _s3Client = client;
        _options = options;

        // When the client is a concrete AmazonS3Client, its config is switched to path-style
        // addressing and HmacSHA1 signing. This changes that client object for every holder of it,
        // while other IAmazonS3 implementations are left untouched.
        if (_s3Client is AmazonS3Client concreteClient &&
            concreteClient.Config is AmazonS3Config s3Config)
        {
            s3Config.ForcePathStyle = true;
            s3Config.SignatureMethod = Amazon.Runtime.SigningAlgorithm.HmacSHA1;
        }
    }

    public virtual async Task<StorageOperationResult<string>> UploadFileAsync(
        IFormFile? file,
        BucketTypes bucket,
        bool? isPrivate = false,
        CancellationToken cancellationToken = default)
    {
        // ValidateFile runs on the nullable file, and the null-forgiving uses below rely on a
        // failed validation returning here first.
        var validation = file.ValidateFile(_options);
        if (!validation.IsSuccess)
            return StorageOperationResult<string>.Failure(validation.ErrorMessage!);

        var fileName = GenerateUniqueFileName(file)!;

        try
        {
            var operation = await UploadToS3Async(
                file,
                bucket,
                fileName,
                isPrivate,
                cancellationToken);

            // On success the caller gets the generated key, not the original file name, and needs
            // that key for a later delete.
            return operation.IsSuccess
                ? StorageOperationResult<string>.Success(fileName)
                : StorageOperationResult<string>.Failure(operation.ErrorMessage!);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to upload file {FileName}", fileName);
            return StorageOperationResult<string>.Failure(ex);
        }
    }

    public virtual async Task<StorageOperationResult<string>> UploadFileAsync(
        IFormFile? file,
        BucketTypes bucket,
        string prefixPath,
        bool? isPrivate = false,
        CancellationToken cancellationToken = default)
    {
        var validation = file.ValidateFile(_options);
        if (!validation.IsSuccess)
            return StorageOperationResult<string>.Failure(validation.ErrorMessage!);

        var fileName = GenerateUniqueFileName(file)!;
        // Example: prefix "reports" gives "reports/<guid>.pdf", and an empty prefix gives
        // "/<guid>.pdf".
        var path = prefixPath + "/" + fileName;

        try
        {
            var operation = await UploadToS3Async(
                file,
                bucket,
                path,
                isPrivate,
                cancellationToken);

            return operation.IsSuccess
                ? StorageOperationResult<string>.Success(path)
                : StorageOperationResult<string>.Failure(operation.ErrorMessage!);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to upload file {path}", path);
            return StorageOperationResult<string>.Failure(ex);
        }
    }

    public virtual async Task<StorageOperationResult<bool>> DeleteFileAsync(
        BucketTypes bucket,
        string key,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(key))
            return StorageOperationResult<bool>.Failure("Key name must be provided");

        try
        {
            // The bucket name is the enum member's name, so each BucketTypes value has to match an
            // existing bucket exactly.
            var response = await _s3Client.DeleteObjectAsync(
                new DeleteObjectRequest
                {
                    BucketName = bucket.ToString(),
                    Key = key
                }, cancellationToken);

            // Both 200 and 204 count as a successful delete; S3 commonly answers a delete with
            // 204.
            return response.HttpStatusCode is HttpStatusCode.OK or HttpStatusCode.NoContent
                ? StorageOperationResult<bool>.Success(true)
                : StorageOperationResult<bool>.Failure(
                    $"Delete failed with status {response.HttpStatusCode}");
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // S3's DeleteObject is idempotent — a key that doesn't exist is still a successful delete.
            return StorageOperationResult<bool>.Success(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting file '{Key}'", key);
            return StorageOperationResult<bool>.Failure(ex);
        }
    }

    protected virtual async Task<StorageOperationResult<bool>> UploadToS3Async(
        IFormFile? file,
        BucketTypes bucket,
        string fileName,
        bool? isPrivate,
        CancellationToken cancellationToken)
    {
        try
        {
            // await using keeps the stream open until PutObjectAsync has read it and disposes it
            // on every exit from the try.
            await using var stream = file!.OpenReadStream();

            // A null isPrivate is treated as false, which produces a publicly readable object.
            var putRequest = CreatePutObjectRequest(
                stream,
                bucket,
                fileName,
                file.ContentType,
                isPrivate ?? false
                );

            var response = await _s3Client.PutObjectAsync(putRequest, cancellationToken);

            // Only 200 counts as a successful put, and any other status is reported with its code.
            return response.HttpStatusCode == HttpStatusCode.OK
                ? StorageOperationResult<bool>.Success(true)
                : StorageOperationResult<bool>.Failure(
                    $"Upload failed with status {response.HttpStatusCode}");
        }
        catch (Exception ex)
        {
            // Because this catch turns exceptions into failures, the catch blocks in the public
            // upload methods only see exceptions raised outside this base method.
            _logger.LogError(ex, "Error uploading file {FileName}", fileName);
            return StorageOperationResult<bool>.Failure(ex);
        }
    }

    protected virtual PutObjectRequest CreatePutObjectRequest(
        Stream stream,
        BucketTypes bucket,
        string fileName,
        string contentType,
        bool isPrivate = false)
    {
        // The caller's key and stream are used unchanged, and the SDK reads the stream during the
        // put.
        return new PutObjectRequest
        {
            BucketName = bucket.ToString(),
            Key = fileName,
            InputStream = stream,
            ContentType = contentType,
            // Default to PublicRead so uploaded objects are world-readable via their
            // object URL. Callers that want a private object pass isPrivate: true.
            CannedACL = isPrivate ? S3CannedACL.Private : S3CannedACL.PublicRead
        };
    }

    private static string GenerateUniqueFileName(IFormFile file)
    {
        // Example: "Scan.PDF" yields ".pdf", so the key becomes "<guid>.pdf". A name without a dot
        // yields an empty extension and leaves just the GUID.
        var extension = Path.GetExtension(file.FileName)?.ToLowerInvariant();
        return $"{Guid.NewGuid()}{extension}";
    }

}
