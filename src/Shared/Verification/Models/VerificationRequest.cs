using Valmedex.Corelib.Domain;
using Valmedex.Corelib.Shared.Verification.Enums;

namespace Valmedex.Corelib.Shared.Verification.Models;


/// <summary>
/// Identity check request; all state setters are private, so changes can only come from inside this
/// class.
/// </summary>
public class VerificationRequest : Entity
{
    /// <summary>
    /// مرجع به شرکت به محض موفقیت واکشی یا ایجاد
    /// </summary>
    public long? CompanyId { get; private set; }

    /// <summary>
    /// مرجع به کاربر
    /// </summary>
    public long? UserId { get; private set; }
    
    /// <summary>
    /// کد ملی کاربر
    /// </summary>
    public string? NationalCode { get; private set; }
    
    /// <summary>
    /// نام و نام خانوادگی کاربر
    /// </summary>
    public string? FullName { get; private set; }

    /// <summary>
    /// سمت فرد در شرکت - «مدیرعامل شرکت الف»
    /// </summary>
    public string? Position { get; private set; }
    
    /// <summary>
    /// شماره موبایل کاربر
    /// </summary>
    public string? PhoneNumber { get; private set; }
    
    /// <summary>
    /// آی‌پی ایرنتی
    /// </summary>
    public string? IPAddress { get; private set; }
    
    /// <summary>
    /// سیستم عامل، مرورگر و اطلاعات فنی درخواست کننده
    /// </summary>
    public string? UserAgent { get; private set; }

    /// <summary>
    /// آدرس فایل آپلود شده
    /// </summary>
    public string? LetterFileUrl { get; private set; }
    
    /// <summary>
    /// یادداشت پشتیبان برای تایید یا رد احراز هویت
    /// </summary>
    public string? SupporterNote { get; private set; }

    /// <summary>
    /// وضعیت تایید شماره
    /// </summary>
    public bool IsPhoneVerified { get; private set; } = false;
    
    /// <summary>
    /// وضعیت تطابق Shahkar و موبایل مدیر عامل
    /// </summary>
    public bool IsShahkar { get; private set; } = false;
    
    /// <summary>
    /// مرحله فعلی
    /// </summary>
    public VerificationRequestStep Step { get; private set; }
    
    /// <summary>
    /// نقش
    /// </summary>
    public VerificationRequestRole? Role { get; private set; }

    /// <summary>
    /// نوع احراز هویت
    /// </summary>
    public VerificationRequestType? Type { get; private set; }

    /// <summary>
    /// وضعیت کلی، متن فارسی بر اساس این مقدار در فرانت ساخته می‌شود
    /// </summary>
    public VerificationRequestStatus? Status { get; private set; }
    
    /// <summary>
    /// دلیل انصراف و عملکرد بعدی
    /// </summary>
    public VerificationRequestAbandonType? AbandonType { get; private set; }

    /// <summary>
    /// زمان رد احراز هویت نامه ای
    /// </summary>
    public DateTimeOffset? RejectedAt { get; private set; }
    
    /// <summary>
    /// زمان تایید احراز هویت نامه ای
    /// </summary>
    public DateTimeOffset? ApprovedAt { get; private set; }

    /// <summary>
    /// شماره کارشناس تایید کننده احراز هویت نامه ای
    /// </summary>
    public long? ApprovedBy { get; private set; }
    
    /// <summary>
    /// شماره کارشناس رد کننده احراز هویت نامه ای
    /// </summary>
    public long? RejectedBy { get; private set; }

    /// <summary>
    /// نام مدیر عامل - در ارسال به باطل
    /// </summary>
    public string? CeoTitle { get; private set; }

    /// <summary>
    /// کد ملی مدیر عامل - در ارسال به باطل
    /// </summary>
    public string? CeoNationalCode { get; private set; }
    
    /// <summary>
    /// نام شرکت - در ارسال به باطل
    /// </summary>
    public string? CompanyTitle { get; private set; }

    /// <summary>
    /// Public parameterless constructor leaves every nullable field null, Step at its enum default,
    /// and both flags false.
    /// </summary>
    public VerificationRequest()
    {
    }
}
