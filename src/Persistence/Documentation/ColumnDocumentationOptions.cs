namespace Valmedex.Corelib.Persistence.Documentation;

/// <summary>
/// Options controlling how table and column comments are derived and rendered.
/// </summary>
public sealed class ColumnDocumentationOptions
{
    /// <summary>
    /// When <see langword="true"/>, comments already present on the model are
    /// replaced. Defaults to <see langword="false"/>.
    /// </summary>
    public bool OverwriteExistingComments { get; set; }

    /// <summary>
    /// Upper bound on a single comment's length. Defaults to 3000.
    /// Use <c>0</c> to disable truncation.
    /// </summary>
    public int MaxCommentLength { get; set; } = 3000;

    /// <summary>
    /// Suffix appended when a comment is truncated. Defaults to an ellipsis.
    /// </summary>
    public string TruncationSuffix { get; set; } = "…";

    /// <summary>
    /// When <see langword="true"/>, the stored values of enum properties are
    /// spelled out inside the column comment. Defaults to <see langword="true"/>:
    /// a numeric column reads <c>0</c> and <c>1</c> to a DBA with no way to
    /// tell which member either value names.
    /// </summary>
    public bool IncludeEnumValues { get; set; } = true;

    /// <summary>
    /// Text leading the enum listing inside the comment. Defaults to
    /// <c>Values: </c>.
    /// </summary>
    public string EnumValuesPrefix { get; set; } = "Values: ";

    /// <summary>
    /// Text placed between the description and the enum listing. Defaults to
    /// a vertical bar.
    /// </summary>
    public string SectionSeparator { get; set; } = " | ";

    /// <summary>
    /// Text placed between individual <c>value = Name</c> pairs. Defaults to
    /// a comma and space.
    /// </summary>
    public string EnumValueSeparator { get; set; } = ", ";

    /// <summary>
    /// Text prepended when the enum type carries <see cref="FlagsAttribute"/>.
    /// Defaults to <c>[Flags] </c>.
    /// </summary>
    public string FlagsMarker { get; set; } = "[Flags] ";

    /// <summary>
    /// When <see langword="true"/>, every mapped table that has no comment and
    /// resolves to a display name or description receives one.
    /// </summary>
    public bool DocumentTables { get; set; } = true;

    /// <summary>
    /// When <see langword="true"/> and the column already has a declarative
    /// comment, enum values are appended after it rather than replacing it.
    /// Ignored when <see cref="OverwriteExistingComments"/> is set.
    /// </summary>
    public bool AppendEnumValuesToExistingComments { get; set; } = true;
}
