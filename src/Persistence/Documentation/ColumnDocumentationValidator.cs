using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Valmedex.Corelib.Persistence.Documentation;

/// <summary>
/// Reports mapped columns and tables left undocumented, so a build can fail and a
/// test can assert when a new property or enum ships without its comment.
/// </summary>
public static class ColumnDocumentationValidator
{
    /// <summary>
    /// Scans the model's design-time metadata and returns every violation, ordered
    /// by entity and then column name.
    /// </summary>
    /// <param name="context">The context whose model is to be validated.</param>
    /// <param name="requireTableComments">When <see langword="true"/>, a missing table comment is reported too.</param>
    /// <param name="requireEnumValueMaps">When <see langword="true"/>, an enum column whose comment names no member is reported.</param>
    /// <param name="ignore">Optional predicate for columns the caller documents elsewhere.</param>
    public static IReadOnlyList<UndocumentedColumn> Validate(
        DbContext context,
        bool requireTableComments = false,
        bool requireEnumValueMaps = true,
        Func<IProperty, bool>? ignore = null)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The design-time model is used because the runtime model may drop comment annotations.
        return Validate(context.GetService<IDesignTimeModel>().Model, requireTableComments, requireEnumValueMaps, ignore);
    }

    /// <inheritdoc cref="Validate(DbContext, bool, bool, Func{IProperty, bool}?)"/>
    public static IReadOnlyList<UndocumentedColumn> Validate(
        IModel model,
        bool requireTableComments = false,
        bool requireEnumValueMaps = true,
        Func<IProperty, bool>? ignore = null)
    {
        ArgumentNullException.ThrowIfNull(model);

        var violations = new List<UndocumentedColumn>();

        // Ordinal sorting keeps the violation list stable across runs, which lets tests compare it
        // directly.
        foreach (var entityType in model.GetEntityTypes().OrderBy(e => e.Name, StringComparer.Ordinal))
        {
            // Types mapped to no table have nothing to document.
            var tableName = entityType.GetTableName();
            if (tableName is null)
            {
                continue;
            }

            // Table comments are checked only for types mapped to a table; views and unmapped
            // types were skipped above.
            if (requireTableComments && string.IsNullOrWhiteSpace(entityType.GetComment()))
            {
                violations.Add(new UndocumentedColumn(entityType.ShortName(), tableName, null, DocumentationViolationKind.MissingTableComment));
            }

            foreach (var property in entityType.GetProperties().OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                // Columns accepted by the ignore predicate are skipped before any check, including
                // the missing-comment one.
                if (ignore?.Invoke(property) == true)
                {
                    continue;
                }

                // An inherited property is checked with the base type whose table maps it, so one
                // column is reported once.
                if (property.DeclaringType != entityType && entityType.BaseType?.GetTableName() is not null)
                {
                    continue;
                }

                var columnName = property.GetColumnName();
                var comment = property.GetComment();

                // A missing comment is reported once and the enum check is skipped, so one column
                // never yields two violations.
                if (string.IsNullOrWhiteSpace(comment))
                {
                    violations.Add(new UndocumentedColumn(entityType.ShortName(), tableName, columnName, DocumentationViolationKind.MissingColumnComment));
                    continue;
                }

                if (!requireEnumValueMaps)
                {
                    continue;
                }

                var underlying = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
                if (!underlying.IsEnum)
                {
                    continue;
                }

                // Any single member name in the comment passes, so a partial or stale legend is
                // not detected. Matching is case-sensitive.
                var memberNamed = Enum.GetNames(underlying).Any(name => comment.Contains(name, StringComparison.Ordinal));
                if (!memberNamed)
                {
                    violations.Add(new UndocumentedColumn(entityType.ShortName(), tableName, columnName, DocumentationViolationKind.MissingEnumValueMap));
                }
            }
        }

        return violations;
    }
}
