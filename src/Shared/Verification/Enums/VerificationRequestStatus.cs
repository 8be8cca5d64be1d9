/*
 * Created is 0, so a default-valued status reads as Created.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationRequestStatus
{
    Created,
    Rejected,
    Approved
}
