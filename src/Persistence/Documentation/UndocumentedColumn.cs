namespace Valmedex.Corelib.Persistence.Documentation;

/// <summary>
/// One violation reported by <see cref="ColumnDocumentationValidator"/>.
/// </summary>
/// <param name="EntityType">The CLR name of the owning entity.</param>
/// <param name="TableName">The mapped table, or <see langword="null"/> when EF assigned none.</param>
/// <param name="ColumnName">The mapped column, or <see langword="null"/> for a table-level violation.</param>
/// <param name="Kind">Which rule was broken.</param>
public readonly record struct UndocumentedColumn(
    string EntityType,
    string? TableName,
    string? ColumnName,
    DocumentationViolationKind Kind)
{
    /// <inheritdoc />
    public override string ToString()
    {
        return ColumnName is null
            ? $"{Kind}: {EntityType} (table {TableName ?? "<none>"})"
            : $"{Kind}: {EntityType}.{ColumnName} (table {TableName ?? "<none>"})";
    }
}
