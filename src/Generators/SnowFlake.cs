/*
 * Produces 64-bit IDs that pack three fields: milliseconds since a fixed custom epoch, a 12-bit
 * node number and a 10-bit per-millisecond counter. Next serializes callers with a lock and keeps
 * the last timestamp and counter as shared state. As a result, IDs from one instance increase as
 * long as the clock does not move back. The shared Generator instance takes its node number from
 * NodeId, while other instances take an explicit one.
 */
namespace Valmedex.Corelib.Generators;

public class SnowFlake
{
    private const int TotalBits = 64;
    private const int EpochBits = 42;
    private const int NodeIdBits = 12;
    private const int SequenceBits = 10;

    /// <summary>
    /// 64 - 42 = 22, which equals the node bits plus the sequence bits, so the timestamp sits
    /// directly above both fields.
    /// </summary>
    private const int TimespanShiftBits = TotalBits - EpochBits;
    private static readonly Lazy<SnowFlake> DefaultGeneratorCreator = new(() => new SnowFlake());
    private static readonly int MaxNodeId = (int)(Math.Pow(2, NodeIdBits) - 1);
    private static readonly int MaxSequence = (int)(Math.Pow(2, SequenceBits) - 1);
    private static readonly long CustomEpoch = new DateTimeOffset(2019, 12, 6, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
    private const int NodeIdShiftBits = SequenceBits;

    private const int MacBitsCountInNodeId = 6;
    private const int RandomBitsCountInNodeId = 6;

    private readonly int _nodeId;
    private long _lastTimestamp = -1L;
    private long _sequence;
    private readonly object _lock = new();

    public static SnowFlake Generator => DefaultGeneratorCreator.Value;

    public SnowFlake(int nodeId)
    {
        if (nodeId < 0 || nodeId > MaxNodeId)
            throw new ArgumentOutOfRangeException(nameof(nodeId), string.Format("NodeId must be between {0} and {1}", 0, MaxNodeId));
        _nodeId = nodeId;
    }

    private SnowFlake()
    {
        // Six hash bits plus six random bits fill the 12-bit node field exactly, so the value
        // stays within 0..MaxNodeId (4095).
        _nodeId = new NodeId(MacBitsCountInNodeId, RandomBitsCountInNodeId).GetValue();
    }

    public int NodeId => _nodeId;

    public long Next()
    {
        try
        {
            lock (_lock)
            {
                var timestamp = GetTimestamp();

                if (timestamp < _lastTimestamp)
                {
                    throw new InvalidOperationException("Invalid System Clock!");
                }

                if (timestamp == _lastTimestamp)
                {
                    _sequence = (_sequence + 1) & MaxSequence;
                    // The counter wrapped from 1023 back to 0, so the call waits for the next
                    // millisecond and uses counter 0 there.
                    if (_sequence == 0)
                    {
                        timestamp = WaitNextMillis(timestamp);
                    }
                }
                else
                {
                    _sequence = 0;
                }

                _lastTimestamp = timestamp;
                // For example, timestamp 1000, node 5 and counter 3 give (1000 << 22) | (5 << 10)
                // | 3 = 4194309123.
                return (timestamp << TimespanShiftBits) |
                       ((long)_nodeId << NodeIdShiftBits) |
                       _sequence;
            }
        }
        catch (Exception e)
        {
            // The clock error or any other failure is printed and then rethrown to the caller.
            Console.WriteLine(e.Message);
            throw;
        }
    }

    private static long GetTimestamp()
    {
        var ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return ms - CustomEpoch;
    }

    private long WaitNextMillis(long currentTimestamp)
    {
        while (currentTimestamp == _lastTimestamp)
        {
            currentTimestamp = GetTimestamp();
        }
        return currentTimestamp;
    }
}
