/*
 * Result status codes for API responses, stored as a byte. Each member's Display Name is the
 * literal message text itself. The RateLimit ApiResults enums instead give a resource key and a
 * ResourceType, so these messages cannot be localised through a resource file.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Models;

public enum ApiResultStatusCode : byte
    {
        /// <summary>
        /// Success is 0, the enum's default value, so an unset ApiResultStatusCode field reads as
        /// Success.
        /// </summary>
        [Display(Name = "عملیات با موفقیت انجام شد")]
        Success = 0,

        [Display(Name = "خطایی در سرور رخ داده است")]
        ServerError = 1,

        [Display(Name = "پارامتر های ارسالی معتبر نیستند")]
        BadRequest = 2,

        [Display(Name = "یافت نشد")]
        NotFound = 3,

        [Display(Name = "لیست خالی است")]
        ListEmpty = 4,

        [Display(Name = "خطایی در پردازش رخ داد")]
        LogicError = 5,

        [Display(Name = "خطای احراز هویت")]
        UnAuthorized = 6,

        [Display(Name = "عدم دسترسی پکیج")]
        NoPackageCredits = 7,

        [Display(Name = "اعتبار شما در این بخش به پایان رسید. وارد حساب کاربری خود شوید و یا آن را ارتقا دهید.")]
        NotEnoughPackageCredits = 8,

        [Display(Name = "پکیج منقضی شده است")]
        PackageExpired = 9,

        [Display(Name = "حساب کاربری فعال نشده است")]
        UnverifiedAccount = 10,

        [Display(Name = "نام کاربری یا رمز عبور معتبر نمی باشد")]
        WrongUserNameOrPassword = 11,

        [Display(Name = "تعداد ورود های حساب کاربری از حد مجاز بیشتر شده است")]
        MaximumSessionsReached = 12,

        [Display(Name = "اشتراک خود را به شرکتی ارتقا دهید")]
        InsufficientPermission = 13,

        /// <summary>
        /// The values run from 0 to 14 with no gaps, and GeneralApiResults.TooManyRequests takes
        /// the next number, 15.
        /// </summary>
        [Display(Name = "شما یک بار اشتراک خود را ارتقا داده اید")]
        PackageAlreadyExtended = 14
    }
