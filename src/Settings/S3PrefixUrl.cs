/*
 * Default URL values for media buckets. Entries ending in a slash are base addresses. The others
 * point at one fixed object, such as a default or placeholder image. Each property has a setter,
 * so configuration can replace these defaults.
 */
namespace Valmedex.Corelib.Settings;

public  class S3PrefixUrl
{
    public string Product { get; set; } = "https://s3product.media.example/";
    public string DefaultProduct { get; set; } = "https://product.s3.media.example/DefaultProduct";
    public string Company { get; set; } = "https://company.s3.media.example/";
    public string DefaultCompany { get; set; } = "https://company.s3.media.example/DefaultCompany";
    public string DefaultWizard { get; set; } = "https://company.s3.media.example/Company%20Picture.png";
    public string PersonImage { get; set; } = "https://person.s3.media.example/";
    public string DefaultPersonImage { get; set; } = "https://person.s3.media.example/DefaultPerson";
    public string DefaultTrademark { get; set; } = "https://ip.s3.media.example/DefaultTrademark";
    public string Trademark { get; set; } = "https://ip.s3.media.example/";
    public string CompanyInfo { get; set; } = "https://ci.media.example/";
    public string CompanyWizardPlaceHolder { get; set; } = "https://ci.media.example/CompanyPlaceHolder.jpg";
}
