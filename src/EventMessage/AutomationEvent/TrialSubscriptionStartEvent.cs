/*
 * Plain data class carrying a user's id, email, mobile number and start date as text.
 */
namespace Valmedex.Corelib.EventMessage.AutomationEvent;

public class TrialSubscriptionStartEvent
{
    public long UserId { get; set; }
    public string Email { get; set; }
    public string StartDateShamsi { get; set; }
    public string Mobile { get; set; }
}
