/*
 * Holds an IP string, a block flag and a list of timestamps.
 */
namespace Valmedex.Corelib.Models
{
    public class RequestModel
    {
        public string Ip { get; set; }
        public bool Block { get; set; }
        public List<DateTime> Time { get; set; }
    }
}
