/*
 * Groups six result sets, one per category, each an ElasticSearchAllModelTuple that pairs a page
 * of items with its own count.
 */
namespace Valmedex.Corelib.Models
{
    public class ElasticSearchAllModelQueryDto
    {
        public ElasticSearchAllModelTuple Companies { get; set; }
        public ElasticSearchAllModelTuple People { get; set; }
        public ElasticSearchAllModelTuple News { get; set; }
        public ElasticSearchAllModelTuple IPs { get; set; }
        public ElasticSearchAllModelTuple Products { get; set; }
        public ElasticSearchAllModelTuple Lists { get; set; }
    }
}
