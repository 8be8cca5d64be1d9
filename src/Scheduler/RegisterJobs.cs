/*
 * Registers a Hangfire recurring job for each concrete ICronJob type in the loaded assemblies that
 * carries a CronAttribute, scheduled by that attribute's cron expression in the Iran time zone.
 * Job instances are resolved from a scope of the given provider, so each such type must be
 * registered in DI, or GetRequiredService throws.
 */
using System.Reflection;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;

namespace Valmedex.Corelib.Scheduler;

public static class RegisterJobs
{
    public static void RegisterCronJobs(this IServiceProvider serviceProvider)
    {
        using var scope = serviceProvider.CreateScope();
        
        // تعیین مسیر فایل Timezone بر اساس سیستم‌عامل
        string timezoneId = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)
            ? "Iran Standard Time" // برای ویندوز
            : "Asia/Tehran";       // برای لینوکس

        var services = scope.ServiceProvider;

        // Only assemblies already loaded into the AppDomain at call time are scanned; types
        // without CronAttribute are skipped in the loop.
        var cronJobTypes = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(GetLoadableTypes)
                        .Where(t => typeof(ICronJob).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);

        foreach (var type in cronJobTypes)
        {
            var cronAttr = type.GetCustomAttribute<CronAttribute>();
            if (cronAttr != null)
            {
                var job = services.GetRequiredService(type) as ICronJob;
                // The recurring job id is the type's full name, so calling this again updates the
                // existing schedule instead of adding a duplicate.
                RecurringJob.AddOrUpdate(
                    type.FullName!,
                    () => job!.ExecuteAsync(),
                    cronAttr.CronExpression,
                    new RecurringJobOptions
                    {
                        TimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezoneId) // تنظیم منطقه زمانی ایران
                    });
            }
        }
    }

    /// <summary>
    /// On a partial load failure, ReflectionTypeLoadException.Types holds null for each type that
    /// failed to load, so only the non-null entries are returned.
    /// </summary>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // بارگذاری تایپ‌هایی که قابل دسترسی هستند
                return e.Types.Where(t => t != null)!;
            }
        }
}
