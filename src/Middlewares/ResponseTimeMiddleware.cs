/*
 * Times each request whose path does not start with a listed prefix, writes the elapsed
 * milliseconds into a response header just before the response starts, and publishes a call-log
 * message through the injected MassTransit publish endpoint. The request body is buffered and read
 * first, then rewound so later middleware still sees it whole. A request carrying a Fingerprint
 * header that fails the check throws before the rest of the pipeline runs. OPTIONS requests skip
 * both the check and the logging but are still passed on, and span events mark each stage.
 */
using MassTransit;
using OpenTelemetry.Trace;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;
using System.Security.Cryptography;
using System.Text;

namespace Valmedex.Corelib.Middlewares
{
    public class ResponseTimeMiddleware
    {
        private const string RESPONSE_HEADER_RESPONSE_TIME = "X-Response-Time-ms";
        private readonly RequestDelegate _next;

        public ResponseTimeMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// The last five characters must equal the first five lowercase hex digits of the MD5 of
        /// everything before them, compared case-insensitively; for "payloadABCDE" the hash is
        /// taken over "payload" and matched against "ABCDE".
        /// </summary>
        public bool ValidateFingerprint(string fingerprint)
        {
            // A value of exactly five characters would leave an empty payload, so five or fewer is
            // rejected.
            if (string.IsNullOrEmpty(fingerprint) || fingerprint.Length <= 5)
                return false;

            var md5HashToCheck = fingerprint[^5..];
            var stringToMatch = fingerprint[..^5];

            using var md5 = MD5.Create();
            var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(stringToMatch));

            var sb = new StringBuilder();
            foreach (var t in hashBytes)
            {
                sb.Append(t.ToString("x2"));
                // Each byte adds two hex digits, so the loop stops after three bytes (six digits)
                // and the slice below keeps five.
                if (sb.Length >= 5)
                    break;
            }

            return sb.ToString()[..5].Equals(md5HashToCheck, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The publish endpoint arrives as a per-request parameter, as the request pipeline
        /// resolves it for each call to this method.
        /// </summary>
        public async Task Invoke(HttpContext context, IPublishEndpoint publishEndpoint)
        {
            if (PathIsBlackListed(context.Request.Path.Value))
            {
                Tracer.CurrentSpan.AddEvent("start-next-one");
                await _next(context);
                Tracer.CurrentSpan.AddEvent("end-next-one");
            }
            else
            {
                var watch = new System.Diagnostics.Stopwatch();
                watch.Start();

                // buffer the underlying stream so we can rewind before / after delegating the request
                context.Request.EnableBuffering();

                // read request body stream so we can log it
                var body = string.Empty;
                // leaveOpen keeps the request body usable after the reader is disposed.
                using (var stream = new StreamReader(context.Request.Body, leaveOpen: true))
                {
                    stream.BaseStream.Seek(0, SeekOrigin.Begin);
                    body = await stream.ReadToEndAsync();
                    // Rewinding after the read hands the body to later middleware from its start.
                    stream.BaseStream.Seek(0, SeekOrigin.Begin);
                }

                var fingerprint = context.Request.Headers["Fingerprint"].FirstOrDefault();

                if (context.Request.Method != HttpMethod.Options.Method)
                {
                    if (fingerprint is not null && !ValidateFingerprint(fingerprint))
                    {
                        // probably forged request - drop it by throwing
                        throw new Exception();
                    }

                    Tracer.CurrentSpan.AddEvent("Start");

                    // ResponseTime can be aquired only at the last stage: when the response is sent
                    context.Response.OnStarting(async () =>
                    {
                        watch.Stop();
                        Tracer.CurrentSpan.AddEvent("start-inner");

                        var responseTime = watch.ElapsedMilliseconds;
                        context.Response.Headers[RESPONSE_HEADER_RESPONSE_TIME] = responseTime.ToString();
                        Tracer.CurrentSpan.AddEvent("mid-inner");

                        // IsAuthenticated is read through a null-forgiving Identity, so the user
                        // id is only taken for signed-in callers and is null otherwise.
                        var userCallLog = new UserCallLog
                        {
                            RequestDuration = responseTime,
                            UserId = context.User.Identity!.IsAuthenticated ? context.User.Identity.GetUserId() : null,
                            HttpMethod = context.Request.Method,
                            Querystring = context.Request.QueryString.Value,
                            // In the call log we strip the request body from all authentication
                            // related stuff, i.e.: login, profile, product purchase that contain
                            // passwords.
                            RequestBody = context.Request.Path.Value is { Length: > 7 } path
                                && path[7..].StartsWith("/account/", StringComparison.OrdinalIgnoreCase)
                                ? string.Empty
                                : body,
                            ResponseStatusCode = (short)context.Response.StatusCode,
                            Url = context.Request.Path,
                            Ip = context.Request.GetIpAddressString(),
                            IsRobot = IsRobot(context.Request.Headers.UserAgent!),
                            Fingerprint = fingerprint
                        };

                        Tracer.CurrentSpan.AddEvent("end-inner");
                        Tracer.CurrentSpan.AddEvent("rabbit-start");
                        await publishEndpoint.Publish<ISendUserCallLogRequest>(userCallLog);
                        Tracer.CurrentSpan.AddEvent("rabbit-end");
                    });

                    Tracer.CurrentSpan.AddEvent("end");
                }

                Tracer.CurrentSpan.AddEvent("start_next");
                await _next(context);
                Tracer.CurrentSpan.AddEvent("end_next");
            }
        }

        /// <summary>
        /// Matching is by case-insensitive prefix, so "/Swagger/index.html" and "/favicon.ico" both
        /// skip timing and logging.
        /// </summary>
        private static bool PathIsBlackListed(string inputPath)
        {
            Tracer.CurrentSpan.AddEvent("start_BlackList");
            for (var i = 0; i < _blackList.Length; i++)
            {
                if (inputPath.ToLowerInvariant().StartsWith(_blackList[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            Tracer.CurrentSpan.AddEvent("end_BlackList");
            return false;
        }

        private static bool IsRobot(string? userAgent)
        {
            // A missing user agent counts as not a robot; any agent containing "bot" in any case
            // counts as one.
            return userAgent?.ToLowerInvariant().Contains("bot") ?? false;
        }

        private static readonly string[] _blackList =
        [
            "/swagger",
            "/favicon",
            "/hangfire"
        ];
    }
}
