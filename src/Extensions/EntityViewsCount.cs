/*
 * Byte-sized buckets of view counts with Persian range labels, from under 50 up to over 1000.
 * Values start at 1, so 0 matches no bucket.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Extensions;

public enum EntityViewsCount : byte
{
    [Display(Name = "کمتر از 50 ")]
    LessThanFifty = 1,
    [Display(Name = "50 تا 100 ")]
    FiftyToOneHundred = 2,
    [Display(Name = "100 تا 300")]
    OneHundredToThreeHundreds = 3,
    [Display(Name = "300 تا 1000")]
    ThreeHundredsToOneThousand= 4,
    [Display(Name = "بیش از 1000")]
    MoreThanOneThousand = 5
}
