/*
 * Result of an internal-access check, pairing the allow flag with the rule behind it; the
 * evaluator builds decisions only through these three factories.
 */
namespace Valmedex.Corelib.Security.InternalAccess;

/// <summary>
/// 判決結果。<see cref="Reason"/>は許可・拒否を問わず常に示される。
/// 拒否理由を意図的に曖昧にしたい場合は、成否のみを外部へ返し、
/// <see cref="Reason"/>はログにだけ残すこと。
/// </summary>
/// <param name="IsAllowed">要求が<c>[Internal]</c>経路を通ったか。</param>
/// <param name="Reason">その判定に至った経緯。</param>
public readonly record struct InternalAccessDecision(bool IsAllowed, InternalAccessReason Reason)
{
    /// <summary>
    /// Always pairs false with Denied, so a denial carries no finer reason.
    /// </summary>
    public static InternalAccessDecision Denied() => new(false, InternalAccessReason.Denied);

    public static InternalAccessDecision AllowedBySharedSecret() =>
        new(true, InternalAccessReason.SharedSecret);

    public static InternalAccessDecision AllowedByLegacyHeaderPresence() =>
        new(true, InternalAccessReason.LegacyHeaderPresence);
}
