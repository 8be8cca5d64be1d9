/*
 * Message contract that pairs a batch Guid with an untyped Data payload and its
 * DataConsistencyType tag.
 */
using Valmedex.Corelib.Enums;

namespace Valmedex.Corelib.Models;

public interface IBatchDataConsistencyMessage
{
    Guid BatchId { get; set; }

    object Data { get; set; }

    DataConsistencyType DataType { get; set; }
}
