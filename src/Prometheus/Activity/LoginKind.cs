/*
 * Enumerates four login kinds; with no explicit values they are numbered zero to three.
 */
namespace Prometheus.Activity
{
    public enum LoginKind
    {
        Facebook,
        Google,
        Apple,
        Twitter
    }
}
