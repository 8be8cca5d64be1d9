/*
 * Records one HTTP call: who made it, what was requested, how long it took and the status
 * returned. It also implements ISendUserCallLogRequest.
 */
namespace Valmedex.Corelib.Models;

public class UserCallLog : ISendUserCallLogRequest
{
    public UserCallLog()
    {
        // DateTime.Now is local server time, not UTC, so timestamps stamped on differently zoned
        // hosts won't compare directly.
        ExecutionTimeStamp = DateTime.Now;
    }
    public long Id { get; set; }
    public long? UserId { get; set; }
    public long RequestDuration { get; set; }
    public DateTime ExecutionTimeStamp { get; set; }
    public string HttpMethod { get; set; }
    public string Url { get; set; }
    public string Querystring { get; set; }
    public string RequestBody { get; set; }
    public short ResponseStatusCode { get; set; }
    public string Ip { get; set; }
    public bool IsRobot { get; set; }
    public string Fingerprint { get; set; }
}
