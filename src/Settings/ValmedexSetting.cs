/*
 * Root settings object that groups each subsystem's settings: tracing, connection strings,
 * messaging, search, Redis, API versioning, Swagger, JWT, identity, Google sign-in, storage and
 * HesabFa. Binding a configuration root to it fills each property from the section with the same
 * name, for example ConnectionStrings.
 */
using Valmedex.Corelib.Swagger;
using Valmedex.Corelib.Tracing;

namespace Valmedex.Corelib.Settings;

public class ValmedexSetting
{
    public JaegerSettings Jaeger { get; set; }
    public ConnectionStringsSettings ConnectionStrings { get; set; }
    public RabbitMQSettings RabbitMqSettings { get; set; }
    public ElasticSettings ElasticSettings { get; set; }
    public RedisSettings RedisSettings { get; set; }
    public ApiVersioningSettings ApiVersioning { get; set; }
    public SwaggerSettings Swagger { get; set; }
    public JwtSettings Jwt { get; set; }
    public IdentitySettings Identity { get; set; }
    public GoogleAuthenticationSettings GoogleAuthSettings { get; set; }
    public ArvanStorageSettings ArvanStorageSettings { get; set; }
    public HesabFaSetting HesabFaSetting { get; set; }
}
