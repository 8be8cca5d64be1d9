/*
 * Unit tests for the library's standalone helpers: snowflake ids and random codes, Persian number
 * text and price formatting, enum display lookups, string distance, national code cities,
 * fingerprint hashes, object and Result helpers, settings defaults, Excel export, paging,
 * rate-limit key naming and whitelist rules. The last part defines two small entities and a
 * SQLite-backed DbContext to check the EF model conventions: entity registration, column comments
 * taken from Display attributes and enum values, and restricted deletes. Each test builds what it
 * needs and shares no state with the others.
 */
using System.ComponentModel.DataAnnotations;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Valmedex.Corelib.Domain;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Formatter;
using Valmedex.Corelib.Generators;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Persistence.Documentation;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Models;
using Valmedex.Corelib.RateLimit.Services;
using Valmedex.Corelib.Settings;
using Valmedex.Corelib.Utilities;

namespace Valmedex.Corelib.Tests;

public class IdAndCodeTests
{
    [Fact]
    public void SnowFlake_ids_are_unique_increasing_and_carry_the_node()
    {
        // Node 5 must show up in bits 10 to 21 of every id (mask 0xFFF, 12 bits), so valid nodes
        // are 0 to 4095 and 4096 is rejected.
        var generator = new SnowFlake(5);
        var ids = Enumerable.Range(0, 3000).Select(_ => generator.Next()).ToList();

        Assert.Equal(ids.Count, ids.Distinct().Count());
        Assert.Equal(ids.OrderBy(id => id), ids);
        Assert.All(ids, id => Assert.Equal(5, (int)((id >> 10) & 0xFFF)));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SnowFlake(4096));
        Assert.InRange(SnowFlake.Generator.NodeId, 0, 4095);
    }

    [Fact]
    public void UniqueCodeGenerator_never_repeats_a_character_and_caps_at_the_pool()
    {
        // Characters are drawn without repeats from the 62 ASCII letters and digits. A request for
        // 100 is therefore capped at 62 characters.
        var code = UniqueCodeGenerator.Generate(20);
        Assert.Equal(20, code.Length);
        Assert.Equal(20, code.Distinct().Count());
        Assert.All(code, c => Assert.True(char.IsAsciiLetterOrDigit(c)));
        Assert.Equal(62, UniqueCodeGenerator.Generate(100).Length);
        var employeeId = UniqueCodeGenerator.GenerateEmployeeId();
        // Employee ids are 11-digit numbers, and two consecutive calls differ.
        Assert.Equal(11, employeeId.ToString().Length);
        Assert.NotEqual(employeeId, UniqueCodeGenerator.GenerateEmployeeId());
    }
}

public class TextAndNumberTests
{
    /// <summary>
    /// The cases include numbers with empty groups inside them, such as 1000005, 1001000 and
    /// 1010010, which must be skipped without stray joiners, and round values such as 100000 and
    /// 2000000.
    /// </summary>
    [Theory]
    [InlineData(5, "پنج")]
    [InlineData(15, "پانزده")]
    [InlineData(125, "یک صد و بیست و پنج")]
    [InlineData(12345, "دوازده هزار و سیصد و چهل و پنج")]
    [InlineData(100000, "یک صد هزار")]
    [InlineData(120000, "یک صد و بیست هزار")]
    [InlineData(2500000, "دو میلیون و پانصد هزار")]
    [InlineData(2000000, "دو میلیون")]
    [InlineData(1001, "یک هزار و یک")]
    [InlineData(1000005, "یک میلیون و پنج")]
    [InlineData(1050000, "یک میلیون و پنجاه هزار")]
    [InlineData(1001000, "یک میلیون و یک هزار")]
    [InlineData(1000500, "یک میلیون و پانصد")]
    [InlineData(1010010, "یک میلیون و ده هزار و ده")]
    [InlineData(1234567, "یک میلیون و دویست و سی و چهار هزار و پانصد و شصت و هفت")]
    [InlineData(1000000, "یک میلیون")]
    [InlineData(20005, "بیست هزار و پنج")]
    [InlineData(819, "هشتصد و نوزده")]
    [InlineData(700, "هفتصد")]
    public void ToText_spells_numbers_in_Persian(int number, string expected)
    {
        Assert.Equal(expected, number.ToText());
    }

