/*
 * Review states for a person suggestion, with Persian labels; values are implicit: Wating 0,
 * Confirm 1, Rejected 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Enums;

public enum PersonSuggestionStatus
{
    [Display(Name = "در حال انتظار")]
    Wating,
    [Display(Name = "تایید شده")]
    Confirm,
    [Display(Name = "رد شده")]
    Rejected
}
