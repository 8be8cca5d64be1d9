/*
 * Two request types: Direct is 0 and the default, Letter is 1.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationRequestType
{
    Direct,
    Letter
}
