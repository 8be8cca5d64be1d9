/*
 * Registers JWT bearer authentication, built from the SecuritySettings configuration section, as
 * the default scheme for authenticating, challenging and everything else. Tokens must be signed
 * with SecretKey, may be encrypted with EncryptKey, and must carry the configured issuer, the
 * configured audience and an expiry. Unless the caller passes its own events, the token is read
 * from the Authorization header, an expired token gets a JSON 401 body, and any other failure
 * raises an AppException during the challenge. The session-management flag is also copied into a
 * static property that any code in the process can read.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Exceptions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Security;

public static class JwtConfiguration
{
    /// <summary>
    /// Stays false until AddJWTAutentication runs, and each later call overwrites it.
    /// </summary>
    public static bool SessionManagementIsEnabled { get; set; } = false;
    public static void AddJWTAutentication(this IServiceCollection services, IConfiguration configuration, JwtBearerEvents jwtBearerEvents = null)
    {
        // Binds the section so consumers of IOptions<SecuritySettings> can read it. The separate
        // Get below supplies the values needed right away to build the keys.
        services.Configure<SecuritySettings>(configuration.GetSection("SecuritySettings"));

        var configurationSection = configuration.GetSection("SecuritySettings");
        var securitySettings = configurationSection.Get<SecuritySettings>();

        // Requires SecuritySettings:Jwt with both SecretKey and EncryptKey present. If they are
        // missing, this line throws and no authentication is registered.
        var key = Encoding.UTF8.GetBytes(securitySettings.Jwt.SecretKey);
        var encryptKey = Encoding.UTF8.GetBytes(securitySettings.Jwt.EncryptKey);
        SessionManagementIsEnabled = securitySettings.Jwt.SessionManagementIsEnabled;

        services.AddAuthentication(option =>
        {
            option.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
            option.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
            option.DefaultScheme = JwtBearerDefaults.AuthenticationScheme;
        })
                    .AddJwtBearer(option =>
                    {
                        // A ClockSkew of zero rejects a token the moment its exp passes, instead
                        // of allowing the default five-minute tolerance. TokenDecryptionKey lets
                        // encrypted tokens be decrypted before they are validated.
                        TokenValidationParameters tokenValidationParameters = new()
                        {
                            ClockSkew = TimeSpan.Zero,
                            RequireSignedTokens = true,
                            ValidateIssuerSigningKey = true,
                            IssuerSigningKey = new SymmetricSecurityKey(key),
                            RequireExpirationTime = true,
                            ValidateLifetime = true,
                            ValidateAudience = true,
                            ValidAudience = securitySettings.Jwt.Audience,
                            ValidateIssuer = true,
                            ValidIssuer = securitySettings.Jwt.Issuer,
                            TokenDecryptionKey = new SymmetricSecurityKey(encryptKey),
                        };

                        option.RequireHttpsMetadata = false;
                        // Keeps the raw token in the authentication properties, where
                        // HttpContext.GetTokenAsync("access_token") can read it.
                        option.SaveToken = true;
                        option.TokenValidationParameters = tokenValidationParameters;

                        // A caller-supplied events object replaces all three handlers below, not
                        // just one of them.
                        option.Events = jwtBearerEvents ?? new JwtBearerEvents
                        {
                            OnMessageReceived = context =>
                            {
                                // Replace removes every "Bearer " occurrence and is
                                // case-sensitive. "Bearer abc" becomes "abc", but "bearer abc" is
                                // passed on unchanged.
                                if (context.Request.Headers.TryGetValue(Microsoft.Net.Http.Headers.HeaderNames.Authorization, out StringValues accessToken) && accessToken.Count > 0)
                                {
                                    // Read the token out of the Authorization header
                                    context.Token = accessToken.ToString().Replace("Bearer ", string.Empty);
                                }

                                return Task.CompletedTask;
                            },
                            OnAuthenticationFailed = context =>
                            {
                                // Only an expired token gets a body here. Other failures, such as
                                // a bad signature, go on to OnChallenge with AuthenticateFailure
                                // set.
                                if (context.Exception is SecurityTokenExpiredException)
                                {
                                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                                    context.Response.ContentType = "application/json";

                                    ApiResult apiResult = new(false, ApiResultStatusCode.UnAuthorized, ApiResultStatusCode.UnAuthorized.ToDisplay());

                                    return context.Response.WriteAsJsonAsync(apiResult);
                                }
                                return Task.CompletedTask;
                            },
                            OnChallenge = context =>
                            {
                                // An expired token has already been answered by OnAuthenticationFailed.
                                if (context.Response.HasStarted)
                                {
                                    // Stops the handler from adding its default 401 and
                                    // WWW-Authenticate header to a response that has already been
                                    // sent.
                                    context.HandleResponse();
                                    return Task.CompletedTask;
                                }

                                // When no token is sent, AuthenticateFailure is null and the
                                // default challenge runs. A token that failed for any reason other
                                // than expiry ends here with an AppException carrying 401.
                                if (context.AuthenticateFailure != null)
                                {
                                    throw new AppException(ApiResultStatusCode.UnAuthorized, "Unauthorized", statusCode: HttpStatusCode.Unauthorized);
                                }

                                return Task.CompletedTask;
                            }
                        };
                    });
    }
}
