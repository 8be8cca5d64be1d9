/*
 * Records which user used which feature in a Neo4j graph and reads those records back. All
 * instances share one static driver, created by the first constructor that finds none; once it
 * exists, later constructors no longer check the configuration. Logging merges a User node, a
 * Feature node and a USED relationship that counts uses and keeps the latest version. Reading
 * returns each used feature name with its stored version.
 */
using Neo4j.Driver;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Helpers.Extensions;

namespace Valmedex.Corelib.Helpers;

/// <summary>
/// Neo4j-backed feature-usage logging.
/// <para>
/// The driver is created from <see cref="LegacyHelperOptions.Neo4jUri"/>, <c>Neo4jUsername</c>
/// and <c>Neo4jPassword</c> and shared by all instances.
/// </para>
/// </summary>
public class TempFeatureUsage
{
    private static IDriver? _driver;
    private static readonly object DriverLock = new();
    public TempFeatureUsage()
    {
        // This fast path runs without the lock, and it is also why a configuration change has no
        // effect once the driver exists.
        if (_driver != null)
            return;

        var options = ValmedexLegacyConfig.Current;

        if (string.IsNullOrWhiteSpace(options.Neo4jUri) ||
            string.IsNullOrWhiteSpace(options.Neo4jUsername) ||
            string.IsNullOrWhiteSpace(options.Neo4jPassword))
        {
            throw new InvalidOperationException(
                "Neo4j feature-usage logging is not configured. Set " +
                "'ValmedexLegacyHelpers:Neo4jUri', 'ValmedexLegacyHelpers:Neo4jUsername' and " +
                "'ValmedexLegacyHelpers:Neo4jPassword' (via AddValmedexLegacyHelpers or the matching environment variables).");
        }

        // Instances constructed at the same time create one driver between them.
        lock (DriverLock)
            _driver ??= GraphDatabase.Driver(
                options.Neo4jUri,
                AuthTokens.Basic(options.Neo4jUsername, options.Neo4jPassword)
            );
    }
    /// <summary>
    /// Member names are stored as Feature node names through GetFeatureName. Renaming a member
    /// therefore makes later uses count under a new Feature node.
    /// </summary>
    public enum LogableFeatures
    {
        VisitGraph,
        VisitGraphTour,
        VisitSimpleSearchPopper,
        CompanyAdvancedSearchExcel,
        CompanyAdvancedSearch,
        PersonAdvancedSearch,
        PersonAdvancedSearchExcel,
        PersonProfile,
        FirstNotification,
        HSPage,
        SearchHS,

        DashboardOnboardingVisited,
        RequestFreeAccount,
        VisitV2GraphTour,
        VisitV2GraphShortestPath,
        VisitGeo,
        ProfileThankyouSeen
    }

    public async Task LogFeatureUsageAsync(long? userId, LogableFeatures feature, int version)
    {
        var session = _driver.AsyncSession();

        try
        {
            // ExecuteWriteAsync runs the query in a managed write transaction, which the driver
            // may retry on transient errors.
            await session.ExecuteWriteAsync(async transaction =>
            {
                return await transaction.RunAsync(LogFeatureQuery, new
                {
                    userId = userId,
                    featureName = feature.GetFeatureName(),
                    version = version
                });
            });

            Console.WriteLine("Feature usage logged successfully.");
        }
        catch (Exception ex)
        {
            // Errors are printed and swallowed, so callers never see a failed log write; the
            // session is still closed in finally.
            Console.WriteLine("Error logging feature usage: " + ex.Message);
        }
        finally
        {
            await session.CloseAsync();
        }
    }

    /// <summary>
    /// The first use creates the relationship with quantity 1 and both timestamps. After a third
    /// call, quantity is 3, firstUsed is unchanged and version holds the last value passed.
    /// </summary>
    private const string LogFeatureQuery = @"
                        MERGE (u:User {userId: $userId})
                        MERGE (f:Feature {name: $featureName})
                        WITH u, f
                        MERGE (u)-[r:USED]->(f)
                        ON CREATE SET r.quantity = 1, r.version = $version, r.lastUsed = datetime(), r.firstUsed = datetime()
                        ON MATCH SET r.quantity = r.quantity + 1, r.version = $version, r.lastUsed = datetime()
                        RETURN u, f, r";
    /// <summary>
    /// Unlike logging, this method lets errors propagate to the caller. The session is closed and
    /// then disposed in the nested finally blocks.
    /// </summary>
    public async Task<List<UsedFeatureDto>> GetUsedFeatures(long userId)
    {
        var session = _driver.AsyncSession();
        try
        {
            var features = new List<UsedFeatureDto>();
            try
            {
                await session.ExecuteReadAsync(async tx =>
                {
                    // A retried transaction starts over, so records of a failed attempt go.
                    features.Clear();
                    var result = await tx.RunAsync(
                        GetUsedFeaturesQuery,
                        new { userId = userId }
                    );

                    var records = await result.ToListAsync();

                    foreach (var record in records)
                    {
                        // These keys must match the RETURN columns of GetUsedFeaturesQuery
                        // exactly, so changing that clause means changing them too.
                        var featureName = record["f.name"].As<string>();
                        var version = record["r.version"].As<int>();

                        features.Add(new UsedFeatureDto()
                        {
                            FeatureName = featureName,
                            Version = version
                        });
                    }

                    return features;
                });
            }
            finally
            {
                await session.CloseAsync();
            }
            return features;
        }
        finally
        {
            if (session != null)
            {
                await session.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// A user without USED relationships, or without a User node, yields an empty list.
    /// </summary>
    const string GetUsedFeaturesQuery = @"MATCH (:User {userId:$userId})-[r:USED]->(f:Feature)
                                              RETURN f.name,r.version";

    public async Task CloseAsync()
    {
        // The driver is static, so disposing it here ends it for every instance, not just this
        // one.
        await _driver.DisposeAsync();
    }
}
