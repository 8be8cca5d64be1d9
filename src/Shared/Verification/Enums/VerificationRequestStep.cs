/*
 * Nine steps numbered 0 to 8 in declaration order, with Inquiry first and Done last.
 */
namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum VerificationRequestStep
{
    Inquiry,
    Preview,
    ChooseMethod,
    AddPhone,
    VerifyPhone,
    AddNationalCode,
    CheckShahkar,
    AddLetter,
    Done
}
