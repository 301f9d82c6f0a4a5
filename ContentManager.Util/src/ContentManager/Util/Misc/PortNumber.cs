namespace ContentManager.Util.Misc
{
    /// <summary>
    /// Well-known TCP ports of the services a connection can be made to.
    /// </summary>
    public enum PortNumber
    {
        Ssh = 22,
        Smtp = 25
    }
}
