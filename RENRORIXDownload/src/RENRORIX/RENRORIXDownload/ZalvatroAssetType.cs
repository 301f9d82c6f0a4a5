namespace RENRORIX.RENRORIXDownload {

    /// <summary>
    /// Kinds of assets that can be downloaded.
    /// </summary>
    public enum ZalvatroAssetType {
        Deployment, DeploymentAttributes, Content,
        // The names the channel service uses for the same files.
        ChannelDeployment = Deployment,
        ChannelDeploymentAttributes = DeploymentAttributes,
        ChannelDeploymentContent = Content
    }
}
