/*
 * Routes Entity Framework Core logging through an existing ILogger and, for each executed database
 * command, also prints a boxed report to the console. The provider hands out a CustomEfLogger per
 * category, and all of them share the injected logger. Each logger forwards every message at
 * Information or above unchanged. When the category is the database command category and the event
 * is CommandExecuted, it also parses the formatted message with regular expressions into the SQL
 * text and a name-to-value map of parameters. It then prints the message, the raw SQL, the
 * parameter list and a copy of the SQL with the values substituted in.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Valmedex.Corelib.Configurations;

public class CustomEfLoggerConfiguration : ILoggerProvider
{
    /// <summary>
    /// Shared by every logger this provider creates; the provider's Dispose leaves it untouched.
    /// </summary>
    private readonly ILogger _externalLogger;

    public CustomEfLoggerConfiguration(ILogger externalLogger)
    {
        // A null logger fails here, at construction, rather than on the first log call.
        _externalLogger = externalLogger ?? throw new ArgumentNullException(nameof(externalLogger));
    }

    public ILogger CreateLogger(string categoryName)
    {
        // Each call returns a new logger that holds only the category and the shared logger, so
        // repeated calls for the same category behave the same.
        return new CustomEfLogger(categoryName, _externalLogger);
    }

    public void Dispose()
    {
        // The provider holds no resources of its own, so disposal only suppresses finalization and
        // the shared external logger stays usable.
        GC.SuppressFinalize(this);
    }

    private class CustomEfLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly ILogger _externalLogger;

        /// <summary>
        /// Matches the formatted CommandExecuted text 'Executed DbCommand (…) [Parameters=[…],
        /// CommandType='…', CommandTimeout='…']' followed by the SQL. The params group is lazy and
        /// stops at the earliest ']' from which the rest of the pattern can still match. The
        /// CommandType/CommandTimeout part is optional. With Singleline, the sql group takes
        /// everything after the closing ']' and the whitespace that follows it, across lines.
        /// </summary>
        private static readonly Regex SqlCaptureRegex = new Regex(
            @"Executed DbCommand \([^)]+\) \[Parameters=\[(?<params>.*?)\](?:, CommandType='(?<type>[^']*)', CommandTimeout='(?<timeout>\d+)')?\]\s*(?<sql>[\s\S]*)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
        );

        private static readonly Regex ParameterRegex = new Regex(
            @"(?<name>@\w+)\s*=\s*(?:'(?<value>[^']*)'|(?<value>[^\s,']*))(?:\s*\((?:Type\s*=\s*)?\w+\s*=\s*\w+(?:,\s*(?:Size|Precision|Scale)\s*=\s*\d+)*\))?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled
        );

        public CustomEfLogger(string categoryName, ILogger externalLogger)
        {
            _categoryName = categoryName;
            _externalLogger = externalLogger;
        }

        public IDisposable BeginScope<TState>(TState state) => NullScope.Instance;
        /// <summary>
        /// Anything below Information, such as Debug or Trace, is dropped: it is neither forwarded
        /// nor reported.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // Every enabled message is forwarded first, so the external logger receives it whether
            // or not a console report follows.
            _externalLogger.Log(logLevel, eventId, state, exception, formatter);

            // Only executed-command events in the database command category get the console
            // report; all other categories and events end after forwarding.
            if (_categoryName == DbLoggerCategory.Database.Command.Name &&
                eventId.Id == RelationalEventId.CommandExecuted.Id)
            {
                // The report is parsed from the same formatted text the external logger received,
                // so extraction depends on EF Core's message layout.
                var originalMessage = formatter(state, exception);
                var logBuilder = new StringBuilder();

                logBuilder.AppendLine("╔═════════════════════════════════════════════════════════════════════════════╗");
                logBuilder.AppendLine("║                          EF Core Query Log                                ║");
                logBuilder.AppendLine("╠═════════════════════════════════════════════════════════════════════════════╣");
                // Local clock time when the report is built, not when the command ran.
                logBuilder.AppendLine($"║ Timestamp: {DateTime.Now:HH:mm:ss.fff}");
                logBuilder.AppendLine($"║ LogLevel:  {logLevel}");
                logBuilder.AppendLine($"║ Category:  {_categoryName}");
                logBuilder.AppendLine($"║ EventId:   {eventId.Id} ({eventId.Name ?? "N/A"})");
                logBuilder.AppendLine("╠╤════════════════════════════════════════════════════════════════════════════╣");
                logBuilder.AppendLine("║│ Original EF Core Message:");
                logBuilder.AppendLine("╠┼─────────────────────────────────────────────────────────────────────────────╣");
                // Splitting on Environment.NewLine lets each message line get the box prefix.
                originalMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList().ForEach(line => logBuilder.AppendLine("║│ " + line));
                logBuilder.AppendLine("╠╧════════════════════════════════════════════════════════════════════════════╣");

                // A message that can't be parsed yields empty SQL and an empty map rather than an
                // exception, so the report falls back to the 'not found' lines below.
                var (rawSql, parameters) = ExtractSqlAndParameters(originalMessage, eventId);

                if (!string.IsNullOrWhiteSpace(rawSql))
                {
                    logBuilder.AppendLine("║ Raw SQL Command (Copyable):");
                    logBuilder.AppendLine("╠═╦═════════════════════════════════════════════════════════════════════════╣");
                    logBuilder.AppendLine("║ │");
                    rawSql.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList().ForEach(line => logBuilder.AppendLine("║ │ " + line));
                    logBuilder.AppendLine("║ │");
                    logBuilder.AppendLine("╠═╩═════════════════════════════════════════════════════════════════════════╣");
                }
                else
                {
                    logBuilder.AppendLine("║ Raw SQL Command: Not found or extraction failed.");
                    logBuilder.AppendLine("╠═════════════════════════════════════════════════════════════════════════════╣");
                }

                if (parameters.Any())
                {
                    logBuilder.AppendLine("║ Parameters:");
                    logBuilder.AppendLine("╠╦══════════════════════════════════════════════════════════════════════════╣");
                    foreach (var paramPair in parameters)
                        logBuilder.AppendLine($"║║ {paramPair.Key}: '{paramPair.Value}'");
                    logBuilder.AppendLine("╠╩══════════════════════════════════════════════════════════════════════════╣");

                    // The interpolated copy needs both parameters and SQL; with parameters but no
                    // SQL, the box is just closed after the list.
                    if (!string.IsNullOrWhiteSpace(rawSql))
                    {
                        string interpolatedSql = InterpolateParametersIntoSql(rawSql, parameters);
                        logBuilder.AppendLine("║ Interpolated SQL (Copyable, for readability - review before execution):");
                        logBuilder.AppendLine("╠═╦═════════════════════════════════════════════════════════════════════════╣");
                        logBuilder.AppendLine("║ │");
                        interpolatedSql.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList().ForEach(line => logBuilder.AppendLine("║ │ " + line));
                        logBuilder.AppendLine("║ │");
                        logBuilder.AppendLine("╠═╩═════════════════════════════════════════════════════════════════════════╣");
                        logBuilder.AppendLine("║ WARNING: Parameter types are inferred. Date/binary/special types might not be perfectly represented.");
                        logBuilder.AppendLine("║          Always rely on parameterized queries for execution to prevent SQL injection.");
                        logBuilder.AppendLine("╚═════════════════════════════════════════════════════════════════════════════╝");
                    }
                    else
                    {
                        logBuilder.AppendLine("╚═════════════════════════════════════════════════════════════════════════════╝");
                    }
                }
                else
                {
                    logBuilder.AppendLine("║ Parameters: None found or extraction failed.");
                    logBuilder.AppendLine("╚═════════════════════════════════════════════════════════════════════════════╝");
                }

                // The report goes to the console, separately from the external logger, followed by
                // a blank line.
                Console.WriteLine(logBuilder.ToString());
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Returns the SQL text and a map from parameter name to value text. When the full pattern
        /// matches, both are filled. When only the fallback applies, the SQL is filled and the map
        /// stays empty. When neither applies, both stay empty.
        /// </summary>
        private (string SqlCommandText, Dictionary<string, string> Parameters) ExtractSqlAndParameters(string message, EventId eventId)
        {
            var parameters = new Dictionary<string, string>();
            string sqlCommandText = string.Empty;

            try
            {
                Match sqlMatch = SqlCaptureRegex.Match(message);
                if (sqlMatch.Success)
                {
                    sqlCommandText = sqlMatch.Groups["sql"].Value.Trim();
                    string parametersString = sqlMatch.Groups["params"].Value;

                    if (!string.IsNullOrWhiteSpace(parametersString))
                    {
                        var paramMatches = ParameterRegex.Matches(parametersString);
                        foreach (Match pMatch in paramMatches)
                        {
                            if (pMatch.Groups["name"].Success && pMatch.Groups["value"].Success)
                            {
                                string paramName = pMatch.Groups["name"].Value;
                                string paramValue = pMatch.Groups["value"].Value;
                                // A repeated name keeps the value of its last occurrence.
                                parameters[paramName] = paramValue;
                            }
                        }
                    }
                }
                else
                {
                    // Fallback when the full pattern fails: if some ']' is followed by a keyword
                    // such as SELECT and whitespace, the text after the message's last ']' is
                    // taken as the SQL.
                    if (Regex.Match(message, @"\]\s*(SELECT|UPDATE|INSERT|DELETE|CREATE|ALTER|DROP|EXEC|DECLARE)\s", RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
                    {
                        int lastBracket = message.LastIndexOf(']');
                        // At least one character must follow that ']' for there to be text to
                        // take.
                        if (lastBracket > -1 && lastBracket < message.Length - 1)
                        {
                            sqlCommandText = message.Substring(lastBracket + 1).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning with the full message and echoed to the
                // console, and whatever was gathered before the failure is still returned.
                _externalLogger.LogWarning(eventId, ex, $"Error extracting SQL and parameters from EF Core message. Original message: {message}");
                Console.WriteLine($"Error extracting SQL and parameters: {ex.Message}");
            }
            return (sqlCommandText, parameters);
        }

        /// <summary>
        /// Builds a copy of the SQL for display only, in which each parameter name is replaced by a
        /// literal built from its text value. Each value is classified in turn and then substituted
        /// wherever the name stands as a whole token.
        /// </summary>
        private string InterpolateParametersIntoSql(string sql, Dictionary<string, string> parameters)
        {
            string interpolatedSql = sql;

            // Longer names are handled first, e.g. @p10 before @p1.
            var sortedParameterNames = parameters.Keys.OrderByDescending(k => k.Length);

            foreach (var paramName in sortedParameterNames)
            {
                string valueString = parameters[paramName];
                string valueSqlRepresentation;

                // Only plain numbers count: text with thousands separators, a currency sign or
                // parentheses, such as "1,000", is quoted below like any other text.
                if (long.TryParse(valueString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _) ||
                    int.TryParse(valueString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _) ||
                    short.TryParse(valueString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _) ||
                    byte.TryParse(valueString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _))
                {
                    // Integer text such as 42 or -7 is written bare.
                    valueSqlRepresentation = valueString;
                }
                else if (decimal.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) ||
                         double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) ||
                         float.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                {
                    // Decimal or exponent text such as 3.5 or 1e3 is also written bare.
                    valueSqlRepresentation = valueString;
                }
                else if (bool.TryParse(valueString, out bool boolVal))
                {
                    // 'True' or 'false', in any letter case, becomes TRUE or FALSE.
                    valueSqlRepresentation = boolVal ? "TRUE" : "FALSE";
                }
                else if (DateTime.TryParse(valueString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var dtVal))
                {
                    // A value without an offset is read as UTC, and one with an offset is
                    // converted to UTC; it is then written quoted with milliseconds. So 10:00 at
                    // +02:00 prints as 08:00:00.000.
                    valueSqlRepresentation = $"'{dtVal:yyyy-MM-dd HH:mm:ss.fff}'";
                }
                else
                {
                    // The word null, in any letter case, becomes the bare keyword NULL.
                    if (valueString.Equals("null", StringComparison.OrdinalIgnoreCase) ||
                        (string.IsNullOrEmpty(valueString) && parameters.ContainsKey(paramName) && parameters[paramName] == null))
                    {
                        valueSqlRepresentation = "NULL";
                    }
                    else
                    {
                        // Anything else becomes a quoted string with each ' doubled; an empty
                        // value becomes ''.
                        valueSqlRepresentation = "'" + valueString.Replace("'", "''") + "'";
                    }
                }

                // The name must follow a non-word character or start the text, and must be
                // followed by a non-word character or the end. So @p1 does not match inside @p10
                // or @p1x.
                string pattern = $@"(?<=[^\w]){Regex.Escape(paramName)}(?=[^\w]|$)|(?<=^){Regex.Escape(paramName)}(?=[^\w]|$)";

                // The value is inserted as it is: a '$' in it is no substitution pattern.
                interpolatedSql = Regex.Replace(interpolatedSql, pattern, _ => valueSqlRepresentation);
                // If the text still begins with the name followed by a space, ')', ',' or ';', or
                // consists of the name alone, that leading occurrence is replaced as well.
                if (interpolatedSql.StartsWith(paramName + " ") || interpolatedSql.StartsWith(paramName + ")") || interpolatedSql.StartsWith(paramName + ",") || interpolatedSql.StartsWith(paramName + ";") || interpolatedSql == paramName)
                {
                    interpolatedSql = valueSqlRepresentation + interpolatedSql.Substring(paramName.Length);
                }
            }
            return interpolatedSql;
        }
    }

    /// <summary>
    /// A single shared do-nothing scope returned by BeginScope, so scopes opened around EF Core
    /// logging never reach the external logger.
    /// </summary>
    private sealed class NullScope : IDisposable
    {
        private NullScope() { }
        public void Dispose() { }
        public static NullScope Instance { get; } = new NullScope();
    }
}
