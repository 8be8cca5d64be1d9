/*
 * News result codes 3000 to 3003, between the person (2000) and account (4000) blocks. Each key is
 * "News_" plus the member name and is looked up on ApiResultMessages.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum NewsApiResults
{
    [Display(Name = "News_NewsDetails", ResourceType = typeof(ApiResultMessages))]
    NewsDetails = 3000,
    
    [Display(Name = "News_NewsOfCompany", ResourceType = typeof(ApiResultMessages))]
    NewsOfCompany = 3001,
    
    [Display(Name = "News_NewsOfPerson", ResourceType = typeof(ApiResultMessages))]
    NewsOfPerson = 3002,
    
    [Display(Name = "News_CompanyNewsDetails", ResourceType = typeof(ApiResultMessages))]
    CompanyNewsDetails = 3003
}
