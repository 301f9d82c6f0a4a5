namespace RENRORIX.Contracts
{
    /// <summary>
    /// Where an asset's storage keeps its content. Several names are used for one medium.
    /// </summary>
    public enum AssetStorageMedium
    {
        None = 0,

        // A file on this device; Path holds its location.
        File = 1,
        Disk = File,
        Filesystem = File,
        FilePath = File,
        FileMedium = File,
        FileUrl = File,
        Local = File,
        LocalFile = File,
        LocalFileSystem = File,
        LocalStorage = File,
        RedirectedPath = File,

        // Played from its address as it is (streamed, not downloaded); Path holds the address.
        Native = 2,
        Online = Native,
        Streamed = Native,
        RemoteFile = Native,
        RemoteFileSystem = Native,
        LocalUrl = Native,

        // Text held in memory; Data holds it.
        Memory = 3,
        Data = Memory,
        Network = Memory,
        Payload = Memory,
        StaticMedium = Memory,
        RedirectedData = Memory,
        Variable = Memory,

        // A content object; ObjectData holds it.
        ContentItemObject = 4,
        Object = ContentItemObject,
        ObjectData = ContentItemObject,
        ObjectMedium = ContentItemObject,
        DataModelObject = ContentItemObject,
        LayoutContent = ContentItemObject,

        // A content object serialized as XML; Data holds the XML.
        ContentPackageObject = 5,
        EventListContent = ContentPackageObject,

        // Live data gathered by a collector; ObjectData holds its event list.
        RemoteContent = 6,
        RedirectedObject = RemoteContent,

        ObjectStatusCode = 7,
        ContentUrl = 8,
        All = 9
    }
}
