/*
 * Declares FeedbackUpdated, an internal class with no members.
 */
namespace Valmedex.Corelib.EventMessage.AI;

internal class FeedbackUpdated
{
}