    [Fact]
    public void Price_mask_and_views_helpers_format_as_documented()
    {
        // Thousands are grouped with commas. A zero fraction is dropped, and "1234.5678" keeps two
        // decimals without rounding up. A negative value puts the minus sign after the digits.
        Assert.Equal("1,234,567", 1234567.ToPrice());
        Assert.Equal("1,234", "1234.00".ToPrice());
        Assert.Equal("1,234.56", "1234.5678".ToPrice());
        Assert.Equal("500-", (-500).ToPrice());
        Assert.Equal("1", 1.00005m.ToPrice());
        // An 11-digit number keeps its first four and last three digits. Input too short to mask,
        // such as "0912", comes back unchanged.
        Assert.Equal("0912****567", PhoneExtensions.MaskPhoneNumber("09121234567"));
        Assert.Equal("0912", PhoneExtensions.MaskPhoneNumber("0912"));
        // Both bounds are inclusive in these checks: 50 falls in the fifty-to-hundred bucket, and
        // 1000 already counts as more than one thousand.
        Assert.Equal(EntityViewsCount.FiftyToOneHundred, 50.GetEntityViewsSymbol());
        Assert.Equal(EntityViewsCount.MoreThanOneThousand, 1000.GetEntityViewsSymbol());
    }

    [Fact]
    public void Enum_helpers_read_display_names_and_resources()
    {
        // ToDisplay reads the Display attribute's Name by default and its Description when asked.
        // GetValue gives the underlying integer.
        Assert.Equal("یافت نشد", ApiResultStatusCode.NotFound.ToDisplay());
        Assert.Equal("NotFound", ApiResultStatusCode.NotFound.ToDisplay(DisplayProperty.Description));
        Assert.Equal(3, ApiResultStatusCode.NotFound.GetValue());
        Assert.Equal("You have reached the request limit for this two minutes.",
            Valmedex.Corelib.RateLimit.ApiResults.GeneralApiResults.TooManyRequests.GetDisplayName());
    }

    [Fact]
    public void Levenshtein_national_code_and_md5_helpers()
    {
        // kitten to sitting takes two substitutions and one insertion, so the distance is 3.
        Assert.Equal(3, LevenshteinHelper.EditDistance("kitten", "sitting"));
        Assert.Equal(0, LevenshteinHelper.EditDistance("same", "same"));
        Assert.Equal(string.Empty, NationalCodeCityHelper.GetNationalCodeBornCity(9990000000));
        // Multiplying a prefix by 10,000,000 puts it at the front of a 10-digit code, just as 999
        // becomes 9990000000. Prefix 999 gives an empty city, while the first listed prefix must
        // give a name.
        Assert.False(string.IsNullOrEmpty(NationalCodeCityHelper.GetNationalCodeBornCity(IranNationalCodeCities.NationalCodes[0] * 10000000L)));

        var payload = "client-device";
        var fingerprint = payload + MD5HashUtils.ComputeMd5Hash(payload)![..5];
        Assert.True(MD5HashUtils.IsMD5SuffixValid(fingerprint));
        // The last five characters must equal the start of the MD5 hash of the rest, and "zzzzz"
        // cannot match a hex hash.
        Assert.False(MD5HashUtils.IsMD5SuffixValid(payload + "zzzzz"));
    }

    [Fact]
    public void Object_helpers_round_trip_and_result_rules_hold()
    {
        var dictionary = new { Name = "a", Count = 2 }.ToDictionary();
        Assert.Equal("a", dictionary["Name"]);
        // IsNumber checks the value's type, not its text: a decimal passes, the string "3" does
        // not.
        Assert.True(3.5m.IsNumber());
        Assert.False("3".IsNumber());
        Assert.Equal("payload", ObjectHelper.FromByteArray<string>(ObjectHelper.ToByteArray("payload")));

        Assert.Equal("boom", Result.Failed("boom").ToDictionary()["error"]);
        // A failure needs a non-blank error. A whitespace-only message throws instead of building
        // a Result.
        Assert.Throws<InvalidOperationException>(() => Result.Failed(" "));
        var ok = Result<int>.Ok(7);
        Assert.True(ok.IsSuccess);
        Assert.Equal(7, ok.ToDictionary()["value"]);
    }

