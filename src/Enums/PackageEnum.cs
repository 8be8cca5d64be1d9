using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Enums;

/// <summary>
/// Invalid is 1, so a default (0) value matches no member at all.
/// </summary>
public enum PackageEnum
{
    /// <summary>
    /// Invalid packageInfo
    /// </summary>
    Invalid = 1,
    /// <summary>
    /// For Persons
    /// </summary>
    [Display(Name = "شخصی")]
    Person = 11,
    /// <summary>
    /// For Companies
    /// </summary>
    [Display(Name = "شرکتی")]
    Company = 12,
    /// <summary>
    /// For organizations
    /// </summary>
    [Display(Name = "سازمانی")]
    Corporate = 13,
    /// <summary>
    /// نمایش همه طرحها
    /// </summary>
    [Display(Name = "نامحدود")]
    Unlimited = 100
}
