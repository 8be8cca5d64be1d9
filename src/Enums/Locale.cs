/*
 * Content languages; Farsi is 0, so it is the default value of a Locale.
 */
namespace Valmedex.Corelib.Enums;

public enum Locale
{
    Farsi = 0,
    English = 1,
}
