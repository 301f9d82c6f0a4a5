namespace RENRORIX.Contracts.BaseClasses
{
    /// <summary>
    /// A script event: its name and the scope it is raised in.
    /// </summary>
    public class ScriptEventDataImpl : IScriptEventData
    {
        public ScopeType Scope { get; set; }
        public string Name { get; set; }

        public ScriptEventDataImpl(ScopeType scope)
        {
            Scope = scope;
        }
    }
}