    [Fact]
    public void Settings_urls_have_no_leading_space()
    {
        var urls = new S3PrefixUrl();
        Assert.StartsWith("https://", urls.Trademark);
        Assert.StartsWith("https://", urls.DefaultTrademark);
    }
}

public class ExcelAndPagingTests
{
    /// <summary>
    /// The Display name "Name" becomes the header of Title, while Amount has no attribute and keeps
    /// its property name.
    /// </summary>
    public record Row([property: Display(Name = "Name")] string Title, int Amount, DateTime? When);

    [Fact]
    public void ListToExcel_writes_headers_and_grouped_numbers()
    {
        // The workbook's first sheet is named "0". Row 1 holds the headers and data starts at row
        // 2.
        var bytes = new[] { new Row("alpha", 1234567, null), new Row("beta", 2, new DateTime(2024, 1, 2)) }.ListToExcel();

        using var workbook = new XLWorkbook(new MemoryStream(bytes));
        var sheet = workbook.Worksheet("0");
        Assert.Equal("Name", sheet.Cell(1, 1).GetString());
        Assert.Equal("Amount", sheet.Cell(1, 2).GetString());
        Assert.Equal("alpha", sheet.Cell(2, 1).GetString());
        // Numbers are written as text formatted like ToNumeric, so 1234567 appears grouped rather
        // than as a raw number.
        Assert.Equal(1234567m.ToNumeric(), sheet.Cell(2, 2).GetString());
        Assert.Equal("beta", sheet.Cell(3, 1).GetString());

        // A value as small as 1e-7 is written as "0", not in exponent notation.
        var tiny = new[] { new Measure(1e-7) }.ListToExcel();
        Assert.Equal("0", new XLWorkbook(new MemoryStream(tiny)).Worksheet("0").Cell(2, 1).GetString());
    }

    public record Measure(double Value);

    [Fact]
    public void PagedList_pages_a_query_and_reports_its_neighbours()
    {
        // 25 items at size 10 give ceil(25/10) = 3 pages, and page 2 holds 11 through 20. Page 3
        // holds the last five and has no next page.
        var page = PagginationHelper.CreatePagedList(Enumerable.Range(1, 25).AsQueryable(), 2, 10);

        Assert.Equal(Enumerable.Range(11, 10), page);
        Assert.Equal(3, page.TotalPages);
        Assert.True(page.HasPrevious);
        Assert.True(page.HasNext);
        Assert.False(PagginationHelper.CreatePagedList(Enumerable.Range(1, 25).AsQueryable(), 3, 10).HasNext);
    }
}

public class RateLimitKeyTests
{
    [Fact]
    public void Anonymous_scope_keys_differ_per_scope_and_user_pattern_matches_user_keys()
    {
        // The same IP gives different keys for the NoFingerprint and Ip scopes, the former marked
        // by a ":no-fingerprint:" segment.
        var fingerprint = RateLimitKeyNaming.BuildAnonymousScopeKey(RateLimitScope.Fingerprint, "f1", "Search", "company");
        var noFingerprint = RateLimitKeyNaming.BuildAnonymousScopeKey(RateLimitScope.NoFingerprint, "10.0.0.1", "Search", "company");
        var ip = RateLimitKeyNaming.BuildAnonymousScopeKey(RateLimitScope.Ip, "10.0.0.1", "Search", "company");

        Assert.StartsWith(RateLimitKeyNaming.Prefix, fingerprint);
        Assert.Contains(":no-fingerprint:", noFingerprint);
        Assert.NotEqual(noFingerprint, ip);
        // When a group name is given, the endpoint and controller arguments no longer change the
        // key, and the group is matched without regard to case.
        Assert.Equal(RateLimitKeyNaming.BuildAnonymousScopeKey(RateLimitScope.Ip, "10.0.0.1", "x", "y", "Group"),
            RateLimitKeyNaming.BuildAnonymousScopeKey(RateLimitScope.Ip, "10.0.0.1", "z", "w", "group"));

        var userKey = new RateLimitKeyGenerator().GenerateKey("user:42", "Search", true, "company");
        // User keys match on the whole id, so user 42's key does not count as user 4's.
        Assert.True(RateLimitKeyNaming.IsUserCounterKey(userKey, "42"));
        Assert.False(RateLimitKeyNaming.IsUserCounterKey(userKey, "4"));
    }

