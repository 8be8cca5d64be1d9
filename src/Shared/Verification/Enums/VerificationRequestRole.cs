/*
 * Explicit values 0 to 2 follow the same order as VerificationMemberRole's implicit values.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationRequestRole
{
    CEO=0,
    Admin=1,
    Member=2
}
