/*
 * Intellectual-property contract whose IntellectualPropertyType member lets one shape carry a
 * trademark, invention or industrial record. RegistrationDate is a non-nullable DateTime, and the
 * remaining text fields are strings.
 */
namespace Valmedex.Corelib.Models;

public interface ITrademark
{
    int Id { get; set; }

    string TitleFa { get; set; }

    string TitleEn { get; set; }

    string DeclarationNo { get; set; }

    string RegistrationNo { get; set; }

    DateTime RegistrationDate { get; set; }

    string Picture { get; set; }

    string OwnerText { get; set; }

    string CreatorText { get; set; }

    /// <summary>
    /// This is only a flag; the interface exposes OwnerText but no owner id value.
    /// </summary>
    bool OwnerIdFound { get; set; }

    string Description { get; set; }

    string TabagheYaTabaghateBeynolmelali { get; set; }

    string OtherContent { get; set; }

    string VaziateEtebar { get; set; }

    string Link_SharhVaTosif { get; set; }

    string Link_EdeaName { get; set; }

    string Link_Naghshe { get; set; }

    string Link_GozaresheDavari { get; set; }

    /// <summary>
    /// An unset value is 0, and IntellectualPropertyType defines no member for 0.
    /// </summary>
    IntellectualPropertyType IntellectualPropertyType { get; set; }
}
