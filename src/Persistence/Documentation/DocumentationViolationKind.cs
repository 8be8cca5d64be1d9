/*
 * Int-backed violation kind starting at 0, so its default value is MissingTableComment.
 */
namespace Valmedex.Corelib.Persistence.Documentation;

public enum DocumentationViolationKind
{
    MissingTableComment = 0,
    MissingColumnComment = 1,
    MissingEnumValueMap = 2
}
