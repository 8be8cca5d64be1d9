/*
 * Registers S3 object storage for dependency injection. The configuration delegate is bound as
 * options and is also applied at once to a local settings object that the singleton IAmazonS3
 * factory captures. The client targets ServiceURL with path-style addressing and HmacSHA1 signing,
 * and ArvanCloudService is registered as the scoped IObjectStorageService. AddArvanCloudStorage
 * forwards to AddS3Storage.
 */
using Amazon.S3;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.ObjectStorage.Base;
using Valmedex.Corelib.Shared.ObjectStorage.Models;
using Valmedex.Corelib.Shared.ObjectStorage.Storages.ArvanCloud;

namespace Valmedex.Corelib.Shared.ObjectStorage.Extensions;

public static class StorageServiceExtensions
{
    public static IServiceCollection AddS3Storage(
        this IServiceCollection services,
        Action<ObjectStorageSettings> configureOptions
        )
    {
        services.Configure(configureOptions);

        // The delegate runs twice, once here for the client and again whenever options are
        // resolved, so it must produce the same values both times.
        var settings = new ObjectStorageSettings();
        configureOptions(settings);

        services.AddSingleton<IAmazonS3>(_ =>
        {
            var config = new AmazonS3Config
            {
                // Custom endpoint e.g. ArvanCloud / MinIO / WasabiCloud
                ServiceURL = settings.ServiceURL,
                ForcePathStyle = true,
                SignatureMethod = Amazon.Runtime.SigningAlgorithm.HmacSHA1
            };

            // Setting RegionEndpoint clears ServiceURL, so beside a custom server the region only
            // signs the requests.
            if (!string.IsNullOrWhiteSpace(settings.Region) && string.IsNullOrWhiteSpace(settings.ServiceURL))
                config.RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(settings.Region);
            else if (!string.IsNullOrWhiteSpace(settings.Region))
                config.AuthenticationRegion = settings.Region;

            // The client is created on first resolution and then reused. Changes made to the
            // options afterwards do not reach it, because it uses the captured settings.
            return new AmazonS3Client(
                settings.AccessKey,
                settings.SecretKey,
                config);
        });

        // Default storage service
        services.AddScoped<IObjectStorageService, ArvanCloudService>();

        return services;
    }
    // Use this method to register ArvanCloud storage service
    public static IServiceCollection AddArvanCloudStorage(
        this IServiceCollection services,
        Action<ObjectStorageSettings> configureOptions)
    {
        var settings = new ObjectStorageSettings();
        configureOptions(settings);

        // Calling this in addition to AddS3Storage adds a second client and service registration,
        // and a single resolution returns the last one registered.
        return services.AddS3Storage(configureOptions);
    }
}
