/*
 * Holds sender user and company ids, recipient user id and a message, all as strings.
 */
namespace Valmedex.Corelib.EventMessage.ChatEvent.QouteSubmmitedEvent;

public class QuoteSubmitted
{
    public string FromUserId { get; set; }
    public string FromCompanyId { get; set; }
    public string ToUserId { get; set; }
    public string Message { get; set; }
}
