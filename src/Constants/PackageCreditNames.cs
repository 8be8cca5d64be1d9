/*
 * Credit keys for packages. Each const string holds exactly its own member name, so nameof and the
 * constant give the same text. The Persian Display name on each field is its label. Because the
 * values are const, they can appear in attributes and switch cases, while the Display attributes
 * can only be read by reflecting over the fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Constants;
/// <summary>
/// این اسم ها باید در دیتابیس در دوبخش اسم اعتبار و یک بخش لیست همه اعتبارهای کاربران لحاظ بشه
/// </summary>
public static class PackageCreditNames
{
    /// <summary>
    /// Casing differs between keys (IP, worldHS, companySearch), and an ordinal, case-sensitive
    /// comparison matches only the exact spelling shown.
    /// </summary>
    [Display(Name = "مالکیت های فکری پیشرنه")]
    public const string IntellectualPropertiesAdvancedSearch = "IntellectualPropertiesAdvancedSearch";
    [Display(Name = "سهامداران شرکت")]
    public const string CompanyContact = "CompanyContact";
    [Display(Name = "دنبال کنندگان")]
    public const string Follow = "Follow";
    [Display(Name = "ارتباطات مدیران شرکت")]
    public const string Network = "Network";
    [Display(Name = "سازمان های سهامدار")]
    public const string CompanyShareholders = "CompanyShareholders";
    /// <summary>
    /// This label begins with a space, which stays part of the text read from the attribute.
    /// </summary>
    [Display(Name = " سوابق اشخاص موضوع آگهی تغییرات شرکت")]
    public const string Portfolio = "Portfolio";
    [Display(Name = "اعضای هیات مدیره")]
    public const string Board = "Board";
    [Display(Name = "دارندگان حق امضا")]
    public const string SignatureHolders = "SignatureHolders";
    [Display(Name = "ارتباط شرکت در نظام اطلاعاتی رسمیو")]
    public const string ParentAndChildren = "ParentAndChildren";
    [Display(Name = "مالکیت فکری شرکت")]
    public const string IP = "IP";
    [Display(Name = "قرارداد با نمایندگی")]
    public const string Contract = "Contract";
    [Display(Name = "دسترسی به محصولات و خدمات")]
    public const string ProductCategories = "ProductCategories";
    [Display(Name = "توانمندی های تولید و فروش شرکت")]
    public const string SamtCapacity = "SamtCapacity";
    [Display(Name = "فراهم آوردن امکان مشاهده علامت جست و جوی پیشرفته شخصی و سازمانی")]
    public const string NationalCode = "NationalCode";
    [Display(Name = "مشاهده آگهی تغییرات در روزنامه رسمی و از سازمان ثبت")]
    public const string LinkToGazzete = "LinkToGazzete";
    [Display(Name = "نمایش قدرت وارداتی شرکت")]
    public const string ImportPower = "ImportPower";
    /// <summary>
    /// Industry's label reads as creating a company account rather than an industry feature, so
    /// match a key to its feature by the label.
    /// </summary>
    [Display(Name = "ایجاد حساب شرکتی")]
    public const string Industry = "Industry";
    [Display(Name = "جست و جوی پیشرفته صنعت")]
    public const string IndustryAdvancedSearch = "IndustryAdvancedSearch";
    /// <summary>
    /// The four HScode keys share one label pattern and differ only by scope, which the labels give
    /// as global, Iran, company and products.
    /// </summary>
    [Display(Name = "جست و جوی پیشرفته HScode جهانی")]
    public const string worldHS = "worldHS";
    [Display(Name = "جست و جوی پیشرفته HScode ایران")]
    public const string iranHS = "iranHS";
    [Display(Name = "جست و جوی پیشرفته HScode شرکت")]
    public const string companiesHS = "companiesHS";
    [Display(Name = "جست و جوی پیشرفته HScode محصولات")]
    public const string goodsHS = "goodsHS";
    [Display(Name = "فراهم آوردن امکان مشاهده آمار تعرفه گمرکی")]
    public const string Tariff = "Tariff";
    /// <summary>
    /// These keys label the searches themselves. The companyAdvancedSearch, personAdvancedSearch
    /// and productAdvancedSearch keys further down are labelled as the result lists of such
    /// searches, so the two sets are separate credits.
    /// </summary>
    [Display(Name = "جست و جوی پیشرفته شرکت")]
    public const string companySearch = "companySearch";
    [Display(Name = "جست و جوی پیشرفته شخص حقوقی")]
    public const string personSearch = "personSearch";
    [Display(Name = "جست و جوی حرفه ای")]
    public const string allSearch = "allSearch";
    [Display(Name = "جست و جوی پیشرفته علائم تجاری")]
    public const string Trademarks = "Trademarks";
  
    [Display(Name = "خریدار ستاد")]
    public const string SetadPurchase = "SetadPurchase";
    /// <summary>
    /// CompanyPerson is labelled as the Setad seller, pairing with SetadPurchase above, which is
    /// labelled as the Setad buyer.
    /// </summary>
    [Display(Name = "فروشنده ستاد")]
    public const string CompanyPerson = "CompanyPerson";
    [Display(Name = "آخرین آمار بانک مرکزی در رسمیو")]
    public const string CentralBankCurrency = "CentralBankCurrency";
    [Display(Name = "جست و جوی پیشرفته واردات و صادرات")]
    public const string importSearch = "importSearch";
    [Display(Name = "فهرست نتایج جست و جوی پیشرفته شرکت")]
    public const string companyAdvancedSearch = "companyAdvancedSearch";
    [Display(Name = "فهرست نتایج جست و جوی پیشرفته شخص حقوقی")]
    public const string personAdvancedSearch = "personAdvancedSearch";
    [Display(Name = "فهرست نتایج جست و جوی پیشرفته محصولات و خدمات")]
    public const string productAdvancedSearch = "productAdvancedSearch";
    [Display(Name = "فهرست نتایج جست و جوی محصولات و خدمات")]
    public const string productSearch = "productSearch";
    [Display(Name = "فهرست نتایج جست و جوی پیشرفته نام های تجاری")]
    public const string trademarkSearch = "trademarkSearch";
    [Display(Name = "جست و جوی پیشرفته اخبار و مطالب")]
    public const string newsSearch = "newsSearch";
    /// <summary>
    /// Labelled as Excel output.
    /// </summary>
    [Display(Name = "خروجی اکسل")]
    public const string ExcelExport = "ExcelExport";
        
}
