using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Composite;
using Valmedex.Corelib.Shared.Notifications.Providers;
using Valmedex.Corelib.Shared.Notifications.Providers.Email;
using Valmedex.Corelib.Shared.Notifications.Providers.Sms;

namespace Valmedex.Corelib.Shared.Notifications.Extensions;

public static class NotificationServiceExtensions
{
    /// <summary>
    /// Registers <see cref="IEmailSender"/> and <see cref="ISmsSender"/> over a provider for each
    /// configured sub-section of <paramref name="sectionName"/>, tried in this order. E-mail: Smtp,
    /// LiaraSmtp, each SmtpAccounts entry, SendGrid, Brevo; SMS: Asiatech, Kavenegar. With none
    /// configured, the logging provider stands in.
    /// </summary>
    public static IServiceCollection AddNotifications(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = "Notifications")
    {
        var section = configuration.GetSection(sectionName);

        services.Configure<SmtpOptions>(section.GetSection("Smtp"));
        services.Configure<LiaraSmtpOptions>(section.GetSection("LiaraSmtp"));
        services.Configure<SendGridOptions>(section.GetSection("SendGrid"));
        services.Configure<BrevoOptions>(section.GetSection("Brevo"));
        services.Configure<AsiatechOptions>(section.GetSection("Asiatech"));
        services.Configure<KavenegarOptions>(section.GetSection("Kavenegar"));

        if (section.GetSection("Smtp").Exists())
            services.AddSingleton<IEmailProvider, SmtpEmailProvider>();
        if (section.GetSection("LiaraSmtp").Exists())
            services.AddSingleton<IEmailProvider, LiaraSmtpEmailProvider>();
        foreach (var account in section.GetSection("SmtpAccounts").Get<List<SmtpAccountOptions>>() ?? [])
            services.AddSingleton<IEmailProvider>(new NamedSmtpEmailProvider(account));
        if (section.GetSection("SendGrid").Exists())
        {
            services.AddHttpClient<SendGridEmailProvider>();
            services.AddTransient<IEmailProvider>(sp => sp.GetRequiredService<SendGridEmailProvider>());
        }
        if (section.GetSection("Brevo").Exists())
            services.AddSingleton<IEmailProvider, BrevoEmailProvider>();
        if (!services.Any(descriptor => descriptor.ServiceType == typeof(IEmailProvider)))
            services.AddSingleton<IEmailProvider, LoggingEmailProvider>();

        if (section.GetSection("Asiatech").Exists())
        {
            services.AddHttpClient<AsiatechSmsProvider>((sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<AsiatechOptions>>().Value.BaseAddress));
            services.AddTransient<ISmsProvider>(sp => sp.GetRequiredService<AsiatechSmsProvider>());
        }
        if (section.GetSection("Kavenegar").Exists())
        {
            services.AddHttpClient<KavenegarSmsProvider>((sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<KavenegarOptions>>().Value.BaseAddress));
            services.AddTransient<ISmsProvider>(sp => sp.GetRequiredService<KavenegarSmsProvider>());
        }
        if (!services.Any(descriptor => descriptor.ServiceType == typeof(ISmsProvider)))
            services.AddSingleton<ISmsProvider, LoggingSmsProvider>();

        services.TryAddTransient<IEmailSender, CompositeEmailSender>();
        services.TryAddTransient<ISmsSender, CompositeSmsSender>();
        return services;
    }
}
