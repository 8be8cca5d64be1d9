/*
 * Wraps a payload of any type together with a pattern string.
 */
namespace Valmedex.Corelib.EventMessage.ChatEvent;

public class ChatMessageEvent<T>
{
    public string Pattern { get; set; }
    public T Payload { get; set; }
}
