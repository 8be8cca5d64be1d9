/*
 * Default index name and server URL for Elasticsearch connections.
 */
namespace Valmedex.Corelib.Settings;

public class ElasticSettings
{
    public string DefaultIndexName { get; set; }
    public string ElasticSearchUrl { get; set; }
}
