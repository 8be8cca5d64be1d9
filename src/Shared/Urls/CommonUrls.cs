namespace Valmedex.Corelib.Shared.Urls;

/// <summary>
/// Holds site base addresses per environment and path suffixes; the setters are static, so a change
/// affects every caller in the process.
/// </summary>
public static class CommonUrls
{
    /// <summary>
    /// محیط عملیاتی برای کاربران
    /// </summary>
    public static string ProductionUrl { get; set; } = "https://portal.example";
    
    /// <summary>
    /// محیط پیش نمایشی با داده های شبیه‌ساز عملیاتی
    /// </summary>
    public static string StagingUrl { get; set; } = "https://stage.portal.example";
    
    /// <summary>
    /// محیط آزمایشی تیم کیوآ
    /// </summary>
    public static string QaUrl { get; set; } = "https://qa.portal.example";
    
    /// <summary>
    /// محیط توسعه‌دهندگان
    /// </summary>
    public static string DevelopmentUrl { get; set; } = "https://dev.portal.example";
    
    /// <summary>
    /// آدرس ثبت/ویرایش/لیست RFQ‌های رسمی
    /// </summary>
    public static string ValmedexRFQPostfixUrl { get; set; } = "/rfq/valmedex";
    
    /// <summary>
    /// آدرس ثبت/ویرایش/لیست RFQ‌های رسمی ستاد
    /// </summary>
    public static string SetadRFQPostfixUrl { get; set; } = "/rfq/setad";
    
    /// <summary>
    /// آدرس داشبورد RFQ‌ها
    /// </summary>
    public static string RFQDashboardPostfixUrl { get; set; } = "/dashboard/rfqs";
    
    /// <summary>
    /// آدرس چت و گفتگوی کاربران
    /// </summary>
    public static string ChatPostfixUrl { get; set; } = "/chat";
}
