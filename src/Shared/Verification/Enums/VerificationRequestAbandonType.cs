/*
 * Ten abandon types take implicit values 0 to 9, so Cancel, at 0, is the default.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationRequestAbandonType
{
    Cancel,
    LimitExceeded,
    InvalidCompanyNationalCode,
    AlreadyVerified,
    InvalidPhoneNumber,
    InvalidOtpCode,
    InvalidNationalCode,
    ShahkarNotAvaiable,
    ShahkarNotVerified,
    InvalidLetterFile
}
