/*
 * Numbers verification statuses explicitly from 100 to 113 with no gaps, each carrying a
 * DataAnnotations Display attribute that holds a Persian label. Because the numbers are explicit,
 * reordering members does not change their values.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Shared.Verification.Enums;

public enum LastStatusForVerification
{
    /// <summary>
    /// Values start at 100, so default(LastStatusForVerification), which is 0, matches no member.
    /// </summary>
    [Display(Name = "تایید شده")]
    Accepted = 100,
    [Display(Name = "کد معتبر نیست")]
    CodeIsNotValid = 101,
    [Display(Name = "کد ملی برای کاربر نیست")]
    NationalCodeIsNotForUser = 102,
    [Display(Name = "مدیر عامل تعریف نشده است")]
    CeoIsNotDefined = 103,
    [Display(Name = "درخواست کارمند نیاز به تایید مدیر دارد")]
    EmployeeRequestedNeedAdminApproval = 104,
    [Display(Name = "رد شده")]
    Rejected = 105,
    [Display(Name = "خطا")]
    Error = 106,
    [Display(Name = "کد ملی تایید شده")]
    NationalCodeAccepted = 107,
    [Display(Name = "کد ملی رد شده")]
    NationalCodeRejected = 108,
    [Display(Name = "فایل تایید نشده")]
    FileNotAccepted = 109,
    [Display(Name = "فایل تایید شده")]
    FileAccepted = 110,
    [Display(Name = "کد تایید شده")]
    CodeAccepted = 111,
    [Display(Name = "کد ملی تنظیم نشده")]
    NationalCodeNotSet = 112,
    [Display(Name = "فایل تنظیم نشده")]
    FileNotSet = 113,
}
