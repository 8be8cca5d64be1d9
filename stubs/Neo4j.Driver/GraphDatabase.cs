// Stand-in for the Neo4j.Driver package and its server, neither of which is available here: only
// the members the library calls. Each driver keeps its own graph in memory (users, features and
// USED edges) and carries out the two feature-usage statements the library sends, from their
// parameters; any other statement throws NotSupportedException.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Neo4j.Driver;

public interface IAuthToken
{
}

public static class AuthTokens
{
    public static IAuthToken Basic(string username, string password) => new BasicAuthToken(username, password);

    private sealed record BasicAuthToken(string Username, string Password) : IAuthToken;
}

public static class GraphDatabase
{
    public static IDriver Driver(string uri, IAuthToken authToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(uri);
        ArgumentNullException.ThrowIfNull(authToken);
        return new InMemoryDriver();
    }
}

public interface IDriver : IAsyncDisposable
{
    IAsyncSession AsyncSession();
}

public interface IAsyncSession : IAsyncDisposable
{
    Task<T> ExecuteWriteAsync<T>(Func<IAsyncQueryRunner, Task<T>> work);
    Task<T> ExecuteReadAsync<T>(Func<IAsyncQueryRunner, Task<T>> work);
    Task CloseAsync();
}

public interface IAsyncQueryRunner
{
    Task<IResultCursor> RunAsync(string query, object parameters);
}

public interface IResultCursor
{
    Task<List<IRecord>> ToListAsync();
}

public interface IRecord
{
    object this[string key] { get; }
}

public static class ValueExtensions
{
    public static T As<T>(this object value) =>
        value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
}

internal sealed class InMemoryDriver : IDriver
{
    private const string LogFeatureStatement =
        "MERGE (u:User {userId: $userId}) MERGE (f:Feature {name: $featureName}) WITH u, f " +
        "MERGE (u)-[r:USED]->(f) " +
        "ON CREATE SET r.quantity = 1, r.version = $version, r.lastUsed = datetime(), r.firstUsed = datetime() " +
        "ON MATCH SET r.quantity = r.quantity + 1, r.version = $version, r.lastUsed = datetime() " +
        "RETURN u, f, r";

    private const string UsedFeaturesStatement =
        "MATCH (:User {userId:$userId})-[r:USED]->(f:Feature) RETURN f.name,r.version";

    private readonly ConcurrentDictionary<(long UserId, string Feature), Dictionary<string, object>> _usedEdges = new();
    private bool _disposed;

    public IAsyncSession AsyncSession()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        return new Session(this);
    }

    public ValueTask DisposeAsync()
    {
        _disposed = true;
        return ValueTask.CompletedTask;
    }

    private IResultCursor Run(string query, object parameters)
    {
        var statement = Regex.Replace(query, @"\s+", " ").Trim();
        var values = parameters.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameters));
        if (values["userId"] is not long userId)
            throw new InvalidOperationException("Cannot merge the node as the property value is null: userId");

        if (statement == LogFeatureStatement)
        {
            var featureName = (string)values["featureName"]!;
            var now = DateTimeOffset.UtcNow;
            var edge = _usedEdges.GetOrAdd((userId, featureName), _ => new Dictionary<string, object>());
            lock (edge)
            {
                edge["quantity"] = edge.TryGetValue("quantity", out var quantity) ? (long)quantity + 1 : 1L;
                edge.TryAdd("firstUsed", now);
                edge["version"] = Convert.ToInt64(values["version"], CultureInfo.InvariantCulture);
                edge["lastUsed"] = now;
                return new Cursor([new Record(new()
                {
                    ["u"] = new Dictionary<string, object> { ["userId"] = userId },
                    ["f"] = new Dictionary<string, object> { ["name"] = featureName },
                    ["r"] = new Dictionary<string, object>(edge)
                })]);
            }
        }

        if (statement == UsedFeaturesStatement)
        {
            return new Cursor(_usedEdges
                .Where(pair => pair.Key.UserId == userId)
                .Select(pair =>
                {
                    lock (pair.Value)
                        return (IRecord)new Record(new() { ["f.name"] = pair.Key.Feature, ["r.version"] = pair.Value["version"] });
                })
                .ToList());
        }

        throw new NotSupportedException($"The in-memory graph does not run this statement: {statement}");
    }

    private sealed class Session(InMemoryDriver driver) : IAsyncSession, IAsyncQueryRunner
    {
        public Task<T> ExecuteWriteAsync<T>(Func<IAsyncQueryRunner, Task<T>> work) => work(this);

        public Task<T> ExecuteReadAsync<T>(Func<IAsyncQueryRunner, Task<T>> work) => work(this);

        public Task<IResultCursor> RunAsync(string query, object parameters) =>
            Task.FromResult(driver.Run(query, parameters));

        public Task CloseAsync() => Task.CompletedTask;

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    private sealed class Cursor(List<IRecord> records) : IResultCursor
    {
        public Task<List<IRecord>> ToListAsync() => Task.FromResult(records);
    }

    private sealed class Record(Dictionary<string, object> values) : IRecord
    {
        public object this[string key] => values[key];
    }
}
