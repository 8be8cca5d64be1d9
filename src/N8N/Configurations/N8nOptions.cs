/*
 * Holds credentials and webhook address strings that AddN8n binds from configuration. The nested
 * option objects start as new instances, so Authentication and Subscription are never null unless
 * a caller sets them so. Every string may stay null when its key is absent.
 */
namespace Valmedex.Corelib.N8N.Configurations
{
    public class N8nOptions
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
        public N8nAuthenticationOptions Authentication { get; set; } = new();
        public N8nSubscriptionOptions Subscription { get; set; } = new();
    }

    public class N8nAuthenticationOptions
    {
        public string? VisitorToRegisteredWebhook { get; set; }
        public string? VisitorToRegisteredWebhookTest { get; set; }
    }

    public class N8nSubscriptionOptions
    {
        public string? TrialSubscriptionActivateWebhook { get; set; }
        public string? TrialSubscriptionActivateWebhookTest { get; set; }
    }
}
