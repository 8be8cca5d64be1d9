/*
 * Concrete S3-backed storage service. It unwraps ObjectStorageSettings from the options and passes
 * them, with the logger and the injected IAmazonS3 client, to BaseAmazonS3Service, adding no
 * behaviour of its own.
 */
using Valmedex.Corelib.Shared.ObjectStorage.Base;
using Valmedex.Corelib.Shared.ObjectStorage.Models;
using Amazon.S3;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Valmedex.Corelib.Shared.ObjectStorage.Storages.ArvanCloud;

public class ArvanCloudService : BaseAmazonS3Service
{
    public ArvanCloudService(
        IOptions<ObjectStorageSettings> option,
        ILogger<ArvanCloudService> logger,
        IAmazonS3 client) : base(logger, client, option.Value)
    {
    }
}
