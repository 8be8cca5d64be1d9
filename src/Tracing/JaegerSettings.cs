/*
 * Host and port of the Jaeger agent.
 */
namespace Valmedex.Corelib.Tracing
{
    public class JaegerSettings
    {
        public string AgentHost { get; set; }
        public int AgentPort { get; set; }
    }
}
