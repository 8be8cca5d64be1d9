/*
 * Values start at 1, so the default value 0 matches no member.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationAccessLevel
{
    Member = 1,
    Admin = 2,
    Owner = 3
}
