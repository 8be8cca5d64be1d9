/*
 * Kinds of data-consistency events, stored in one byte. Every value is explicit and runs from 0 to
 * 22 with no gaps, so reordering members does not change any stored number.
 */
namespace Valmedex.Corelib.Enums;

public enum DataConsistencyType : byte
{
    CacheInvalidate = 0,
    Company = 1,
    Person = 2,
    News = 3,
    Trademark = 4,
    CompanyNews = 5,
    Product = 6,
    Certificate = 7,
    CompanyPerson = 8,
    NewsPerson = 9,
    Enamad = 10,
    Creation = 11,
    SamtIndustry=12,
    Contract=13,
    Exhibition=14,
    PostalCode =15,
    NewsEntity =16,
    CompanyPersonArray = 17,
    Sajar =18,
    Newspaper =19,
    SeoInfo = 20,
    KnowledgeBasedCertificate = 21,
    EVAT = 22
}
