/*
 * Takes log messages with format arguments and discards them, doing nothing.
 */
namespace Common.Engine
{
    internal static class ResourceMessage
    {
        public static void Msg( string msg, params object[] args )
        {
        }
    }
}
