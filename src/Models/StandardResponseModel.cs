/*
 * Wraps one typed Value with a success flag and optional message, error and description texts.
 */
namespace Valmedex.Corelib.Models
{
    public class StandardResponseModel<Tentity>
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
        public string Description { get; set; }
        public Tentity Value { get; set; }
    }
}
