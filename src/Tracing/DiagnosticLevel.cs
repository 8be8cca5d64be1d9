/*
 * Five levels numbered 0 to 4, so comparing values puts Debug lowest and Fatal highest.
 */
namespace Valmedex.Corelib.Tracing;

public enum DiagnosticLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Fatal
}
