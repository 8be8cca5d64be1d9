using MassTransit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi;
using Valmedex.Corelib.Configurations;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Filters;
using Valmedex.Corelib.Helpers.Extensions;
using Valmedex.Corelib.Middlewares;
using Valmedex.Corelib.RateLimit.Extensions;
using Valmedex.Corelib.Scheduler;
using Valmedex.Corelib.Security;
using Valmedex.Corelib.Security.Extensions;
using Valmedex.Corelib.Settings;
using Valmedex.Corelib.Shared.Notifications.Extensions;
using Valmedex.Corelib.Swagger;
using Valmedex.Corelib.Tracing;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseValmedexSentry(builder.Configuration, builder.Environment);
builder.Host.ValmedexHostedService<Program>();

// [ModelStateValidator] answers invalid models itself, so the automatic 400 stays off.
builder.Services.AddControllers()
    .ConfigureApiBehaviorOptions(options => options.SuppressModelStateInvalidFilter = true);
builder.Services.AddCustomApiVersioning();
builder.Services.AddSwaggerGen(options =>
{
    options.SwaggerDoc("v1", new OpenApiInfo { Title = "Valmedex.Corelib.Example", Version = "v1" });
    options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
    {
        Type = SecuritySchemeType.Http,
        Scheme = "bearer",
        BearerFormat = "JWT"
    });
    options.OperationFilter<UnauthorizedResponsesOperationFilter>(true, "Bearer");
    options.OperationFilter<RemoveVersionParameters>();
    options.DocumentFilter<SetVersionInPaths>();
});
builder.Services.AddCustomUrlHelper();
builder.Services.AddCustomRedis(builder.Configuration.GetSection("Redis").Get<RedisSettings>()!);
builder.Services.AddRateLimiting(builder.Configuration);
builder.Services.AddJWTAutentication(builder.Configuration);
builder.Services.AddValmedexClientIp(builder.Configuration);
builder.Services.AddValmedexClientFingerprint(builder.Configuration);
builder.Services.AddValmedexInternalAccess(builder.Configuration);
builder.Services.AddValmedexLegacyHelpers(builder.Configuration);
builder.Services.AddNotifications(builder.Configuration);
builder.Services.AddMassTransit(bus => bus.UsingInMemory((context, cfg) => cfg.ConfigureEndpoints(context)));

var app = builder.Build();

app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
app.UseResponseTimeHandler();
app.UseSwagger();
app.UseAuthentication();
app.UseMiddleware<SentryUserMiddleware>();
app.UseAuthorization();
app.UseCustomHangfireDashboard();
app.MapControllers();

app.Run();

public partial class Program;
