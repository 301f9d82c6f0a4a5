namespace RENRORIX.ScriptEngineLib
{
    /// <summary>
    /// Asset behaviour as carried in IAssetUrl.BehaviorInt, whose values are those of
    /// ContentManager.DataModel.DeploymentBehavior.
    /// </summary>
    public enum Behavior
    {
        /// <summary>
        /// DeploymentBehavior.DontDownload: on a Zalvatro deployment the asset is used where it is.
        /// </summary>
        LocalOnly = 12
    }
}
