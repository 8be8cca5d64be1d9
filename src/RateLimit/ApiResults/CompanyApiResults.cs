/*
 * Company result codes, int-backed, running from 1000 to 1025. Each Display Name is a resource key
 * formed as "Company_" plus the member name, for example "Company_GetRisks".
 * DisplayAttribute.GetName resolves that key as a property on ApiResultMessages and throws
 * InvalidOperationException if the property is absent. So adding a member also needs a matching
 * entry in ApiResultMessages.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum CompanyApiResults
{
    /// <summary>
    /// 1000 opens the company block, and each later member adds one, with no gaps up to GetRisks at
    /// 1025.
    /// </summary>
    [Display(Name = "Company_GetSummary", ResourceType = typeof(ApiResultMessages))]
    GetSummary = 1000,

    /// <summary>
    /// GetSummaryForFrontend (1001) and GetSummaryForFront (1002) are separate members with
    /// separate keys, so each needs its own resource entry.
    /// </summary>
    [Display(Name = "Company_GetSummaryForFrontend", ResourceType = typeof(ApiResultMessages))]
    GetSummaryForFrontend = 1001,

    [Display(Name = "Company_GetSummaryForFront", ResourceType = typeof(ApiResultMessages))]
    GetSummaryForFront = 1002,

    [Display(Name = "Company_CreateMessage", ResourceType = typeof(ApiResultMessages))]
    CreateMessage = 1003,

    [Display(Name = "Company_GetDetails", ResourceType = typeof(ApiResultMessages))]
    GetDetails = 1004,

    [Display(Name = "Company_GetProducts", ResourceType = typeof(ApiResultMessages))]
    GetProducts = 1005,

    [Display(Name = "Company_GetContact", ResourceType = typeof(ApiResultMessages))]
    GetContact = 1006,

    [Display(Name = "Company_GetExcelFile", ResourceType = typeof(ApiResultMessages))]
    GetExcelFile = 1007,

    [Display(Name = "Company_GetPdfFile", ResourceType = typeof(ApiResultMessages))]
    GetPdfFile = 1008,

    [Display(Name = "Company_UploadCompanyFile", ResourceType = typeof(ApiResultMessages))]
    UploadCompanyFile = 1009,

    [Display(Name = "Company_SubmitCompanySuggestion", ResourceType = typeof(ApiResultMessages))]
    SubmitCompanySuggestion = 1010,

    [Display(Name = "Company_GetSummaryForPreFactor", ResourceType = typeof(ApiResultMessages))]
    GetSummaryForPreFactor = 1011,

    /// <summary>
    /// PersonApiResults also has GetSummaryForGraph (2002). The Company_ and Person_ prefixes keep
    /// the two resource keys apart.
    /// </summary>
    [Display(Name = "Company_GetSummaryForGraph", ResourceType = typeof(ApiResultMessages))]
    GetSummaryForGraph= 1012,
    
    [Display(Name = "Company_GetManagers", ResourceType = typeof(ApiResultMessages))]
    GetManagers = 1013,

    [Display(Name = "Company_GetInspectors", ResourceType = typeof(ApiResultMessages))]
    GetInspectors = 1014,

    [Display(Name = "Company_GetRelatedCompanies", ResourceType = typeof(ApiResultMessages))]
    GetRelatedCompanies = 1015,

    [Display(Name = "Company_GetShareholders", ResourceType = typeof(ApiResultMessages))]
    GetShareholders = 1016,

    [Display(Name = "Company_GetBrands", ResourceType = typeof(ApiResultMessages))]
    GetBrands = 1017,

    [Display(Name = "Company_GetLicenses", ResourceType = typeof(ApiResultMessages))]
    GetLicenses = 1018,

    [Display(Name = "Company_GetIndustrialDesigns", ResourceType = typeof(ApiResultMessages))]
    GetIndustrialDesigns = 1019,

    [Display(Name = "Company_GetProductionCapacity", ResourceType = typeof(ApiResultMessages))]
    GetProductionCapacity = 1020,

    [Display(Name = "Company_GetCapitalChanges", ResourceType = typeof(ApiResultMessages))]
    GetCapitalChanges = 1021,

    [Display(Name = "Company_GetContracts", ResourceType = typeof(ApiResultMessages))]
    GetContracts = 1022,

    [Display(Name = "Company_GetPortfolio", ResourceType = typeof(ApiResultMessages))]
    GetPortfolio = 1023,

    [Display(Name = "Company_GetNews", ResourceType = typeof(ApiResultMessages))]
    GetNews = 1024,

    /// <summary>
    /// The next member would take 1026; the block has room up to 1999 before it reaches
    /// PersonApiResults' 2000.
    /// </summary>
    [Display(Name = "Company_GetRisks", ResourceType = typeof(ApiResultMessages))]
    GetRisks = 1025
}
