using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Valmedex.Corelib.Persistence.Documentation;

/// <summary>
/// Entity Framework Core extensions that stamp comments onto a model's tables
/// and columns.
/// <para>
/// Every description is derived from the metadata EF already holds—Data
/// Annotations and enum types—so it stays in step with the code it describes.
/// </para>
/// </summary>
/// <example>
/// Run at the end of <c>OnModelCreating</c>:
/// <code>
/// modelBuilder.ApplyColumnDocumentation();
/// </code>
/// </example>
public static class ColumnDocumentationExtensions
{
    /// <summary>
    /// Stamps a comment onto every mapped table and every mapped column that does
    /// not already have one, then returns the builder for chaining.
    /// </summary>
    /// <param name="modelBuilder">The builder being configured in <c>OnModelCreating</c>.</param>
    /// <param name="configure">Optional overrides for the defaults in <see cref="ColumnDocumentationOptions"/>.</param>
    /// <returns>The same <paramref name="modelBuilder"/>, for fluent chaining.</returns>
    public static ModelBuilder ApplyColumnDocumentation(
        this ModelBuilder modelBuilder,
        Action<ColumnDocumentationOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);

        // The options object is created per call, so a configure callback only affects this run.
        var options = new ColumnDocumentationOptions();
        configure?.Invoke(options);

        // Owned and shared types returned by GetEntityTypes are visited too; each gets its own
        // table comment attempt.
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            if (options.DocumentTables)
            {
                ApplyTableComment(entityType, options);
            }

            foreach (var property in entityType.GetProperties())
            {
                ApplyColumnComment(property, options);
            }
        }

        return modelBuilder;
    }

    private static void ApplyTableComment(IMutableEntityType entityType, ColumnDocumentationOptions options)
    {
        // An existing comment is kept unless overwriting is enabled; whitespace-only comments
        // count as absent.
        if (!string.IsNullOrWhiteSpace(entityType.GetComment()) && !options.OverwriteExistingComments)
        {
            return;
        }

        // No Display, Description or DisplayName attribute on the CLR type means the table is left
        // uncommented.
        var description = DescribeMember(entityType.ClrType);
        if (string.IsNullOrWhiteSpace(description))
        {
            return;
        }

        entityType.SetComment(Truncate(description, options));
    }

    private static void ApplyColumnComment(IMutableProperty property, ColumnDocumentationOptions options)
    {
        var existing = property.GetComment();
        var hasExisting = !string.IsNullOrWhiteSpace(existing);
        // Shadow properties have neither PropertyInfo nor FieldInfo, so only an existing comment
        // or enum values can apply.
        var member = (MemberInfo?)property.PropertyInfo ?? property.FieldInfo;

        // When overwriting, a member with no attributes falls back to the existing comment rather
        // than clearing it.
        var description = hasExisting && !options.OverwriteExistingComments
            ? existing
            : (member is null ? null : DescribeMember(member)) ?? existing;

        var enumValues = options.IncludeEnumValues
            ? EnumDocumentationFormatter.Format(property.ClrType, options)
            : string.Empty;

        // Nothing to say and no enum legend: the column is left untouched.
        if (string.IsNullOrWhiteSpace(description) && enumValues.Length == 0)
        {
            return;
        }

        // With both overwrite and append disabled, an existing comment is final even when an enum
        // legend is available.
        if (hasExisting && !options.OverwriteExistingComments && !options.AppendEnumValuesToExistingComments)
        {
            return;
        }

        // Example: description "Status" and legend "Values: 0 = A" give "Status | Values: 0 = A"
        // with default separators.
        var combined = string.IsNullOrWhiteSpace(description)
            ? enumValues
            : enumValues.Length == 0
                ? description
                : AlreadyContains(description, enumValues)
                    ? description
                    : description + options.SectionSeparator + enumValues;

        property.SetComment(Truncate(combined, options));
    }

    private static bool AlreadyContains(string comment, string enumValues)
    {
        // Keeps the extension idempotent: migrations replay OnModelCreating, and a
        // second pass must not append the same enum map twice.
        return comment.Contains(enumValues, StringComparison.Ordinal);
    }

    private static string? DescribeMember(MemberInfo member)
    {
        var display = member.GetCustomAttribute<DisplayAttribute>(inherit: false);
        if (display is not null)
        {
            // Description wins over Name; resource-backed lookups that fail return null instead of
            // aborting model building.
            var description = SafeResolve(display.GetDescription);
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            var name = SafeResolve(display.GetName);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
        }

        var plainDescription = member.GetCustomAttribute<DescriptionAttribute>(inherit: false)?.Description;
        if (!string.IsNullOrWhiteSpace(plainDescription))
        {
            return plainDescription;
        }

        var displayName = member.GetCustomAttribute<DisplayNameAttribute>(inherit: false)?.DisplayName;
        return string.IsNullOrWhiteSpace(displayName) ? null : displayName;
    }

    private static string? SafeResolve(Func<string?> resolve)
    {
        try
        {
            return resolve();
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    private static string Truncate(string comment, ColumnDocumentationOptions options)
    {
        if (options.MaxCommentLength <= 0 || comment.Length <= options.MaxCommentLength)
        {
            return comment;
        }

        // Example: max 3000 and a one-character suffix keep 2999 characters plus the suffix, so
        // the result is exactly 3000 long. A suffix longer than the max keeps zero characters and
        // the result exceeds the max.
        var keep = Math.Max(0, options.MaxCommentLength - options.TruncationSuffix.Length);
        return comment[..keep] + options.TruncationSuffix;
    }
}
