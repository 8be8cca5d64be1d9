/*
 * Byte-backed kind code numbered from 1, so the default value 0 matches no member.
 */
namespace Valmedex.Corelib.Models;

public enum IntellectualPropertyType : byte
{
    Trademark = 1,
    Invention = 2,
    Industrial = 3
}
