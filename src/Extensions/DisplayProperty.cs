/*
 * Selects which DisplayAttribute property a lookup reads; ApiResult passes Name to ToDisplay.
 */
namespace Valmedex.Corelib.Extensions;

public enum DisplayProperty
{
    Description,
    GroupName,
    Name,
    Prompt,
    ShortName,
    Order
}
