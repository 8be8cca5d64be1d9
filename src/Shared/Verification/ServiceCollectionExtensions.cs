/*
 * Registers the verification module. It binds the VerificationSettings section and fails at
 * startup when the connection string is missing, then registers that section as options, a pooled
 * SQL Server VerificationDbContext and a scoped company access service.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Valmedex.Corelib.Shared.Verification.Contract;
using Valmedex.Corelib.Shared.Verification.Persistance;
using Valmedex.Corelib.Shared.Verification.Service;

namespace Valmedex.Corelib.Shared.Verification
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddVerificationService(this IServiceCollection services, IConfiguration configuration)
        {
            VerificationSettings settings = new();
            configuration.GetSection("VerificationSettings").Bind(settings);
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // This check runs before anything is registered, so a misconfigured host throws during
            // startup.
            if (string.IsNullOrEmpty(settings.ConnectionString))
            {
                throw new ArgumentException("The connection string cannot be null or empty.", nameof(settings.ConnectionString));
            }

            services.Configure<VerificationSettings>(configuration.GetSection("VerificationSettings"));

            services.AddDbContextPool<VerificationDbContext>(options => { options.UseSqlServer(settings.ConnectionString); });
            // TryAdd leaves any earlier ICompanyAccessService registration in place.
            services.TryAddScoped<ICompanyAccessService, CompanyAccessService>();
            return services;
        }
    }
}
