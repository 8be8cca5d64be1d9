/*
 * Replaces the English error messages of ASP.NET Core Identity with Persian ones and adds
 * phone-number errors. Identity calls the overridden members itself when this describer is
 * registered. The four added phone-number methods are not in the base class, so only code holding
 * this concrete type can call them. Most errors use the method name as their Code, and callers can
 * match on that Code while showing the Description to users.
 */
using Microsoft.AspNetCore.Identity;

namespace Valmedex.Corelib.Settings;

public class PersianIdentityErrorDescriber : IdentityErrorDescriber
{
    /// <summary>
    /// The rejected email appears in single quotes inside the message.
    /// </summary>
    public override IdentityError DuplicateEmail(string email)
    {
        return new IdentityError { Code = nameof(DuplicateEmail), Description = $"ایمیل '{email}' قبلا توسط شخص دیگری انتخاب شده است" };
    }

    /// <summary>
    /// Code is nameof(phoneNumber), which is the literal "phoneNumber". The reset-password variant
    /// and InvalidUserName return the same Code, so Code alone cannot tell these three errors
    /// apart.
    /// </summary>
    public IdentityError NotEligibleToRequestVerificationCode(string phoneNumber)
    {
        return new IdentityError { Code = nameof(phoneNumber), Description = $"شماره همراه {phoneNumber} اجازه درخواست کد احراز هویت را ندارد" };
    }

    public IdentityError NotEligibleToRequestResetPasswordVerificationCode(string phoneNumber)
    {
        return new IdentityError { Code = nameof(phoneNumber), Description = $"تغییر رمز عبور برای شماره همراه {phoneNumber} مجاز نمی باشد." };
    }

    /// <summary>
    /// Unlike the two methods above, this one and InvalidPhoneNumber take their Code from their own
    /// method names.
    /// </summary>
    public IdentityError DuplicatePhoneNumber(string phoneNumber)
    {
        return new IdentityError { Code = nameof(DuplicatePhoneNumber), Description = $"شماره تلفن '{phoneNumber}' قبلا توسط شخص دیگری انتخاب شده است" };
    }
    public IdentityError InvalidPhoneNumber(string phoneNumber)
    {
        return new IdentityError { Code = nameof(InvalidPhoneNumber), Description = $"شماره تلفن {phoneNumber} معتبر نمی باشد" };
    }
    public override IdentityError DuplicateUserName(string userName)
    {
        return new IdentityError { Code = nameof(DuplicateUserName), Description = $"نام کاربری {userName} قبلا توسط شخص دیگری انتخاب شده است" };
    }
    public override IdentityError InvalidEmail(string email)
    {
        return new IdentityError { Code = nameof(InvalidEmail), Description = $"ایمیل '{email}' معتبر نیست" };
    }
    public override IdentityError PasswordRequiresDigit()
    {
        return new IdentityError { Code = nameof(PasswordRequiresDigit), Description = $"رمز عبور باید حداقل دارای یک عدد باشد" };
    }
    public override IdentityError PasswordRequiresLower()
    {
        return new IdentityError { Code = nameof(PasswordRequiresLower), Description = $"رمز عبور باید حداقل دارای یک کاراکتر انگلیسی کوچک باشد ('a'-'z')" };
    }
    public override IdentityError PasswordRequiresUpper()
    {
        return new IdentityError { Code = nameof(PasswordRequiresUpper), Description = $"رمز عبور باید حداقل دارای یک کاراکتر انگلیسی بزرگ باشد ('A'-'Z')" };
    }
    public override IdentityError PasswordRequiresNonAlphanumeric()
    {
        return new IdentityError { Code = nameof(PasswordRequiresNonAlphanumeric), Description = $"رمز عبور باید حداقل دارای یک کاراکتر ویژه باشد مثل '@#%^&'" };
    }
    /// <summary>
    /// The length comes from the password validator and is embedded in the message. With a minimum
    /// of 8, the message says the password must not be shorter than 8 characters.
    /// </summary>
    public override IdentityError PasswordTooShort(int length)
    {
        return new IdentityError { Code = "PasswordTooShort", Description = $"رمز عبور نباید کمتر از {length} کاراکتر باشد" };
    }
    /// <summary>
    /// The argument, whatever its value, is not used. The message is fixed and does not echo the
    /// rejected user name.
    /// </summary>
    public override IdentityError InvalidUserName(string phoneNumber)
    {
        return new IdentityError { Code = "phoneNumber", Description = $"شماره همراه وارد شده معتبر نیست" };
    }
    public override IdentityError DefaultError()
    {
        return new IdentityError { Code = "DefaultError", Description = "خطایی در سمت سرور رخ داده و در اسرع وقت بررسی می گردد." };
    }
    public override IdentityError PasswordMismatch()
    {
        return new IdentityError { Code = nameof(PasswordMismatch), Description = "رمز عبور وارد شده اشتباه می باشد" };
    }
}
