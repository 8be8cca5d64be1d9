/*
 * Pairs a list of ElasticSearchAllModel items with a long Count. The count is set separately from
 * the list, so it need not equal Data.Count.
 */
using Core.Domain.SearchAggregate.Dto;

namespace Valmedex.Corelib.Models
{
    public class ElasticSearchAllModelTuple
    {
        public ElasticSearchAllModelTuple(List<ElasticSearchAllModel> data, long count)
        {
            Data = data;
            Count = count;
        }

        public List<ElasticSearchAllModel> Data { get; set; }
        public long Count { get; set; }
    }
}
