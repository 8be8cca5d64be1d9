namespace Valmedex.Corelib.Enums;

/// <summary>
///  نوع اشتراکها
///  در حال حاضر شامل حسابهای عادی
///  کمک تات
///  حساب تجربه و ...  میشه
/// </summary>
public enum PermissionType:byte
{
    /// <summary>
    /// Explicit byte values, with no member for 0.
    /// </summary>
    Premium = 1,
    SubPremium = 2
}
