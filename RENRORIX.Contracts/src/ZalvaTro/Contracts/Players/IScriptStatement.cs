namespace ZalvaTro.Contracts.Players
{
    /// <summary>
    /// One parsed script statement: Target.Method(Args).
    /// </summary>
    public interface IScriptStatement
    {
        string Target { get; }
        string Method { get; }
        string[] Args { get; }

        /// <summary>
        /// Whether the statement calls the named method (ignoring case).
        /// </summary>
        bool MethodEquals(string method);
        bool ArgCountEquals(int count);
    }
}
