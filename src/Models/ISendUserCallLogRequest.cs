/*
 * Contract for one logged HTTP call: method, URL, query string, body, status code, IP and
 * fingerprint, with a nullable UserId.
 */
namespace Valmedex.Corelib.Models;

public interface ISendUserCallLogRequest
{
    long Id { get; set; }

    long? UserId { get; set; }

    long RequestDuration { get; set; }

    DateTime ExecutionTimeStamp { get; set; }

    string HttpMethod { get; set; }

    string Url { get; set; }

    string Querystring { get; set; }

    string RequestBody { get; set; }

    /// <summary>
    /// A short holds any three-digit HTTP status code.
    /// </summary>
    short ResponseStatusCode { get; set; }

    string Ip { get; set; }

    bool IsRobot { get; set; }

    string Fingerprint { get; set; }
}
