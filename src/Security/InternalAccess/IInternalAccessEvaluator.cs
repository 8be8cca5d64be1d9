/*
 * Declares turning an HttpRequest into an InternalAccessDecision, and lists three reasons; Denied
 * comes first, so the enum's default value 0 is Denied.
 */
using Microsoft.AspNetCore.Http;

namespace Valmedex.Corelib.Security.InternalAccess;
public interface IInternalAccessEvaluator
{
    InternalAccessDecision Evaluate(HttpRequest request);
}

public enum InternalAccessReason
{
    Denied,
    SharedSecret,
    LegacyHeaderPresence
}