    [Fact]
    public void Whitelist_wildcards_and_default_anonymous_ip_limits_are_honoured()
    {
        // The '*' in a whitelisted endpoint matches one path segment, such as "42".
        var settings = new ApiEndpointRateLimitSettings { Whitelist = new() { Endpoints = ["company/*/contacts"] } };
        var whitelist = new ApiRateLimitWhitelistService(Options.Create(settings), null!, null!, NullLogger<ApiRateLimitWhitelistService>.Instance);
        Assert.True(whitelist.IsEndpointWhitelisted("company/42/contacts"));
        Assert.False(whitelist.IsEndpointWhitelisted("company/42/people"));

        // Options.Create wraps the same settings instance, so changing DefaultEndpoint afterwards
        // changes the resolver's answer. This shows the resolver reads the settings at call time.
        var resolver = new RateLimitConfigurationResolver(Options.Create(settings), whitelist);
        Assert.False(resolver.HasAnyAnonymousIpLimitEnabled());
        settings.DefaultEndpoint.IsAnonymousIpLimitEnabled = true;
        Assert.True(resolver.HasAnyAnonymousIpLimitEnabled());
    }
}

/// <summary>
/// Enum columns are documented with their values, which is why the comment on Stage contains "0 =
/// Draft".
/// </summary>
public enum Stage { Draft = 0, Published = 1 }

/// <summary>
/// The class-level Display name becomes the table comment and Title's becomes its column comment.
/// Undocumented has no attribute and must be reported by the validator. Comments gives the
/// one-to-many link whose foreign key is checked.
/// </summary>
[Display(Name = "Articles of the news feed")]
public class Article : Entity
{
    [Display(Name = "Headline")]
    public string Title { get; set; } = string.Empty;
    public Stage Stage { get; set; }
    public string? Undocumented { get; set; }
    public List<Comment> Comments { get; set; } = new();
}

public class Comment : Entity
{
    /// <summary>
    /// Named for its principal's key, so EF Core maps it as the foreign key of Article.Comments by
    /// convention.
    /// </summary>
    public long ArticleId { get; set; }
}


public class EfModelTests
{
    private sealed class FeedContext(DbContextOptions<FeedContext> options) : DbContext(options)
    {
        /// <summary>
        /// Entities are registered first so the delete convention and column documentation that
        /// follow see every entity type.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.RegisterAllEntities(typeof(IEntity), typeof(EfModelTests).Assembly);
            modelBuilder.AddRestrictDeleteBehaviorConvention();
            modelBuilder.ApplyColumnDocumentation();
        }
    }

    [Fact]
    public void Model_builder_registers_entities_documents_columns_and_restricts_deletes()
    {
        // The in-memory SQLite connection is never opened; only the model is built. The
        // design-time model is used because column comments are design-time annotations that the
        // runtime model does not keep.
        using var context = new FeedContext(new DbContextOptionsBuilder<FeedContext>().UseSqlite("DataSource=:memory:").Options);
        var model = context.GetService<IDesignTimeModel>().Model;
        var article = model.FindEntityType(typeof(Article))!;

        Assert.NotNull(model.FindEntityType(typeof(Comment)));
        Assert.Equal("Articles of the news feed", article.GetComment());
        Assert.Equal("Headline", article.FindProperty(nameof(Article.Title))!.GetComment());
        Assert.Contains("0 = Draft", article.FindProperty(nameof(Article.Stage))!.GetComment());
        Assert.All(model.GetEntityTypes().SelectMany(t => t.GetForeignKeys()),
            fk => Assert.Equal(DeleteBehavior.Restrict, fk.DeleteBehavior));

        // The validator reports columns without documentation by name, so Undocumented is listed
        // and Title is not.
        var violations = ColumnDocumentationValidator.Validate(context);
        Assert.Contains(violations, v => v.ColumnName == nameof(Article.Undocumented));
        Assert.DoesNotContain(violations, v => v.ColumnName == nameof(Article.Title));
    }
}
