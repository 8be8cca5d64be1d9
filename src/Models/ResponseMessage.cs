/*
 * Defines a titled message type with two generic subtypes. One adds a typed Status, and the other
 * adds both Status and a typed Data payload.
 */
namespace Valmedex.Corelib.Models
{
    public class ResponseMessage
    {
        public String Title { get; set; }
        public String Descripton { get; set; }
    }

    public class ResponseMessage<TStatus, TData> : ResponseMessage
    {
        public TStatus Status { get; set; }
        public TData Data { get; set; }
    }

    public class ResponseMessage<TStatus> : ResponseMessage
    {
        public TStatus Status { get; set; }
    }
}
