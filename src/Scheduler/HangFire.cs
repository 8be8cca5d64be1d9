/*
 * Wires Hangfire into a generic host. It chooses job storage, adds a Hangfire server that polls
 * scheduled jobs every second, and registers the classes in T's assembly that are assignable to
 * ICronJob. It also adds a hosted service that passes the built service provider to
 * RegisterJobs.RegisterCronJobs when the host starts. Cron text comes from CronAttribute, which
 * reads the CronStringValueAttribute on the CronExpression field of the same name. All of this
 * runs inside ConfigureServices, so the extension must be called before the host is built.
 */
using Hangfire;
using Hangfire.MemoryStorage;
using Hangfire.SqlServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Reflection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Scheduler;

[AttributeUsage(AttributeTargets.Class)]
public class CronAttribute : Attribute
{
    public string CronExpression { get; }

    /// <summary>
    /// The conversion runs when the attribute is constructed, so a value without a matching field
    /// or CronStringValueAttribute throws InvalidOperationException when the attribute is read
    /// through reflection.
    /// </summary>
    public CronAttribute(CronExpression cronExpression)
    {
        CronExpression = cronExpression.ToCronString();
    }
}

internal static class CronExpressionExtensions
{
    internal static string ToCronString(this CronExpression cronExpression)
    {
        // Looks up the public field named by the value's ToString text; if no field has that name,
        // GetField returns null and control falls to the exception below.
        FieldInfo? fieldInfo = typeof(CronExpression).GetField(cronExpression.ToString());

        if (fieldInfo is not null)
        {
            var value = (Attribute.GetCustomAttribute(fieldInfo, typeof(CronStringValueAttribute)) as CronStringValueAttribute)?.Value;
            if (value is null)
                throw new InvalidOperationException("No CronStringValue attribute found.");

            return value;
        }

        throw new InvalidOperationException("Field information not found.");
    }
}

internal class CronStringValueAttribute :  Attribute
{
    public string Value { get; }

    public CronStringValueAttribute(string value) => Value = value;
}

public static class HangFireExtenstions
{
    public static IHostBuilder ValmedexHostedService<T>(this IHostBuilder hostBuilder, bool useExternalDatabase = false,
        bool enableSentry = false)
    {
        hostBuilder.ConfigureServices((context, services) =>
        {
            services.AddHangfire(config =>
            {
                // Resolution order: ConnectionStrings:Hangfire, then the legacy
                // ValmedexSetting:ConnectionStrings:Hangfire key.
                var connectionString = ResolveConnectionString(context.Configuration);

                // SQL Server storage needs both the flag and a non-blank connection string;
                // otherwise storage falls back to in-memory without any message, and its jobs are
                // lost when the process stops.
                if (useExternalDatabase && !string.IsNullOrWhiteSpace(connectionString))
                {
                    config.UseSqlServerStorage(connectionString, new SqlServerStorageOptions
                    {
                        CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
                        SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                        QueuePollInterval = TimeSpan.Zero,
                        UseRecommendedIsolationLevel = true,
                        DisableGlobalLocks = true,
                    });
                }
                else
                {
                    config.UseMemoryStorage();
                }

                if (enableSentry)
                {
                    config.UseFilter(new SentryJobFilter());
                }
            });

            services.AddHangfireServer(options =>
            {
                options.SchedulePollingInterval = TimeSpan.FromSeconds(1);
            });

            services.AddHostedService<ValmedexHostedService>();

            // Each matching class is registered both as its own type and as ICronJob, with a
            // transient lifetime, so every resolution builds a new instance.
            services.Scan(scan => scan
                .FromAssemblyOf<T>()
                    .AddClasses(classes => classes.AssignableTo<ICronJob>())
                    .AsSelf()
                    .As<ICronJob>()
                    .WithTransientLifetime());
        });

        return hostBuilder;
    }

    /// <summary>
    /// Blank values count as missing at both keys, so the result is either a non-blank string or
    /// null.
    /// </summary>
    private static string? ResolveConnectionString(IConfiguration configuration)
    {
        var current = configuration.GetConnectionString("Hangfire");
        if (!string.IsNullOrWhiteSpace(current))
        {
            return current;
        }

        var legacy = configuration["ValmedexSetting:ConnectionStrings:Hangfire"];
        return string.IsNullOrWhiteSpace(legacy) ? null : legacy;
    }
}

internal sealed class ValmedexHostedService : IHostedService
{
    private readonly IServiceProvider _serviceProvider;

    public ValmedexHostedService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Registration runs synchronously on host start, after the container is built, so the scanned
    /// ICronJob registrations can already be resolved.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        RegisterJobs.RegisterCronJobs(_serviceProvider);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
