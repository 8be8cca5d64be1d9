/*
 * Product contract that mixes string identifiers such as IranCode, HS, ISIC and GS1Id with the
 * nullable BrandId, CategoryId, OwnerId and Verified, which can say "not set" directly.
 */
namespace Valmedex.Corelib.Models;

public interface IIranCodeProduct
{
    string Producer { get; set; }

    string TitleFa { get; set; }

    string TitleEn { get; set; }

    string Description { get; set; }

    string Unit { get; set; }

    string HS { get; set; }

    string ISIC { get; set; }

    string IranCode { get; set; }

    string BrandTitle { get; set; }

    string ProducerCountry { get; set; }

    string IranCodeId { get; set; }

    string GS1Id { get; set; }

    string InternalCode { get; set; }

    string Picture { get; set; }

    int? BrandId { get; set; }

    int? CategoryId { get; set; }

    long? OwnerId { get; set; }

    /// <summary>
    /// Being bool?, Verified has a third state, null, besides true and false.
    /// </summary>
    bool? Verified { get; set; }

    string CategoryTitle { get; set; }
}
