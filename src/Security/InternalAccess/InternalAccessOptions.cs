/*
 * Settings bound from SecuritySettings:InternalAccess that tell the evaluator which header to
 * read, which secret to match, and whether the header's presence alone still admits a request;
 * that last switch defaults to false.
 */
namespace Valmedex.Corelib.Security.InternalAccess;

public sealed class InternalAccessOptions
{
    public const string SectionName = "SecuritySettings:InternalAccess";

    /// <summary>判定に使うヘッダー名。</summary>
    public string HeaderName { get; set; } = "front-forwarded-for";

    /// <summary>
    /// 送信元が明示的に持ち出して提示する共有秘密。
    /// ヘッダーの「存在」ではなく「値の一致」で許可することができる唯一の基準。
    /// </summary>
    public string SharedSecret { get; set; } = string.Empty;

    /// <summary>
    /// ヘッダーが付いていれば理由を問わず許可する旧方式を残すか。
    /// <see cref="SharedSecret"/> が送られている間はこれを外しても遮断されない。
    /// </summary>
    public bool AllowLegacyHeaderPresence { get; set; }
}
