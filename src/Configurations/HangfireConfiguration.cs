/*
 * Registers Hangfire with SQL Server storage and a job-processing server, and maps the Hangfire
 * dashboard. Both registration branches apply identical serializer and storage settings; enabling
 * Sentry only appends UseSentry to the chain. The static JobStorage.Current is also set, to a
 * separate SqlServerStorage built from the same connection string with default options.
 */
using Hangfire;
using Hangfire.SqlServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Sentry.Hangfire;

namespace Valmedex.Corelib.Configurations;

public static class HangfireConfiguration
{
    public static void AddCustomHangfire(this IServiceCollection services, bool isDevelopment,
        string connectionString, string[] queue, bool enableSentry = false)
    {
        if (!enableSentry)
        {
            services.AddHangfire(configuration =>
            {
                // Commands may run for up to an hour and batches for up to 100 minutes. A fetched
                // job uses a five-minute sliding invisibility timeout, queue polling uses a zero
                // interval, and global locks are disabled.
                configuration.SetDataCompatibilityLevel(CompatibilityLevel.Version_170)
                    .UseSimpleAssemblyNameTypeSerializer()
                    .UseRecommendedSerializerSettings()
                    .UseSqlServerStorage(connectionString, new SqlServerStorageOptions
                    {
                        CommandTimeout = TimeSpan.FromHours(1),
                        CommandBatchMaxTimeout = TimeSpan.FromMinutes(100),
                        SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                        QueuePollInterval = TimeSpan.Zero,
                        UseRecommendedIsolationLevel = true,
                        DisableGlobalLocks = true,
                    });
            });
        }
        else
        {
            services.AddHangfire(configuration =>
            {
                configuration.SetDataCompatibilityLevel(CompatibilityLevel.Version_170)
                    .UseSimpleAssemblyNameTypeSerializer()
                    .UseRecommendedSerializerSettings()
                    .UseSqlServerStorage(connectionString, new SqlServerStorageOptions
                    {
                        CommandTimeout = TimeSpan.FromHours(1),
                        CommandBatchMaxTimeout = TimeSpan.FromMinutes(100),
                        SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                        QueuePollInterval = TimeSpan.Zero,
                        UseRecommendedIsolationLevel = true,
                        DisableGlobalLocks = true,
                    })
                    .UseSentry();
            });
        }


        // This instance is independent of the storage configured above; code that reads
        // JobStorage.Current directly gets this one.
        JobStorage.Current = new SqlServerStorage(connectionString);

        services.AddHangfireServer(options =>
        {
            // The server fetches jobs only from the queues in this array.
            options.Queues = queue;
        });
    }

    public static void UseCustomHangfireDashboard(this IApplicationBuilder app)
    {
        // The dashboard is served under /hangfire, with only its title customised.
        app.UseHangfireDashboard("/hangfire", new DashboardOptions
        {
            DashboardTitle = "Valmedex Hangfire Dashboard"
        });
    }
}
