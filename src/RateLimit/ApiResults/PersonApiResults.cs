/*
 * Person result codes 2000 to 2002. GetSummary and GetSummaryForGraph reuse CompanyApiResults
 * member names, and the Person_ key prefix keeps their resource entries apart.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum PersonApiResults
{
    [Display(Name = "Person_GetSummary", ResourceType = typeof(ApiResultMessages))]
    GetSummary = 2000,

    [Display(Name = "Person_GetPersonPdfFile", ResourceType = typeof(ApiResultMessages))]
    GetPersonPdfFile = 2001,

    [Display(Name = "Person_GetSummaryForGraph", ResourceType = typeof(ApiResultMessages))]
    GetSummaryForGraph = 2002
}
