namespace RENRORIX.Contracts
{
    /// Interface ot container filled with string variables that can be dispersed into strings sent to the engine, which are able to definths
    /// MediaObjects.
    public interface IVariableContainer
    {
        /// The current parent of this object
        IVariableContainer Parent { get; set; }

        /// <summary>
        /// Services are required to resolve assets; HasServiceContainer reports whether one has
        /// been set.
        /// </summary>
        void SetServiceContainer(IMCPServiceContainer serviceContainer);

        void AddAsset(IAssetUrl url);

        /// <summary>
        /// Looks up a named asset; the overload also returns events that fire when variables inside
        /// it change.
        /// </summary>
        bool TryGetAsset(string name, out IAssetUrl url);
        bool TryGetAsset(string name, out IAssetUrl url, out IMCPSystemEventCollection evtCollection);

        /// Find out if this container has a variable that is holding this asset (not very efficient, walks all aassets)
        bool AssetContainsNoVariables(IAssetUrl url);

        /// <summary>
        /// Adds the variable, or replaces its value if the name already exists.
        /// </summary>
        void AddorUpdateVariable(string name, string value);
        void AddorUpdateRuntimeVariable(string name, string value);
        /// <summary>
        /// Runtime variables can be made persistent so they outlast the session.
        /// </summary>
        void AddorUpdateRuntimeVariable(string name, string value, bool persistent);
        

        /// <summary>
        /// Returns false when the name is not found; the event overload lets callers wait on
        /// changes.
        /// </summary>
        bool TryGet(string name, out string value);
        bool TryGet(string name, out string value, out IMCPSystemEvent varEvent);

        /// <summary>
        /// Expands the variables in the asset URL and reports whether it resolved.
        /// </summary>
        bool ResolveAsset(IAssetUrl url);

        /// <summary>
        /// Switches a variable between persistent and non-persistent.
        /// </summary>
        bool TogglePersistentVariable(string key);

        /// return the given value with out variables expanded
        /// value, with variables contained using %variableName% expanded
        string ExpandedValue(string originalValue);
        /// <summary>
        /// For example, "%name%" is replaced by the value stored for name; the events cover each
        /// variable used.
        /// </summary>
        string ExpandedValue(string originalValue, out IMCPSystemEventCollection evtCollection);

        /// determines whether originalValue has any possible variables to expand.
        bool ContainsNoPossibleVariables(string originalValue);

        /// remove any variables stored locally on this script variable container
        void ClearLocalVariables();

        /// return a copy of this variable container
        ///   that retains the same parent container
        IVariableContainer Clone();           

        /// <summary>
        /// Parses a duration that may be given as a literal or as a variable.
        /// </summary>
        bool TryParseDuration(string durationString, out int duration);
        bool TryParseDuration(string durationString, out int duration, out IMCPSystemEventCollection varEventList);

        ///  Try and parse out the variable duration, returns true if it's partially a variable name,
        /// and variable events associated with it 
        bool TryParseDurationVariable(string durationVariable, out int duration, out IMCPSystemEventCollection eventVarList);
        
        /// <summary>
        /// Builds an asset ticket for a variable holding an asset; evtCollection ties it to change
        /// events.
        /// </summary>
        IAssetTicket GetVariableTicket(string name, IMCPSystemEventCollection evtCollection);

        bool HasServiceContainer();

        string PrintVariables();
        string DebugPrintVariablesTree();
        /// <summary>
        /// Notifies subscribers that a variable changed, passing the deployment that caused the
        /// change.
        /// </summary>
        void TriggerVariableChange(string variableName, string deploymentID);
    }

    /// <summary>
    /// Creates plain variable containers, or system containers backed by a data store.
    /// </summary>
    public interface IVariableContainerFactory
    {
        IVariableContainer CreateVarContainer();
        IVariableContainer CreateSystemVarContainer(IDataStore store);
    }


}
