/*
 * Provides a simple asset ticket whose storage holds a path, a string, an object or a status code,
 * together with the system event passed in for asset updates. The constructors choose the storage
 * medium, and the string overload places the value in Path or Data depending on that medium.
 * GeneralStorage.EqualStorage compares two storages field by field.
 */
namespace Common.DataManagement
{
    using RENRORIX.Contracts;
    using System;

    /// <summary>
    /// A general purpose ticket. Can get src from either URI or as a string path.
    /// </summary>
    public class GeneralTicket : IAssetTicket, IDisposable
    {
        protected IMCPSystemEvent _AssetUpdateEvent;
        public IMCPSystemEvent AssetUpdatEvent
        {
            get
            {
                return _AssetUpdateEvent;
            }
        }

        /// <summary>
        /// Creates empty storage for the given medium; the string overload chains here before it
        /// fills in Path or Data.
        /// </summary>
        public GeneralTicket(IMCPSystemEvent updateEvent, AssetStorageMedium medium = AssetStorageMedium.All)
        {
            _AssetUpdateEvent = updateEvent;
            _Storage = new GeneralStorage(medium);
        }

        /// <param name="data">The type of data depends on which storage medium you use. 
        /// For example, if you use a URL for storage, data should be the URL in string form.</param>
        public GeneralTicket(IMCPSystemEvent updateEvent, string data, AssetStorageMedium medium = AssetStorageMedium.All)
            : this(updateEvent, medium)
        {
            // File, local, content and unrecognized media keep the string as Path. Data, object,
            // status-code and All media keep it as Data, so with the default medium All the value
            // ends up in Data rather than Path.
            switch (medium)
            {
                case AssetStorageMedium.FileUrl: //Both are file based paths
                case AssetStorageMedium.LocalUrl:
                    _Storage.Path = data;
                    break;

                case AssetStorageMedium.Data://Data and object based
                case AssetStorageMedium.Object:
                case AssetStorageMedium.ObjectStatusCode:
                case AssetStorageMedium.All:
                    _Storage.Data = data;
                    break;

                // Content URLs keep the value as a path.
                case AssetStorageMedium.ContentUrl:
                    _Storage.Path = data;
                    break;

                default: //Soft fail default
                    _Storage.Path = data;
                    break;
            }
        }

        internal GeneralStorage _Storage;
        public IAssetStorage Storage
        {
            get
            {
                return _Storage;
            }
        }

        public bool IsObserverOnly { get; set; }
        public string OriginalUrl { get; }

        public bool IsAssetReleasedOnItemDestroy()
        {
            return false;
        }

        public void ItemReset()
        {
        }

        /// <summary>
        /// After disposal, Storage and AssetUpdatEvent both return null.
        /// </summary>
        public void Dispose()
        {
            _Storage = null;
            _AssetUpdateEvent = null;
        }
    }

    /// <summary>
    /// A plain property bag; the medium is fixed at construction, while every other field can be
    /// set freely by the ticket or by callers inside the assembly.
    /// </summary>
    internal class GeneralStorage : IAssetStorage
    {
        public AssetStorageMedium Medium { get; private set; }

        public String Path { get; set; }

        public Object ObjectData { get; set; }

        public int StatusCode { get; set; }

        public string Data { get; set; }

        public GeneralStorage(AssetStorageMedium mediumStorage = AssetStorageMedium.All)
        {
            Medium = mediumStorage;
        }

        /// <summary>
        /// Equal only when the other storage has the exact same runtime type and medium, Path and
        /// Data match ignoring case (two nulls count as equal), and ObjectData is the same
        /// reference. StatusCode is not compared.
        /// </summary>
        public bool EqualStorage(IAssetStorage other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != this.GetType())
            {
                return false;
            }

            if (this.Medium != other.Medium)
            {
                return false;
            }

            if (!String.Equals(this.Path, other.Path, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (!String.Equals(this.Data, other.Data, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (this.ObjectData != other.ObjectData)
            {
                return false;
            }
            return true;
        }

        public bool IsError()
        {
            return false;
        }
    }
}
