/*
 * Implicit values give Ceo 0, Admin 1 and Member 2, the same order VerificationRequestRole sets
 * explicitly.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationMemberRole
{
    Ceo,
    Admin,
    Member
}
