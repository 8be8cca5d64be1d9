using Valmedex.Corelib.Shared.ObjectStorage.Models.Validation;

namespace Valmedex.Corelib.Shared.ObjectStorage.Models;

/// <summary>
/// Storage connection data and upload validation rules.
/// </summary>
public class ObjectStorageSettings
{
    /// <summary>
    /// آدرس سرویس
    /// </summary>
    public string ServiceURL { get; set; } = string.Empty;
    
    /// <summary>
    /// کلید دسترسی
    /// </summary>
    public string AccessKey { get; set; } = string.Empty;
    
    /// <summary>
    /// کلید رمزنگاری
    /// </summary>
    public string SecretKey { get; set; } = string.Empty;

    /// <summary>
    /// مشخصات محیط
    /// </summary>
    public string Region { get; set; } = string.Empty;
    
    /// <summary>
    /// حداکثر حجم قابل قبول برای کلیه فایل‌ها
    /// </summary>
    public Dictionary<string, long> MimeTypeMaxSizes { get; set; } = new Dictionary<string, long>();
    
    /// <summary>
    /// حداکثر حجم قابل قبول برای فایل‌هایی که MimeType خاصی به آن‌ها داده نشده
    /// پیش‌فرض: ۱۰ مگابایت
    /// </summary>
    public long DefaultMaxSize { get; set; } = 10 * 1024 * 1024;
    
    /// <summary>
    /// لیست مایم تایپ‌های مجاز
    /// </summary>
    public HashSet<string> AllowedMimeTypes  { get; set; } = new HashSet<string>();
    
    /// <summary>
    /// قوانین دلخواه برای اعتبارسنجی فایل
    /// </summary>
    public List<IFileValidationRule> CustomValidationRules { get; set; } = new List<IFileValidationRule>();
    
    /// <summary>
    /// When true, only the size and MIME checks are skipped; the custom rules still run.
    /// </summary>
    public bool SkipDefaultValidations { get; set; }
}
