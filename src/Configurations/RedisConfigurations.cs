/*
 * Registers a Redis-backed distributed cache and one shared StackExchange.Redis connection. Both
 * are built from the configured connection string with the password appended. The cache's
 * multiplexer factory resolves the registered singleton, so the cache and any other
 * IConnectionMultiplexer consumer share one connection, created on first resolution.
 */
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Settings;
using StackExchange.Redis;

namespace Valmedex.Corelib.Configurations;

public static class RedisConfigurations
{
    public static void AddCustomRedis(this IServiceCollection services, RedisSettings redisSettings)
    {
        string connectionString = $"{redisSettings.ConnectionString},password={redisSettings.Password}";
        services.AddStackExchangeRedisCache(options =>
        {
            options.Configuration = connectionString;
            options.InstanceName = redisSettings.InstanceName;
        });
        
        services.AddOptions<RedisCacheOptions>().Configure<IServiceProvider>((options, provider) =>
        {
            options.ConnectionMultiplexerFactory = () =>
                Task.FromResult(provider.GetRequiredService<IConnectionMultiplexer>());
        });

        // Create and register ConnectionMultiplexer
        services.AddSingleton<IConnectionMultiplexer>(provider => ConnectionMultiplexer.Connect(CreateConnectionOptions(connectionString)));
    }

    // Helper method to create consistent ConfigurationOptions
    internal static ConfigurationOptions CreateConnectionOptions(string configuration)
    {
        var options = ConfigurationOptions.Parse(configuration);
        // Connecting does not throw when the server is unreachable at startup; the multiplexer
        // keeps retrying in the background.
        options.AbortOnConnectFail = false;
        return options;
    }
}
