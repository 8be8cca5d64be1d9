/*
 * Two HTTP verbs: GET is 0, and therefore the default, and POST is 1.
 */
namespace Valmedex.Corelib.Enums
{
    public enum HttpMethodType
    {
        GET,
        POST
    }
}
