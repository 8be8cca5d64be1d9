/*
 * Plain data class carrying a user's id, email and mobile number.
 */
namespace Valmedex.Corelib.EventMessage.AutomationEvent;

public class VisitorToRegisteredUserEvent
{
    public long UserId { get; set; }
    public string Email { get; set; }
    public string Mobile { get; set; }
}
