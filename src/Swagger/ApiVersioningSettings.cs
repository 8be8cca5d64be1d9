/*
 * Options that switch Swagger on and pick the default API version.
 */
namespace Valmedex.Corelib.Swagger
{
    public class ApiVersioningSettings
    {
        public bool EnableSwagger { get; set; }
        public bool AssumeDefaultVersionWhenUnspecified { get; set; }
        public int DefaultApiVersion { get; set; }
    }
}
