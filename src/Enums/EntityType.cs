/*
 * Entity kinds with explicit values that are not contiguous: 1 to 6, then 21 and up. No member is
 * 0, so default(EntityType) names nothing.
 */
namespace Valmedex.Corelib.Enums;

public enum EntityType
{
    Company = 1,
    Person = 2,
    Product = 3,
    SamtRFQ = 4,
    Contacts = 5,
    ValmedexRFQ = 6,

    CompanyProducts = 21,
    CompanyDashboard = 110,
    PersonDashboard = 120,
    SamtRfqVisitLink = 140,
    ValmedexRfqDashboard = 160,
    PdfFree = 210,
    PdfPremium = 211,
}
