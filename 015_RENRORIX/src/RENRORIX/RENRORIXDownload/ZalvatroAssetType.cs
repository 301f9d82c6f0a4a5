namespace RENRORIX.RENRORIXDownload {

    /// <summary>
    /// Kinds of assets that can be downloaded.
    /// </summary>
    public enum ZalvatroAssetType {
        Deployment, DeploymentAttributes, Content
    }
}
