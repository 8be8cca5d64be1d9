/*
 * Account result codes in the 4000 block. Each Display Name is a key on ApiResultMessages rather
 * than literal text, as ApiResultStatusCode uses.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum AccountApiResults
{
    [Display(Name = "Account_SignInByOTP", ResourceType = typeof(ApiResultMessages))]
    SignInByOTP = 4000,

    [Display(Name = "Account_AddSecondaryByOTP", ResourceType = typeof(ApiResultMessages))]
    AddSecondaryByOTP = 4001,

    [Display(Name = "Account_VerifySecondaryByOTP", ResourceType = typeof(ApiResultMessages))]
    VerifySecondaryByOTP = 4002
}
