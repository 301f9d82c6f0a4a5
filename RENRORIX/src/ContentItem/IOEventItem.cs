/*
 * Serves as the base for content items that exchange messages over the network through Lidgren. It
 * holds a multicast address, a bind interface, a port, a TTL, a message type and encryption
 * settings, and turns script attributes into those values. The constructor first loads the
 * encryption settings and the bind address from AppMain.SystemConfigInfo. Initialize and Alter
 * then pass each script attribute to ParseAttribute, which sets the matching value and raises
 * _RecreateComponent when a network or encryption setting changes. Names it does not know go to
 * the derived class's ParseCustomAttribute. Setting the EncryptionKey or EncryptionAlgorithmString
 * property rebuilds the INetEncryption object from both values.
 */
using System;
using System.Collections.Concurrent;
using RENRORIX.Contracts;
using System.Net;
using System.Linq;
using Easy.Logger;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// This base class is used to define events that can create a content_director_message
    /// using a backdoor where we can manipulate the message events outside the frame rate.
    /// </summary>
    public abstract class IOEventItem : ContentItem
    {
        /// <summary>
        /// The multicast groups ip address
        /// </summary>
        protected IPAddress _MulticastIPAddress = new IPAddress(0);
        /// <summary>
        /// Network Interface
        /// </summary>
        protected IPAddress _NetworkInterface = new IPAddress(0);
        /// <summary>
        /// The name of our event
        /// </summary>
        protected string _EventName = String.Empty;

        /// <summary>
        /// The port for the network object
        /// </summary>
        protected Int32 _Port;

        /// <summary>
        /// The ttl for the network object
        /// </summary>
        protected uint _TTL = 1;

        /// <summary>
        /// This flag if set will recreate the class due to a parameter change
        /// </summary>
        protected bool _RecreateComponent;

        /// <summary>
        /// Encryption Key value
        /// </summary>
        protected string _EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Algorithm to encrypt with
        /// </summary>
        protected string _EncryptionAlgorithmString = "AES";

        /// <summary>
        /// What encryption algorithm to use
        /// </summary>
        protected Lidgren.Network.INetEncryption _EncryptionAlgorithm = new Lidgren.Network.NetAESEncryption("ENCRYPTION_KEY_PLACEHOLDER");

        /// <summary>
        /// Indicator if we are using encryption
        /// </summary>
        protected bool _UseEncryption;

        /// <summary>
        /// The message type
        /// </summary>
        protected Lidgren.Network.NetIncomingMessageType _MessageType;

        /// <summary>
        /// The delegate for resolving ip addresses
        /// </summary>
        /// <param name="resolvedURL">resolved</param>
        public delegate void ResolveIPAddressDelegate(IPAddress resolvedURL);

        /// <summary>
        /// The multicast ip address
        /// </summary>
        public IPAddress MulticastIPAddress
        {
            // Setting the property does not raise _RecreateComponent; only the MULTICASTIPADDRESS
            // attribute does that.
            get { return _MulticastIPAddress; }
            set { _MulticastIPAddress = value; }
        }

        /// <summary>
        /// The IP Address of the network to listen on
        /// </summary>
        public IPAddress NetworkInterface
        {
            get { return _NetworkInterface; }
            set { _NetworkInterface = value; }
        }

        /// <summary>
        /// The event name
        /// </summary>
        public string EventName
        {
            get { return _EventName; }
            set { _EventName = value; }
        }

        /// <summary>
        /// The port for the network object
        /// </summary>
        public Int32 Port
        {
            // The setter stores any value without a range check; ParseAttribute compares with the
            // old port before setting it, so an unchanged port does not request a rebuild.
            get { return _Port; }
            set
            {
                _Port = value;
            }
        }

        /// <summary>
        /// The time to live on a multicast packet. 0-255.  In most routers, 0 is local host, 1 is same subnet, and all others are off of the subnet
        /// </summary>
        public uint TTL
        {
            // Stored as given; values above 255 are not clamped here.
            get { return _TTL; }
            set { _TTL = value; }
        }

        /// <summary>
        /// On the component being changed, recreate.
        /// </summary>
        public bool RecreateComponent
        {
            // ParseAttribute sets this to true on network or encryption changes; nothing in this
            // class sets it back to false.
            get { return _RecreateComponent; }
            set { _RecreateComponent = value; }
        }

        /// <summary>
        /// The encryption key value
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                // Throws NullReferenceException if the key was set to null.
                return _EncryptionKey.ToString();
            }
            set
            {
                // The key is stored first so that the rebuilt algorithm is built with the new key.
                _EncryptionKey = value;
                // Now recreate the encryption algorithm
                ParseEncryptionAlgorithmType();
            }
        }

        /// <summary>
        /// The string for the encryption algorithm
        /// </summary>
        public string EncryptionAlgorithmString
        {
            get
            {
                return _EncryptionAlgorithmString;
            }
            set
            {
                _EncryptionAlgorithmString = value;
                // Rebuilds the algorithm with the current key; a name the parser does not know
                // produces AES.
                ParseEncryptionAlgorithmType();
            }
        }

        /// <summary>
        /// The encryption algorithm to use
        /// </summary>
        public Lidgren.Network.INetEncryption EncryptionAlgorithm
        {
            get
            {
                return _EncryptionAlgorithm;
            }
            set
            {
                // Replaces the algorithm directly without changing the key or the name. The next
                // change to either of them overwrites this object.
                _EncryptionAlgorithm = value;

            }
        }

        /// <summary>
        /// Indicator if we are using encryption
        /// </summary>
        public bool UseEncryption
        {
            get
            {
                return _UseEncryption;
            }
            set
            {
                // Only the flag changes; the algorithm object is left as it is.
                _UseEncryption = value;
            }
        }

        /// <summary>
        /// Limit the message to a specific type
        /// </summary>
        public Lidgren.Network.NetIncomingMessageType MessageType
        {
            get
            {
                return _MessageType;
            }
            set
            {
                _MessageType = value;
            }
        }

        /// <summary>
        /// Base Constructor
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <param name="parent"></param>
        /// <param name="notify"></param>
        /// <param name="mgr"></param>
        public IOEventItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr) :
            base(gameScreen, parent, notify, mgr)
        {
            // The category is set before the configuration is read, and both happen before any
            // script attribute is parsed, so script values override the configured ones.
            ContentItemCategory = ContentItemCategories.IOEVENT_ContentItem;
            GetConfigurationSettings();
        }

        /// <summary>
        /// Grab some configurations settings being set
        /// </summary>
        private void GetConfigurationSettings()
        {
            // Copied from the configuration whether it is true or false.
            _UseEncryption = AppMain.SystemConfigInfo.UseEncryption;
            if (!String.IsNullOrEmpty(AppMain.SystemConfigInfo.EncryptionAlgorithm))
            {
                EncryptionAlgorithmString = AppMain.SystemConfigInfo.EncryptionAlgorithm;
            }

            if (!String.IsNullOrEmpty(AppMain.SystemConfigInfo.EncryptionKey))
            {
                EncryptionKey = AppMain.SystemConfigInfo.EncryptionKey;
            }

            // Runs even when neither configuration value is set, and then builds AES with the
            // default key.
            ParseEncryptionAlgorithmType();
            if (!String.IsNullOrEmpty(AppMain.SystemConfigInfo.NetworkBindAddress))
            {
                IPAddress tempIPAddress = new IPAddress(0);
                // A bind address that does not parse is ignored, so the interface stays 0.0.0.0.
                if (IPAddress.TryParse(AppMain.SystemConfigInfo.NetworkBindAddress, out tempIPAddress))
                {
                    // Addresses are compared by their string form. No rebuild is requested here
                    // because no network object exists yet.
                    if (NetworkInterface.ToString() != tempIPAddress.ToString())
                    {
                        NetworkInterface = tempIPAddress;
                    }
                }
            }
        }

        /// <summary>
        /// Parse the encryption
        /// </summary>
        private void ParseEncryptionAlgorithmType()
        {
            // A null or empty name leaves the current algorithm untouched.
            if (!String.IsNullOrEmpty(_EncryptionAlgorithmString))
            {
                // Matched after upper-casing, so "aes", "Aes" and "AES" all select AES.
                switch (_EncryptionAlgorithmString.ToUpper())
                {
                    case "XTEA":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetXtea(_EncryptionKey);
                            break;
                        }
                    case "AES":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetAESEncryption(_EncryptionKey);
                            break;
                        }
                    case "DES":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetDESEncryption(_EncryptionKey);
                            break;
                        }
                    case "TRIPLEDES":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetTripleDESEncryption(_EncryptionKey);
                            break;
                        }
                    case "RC2":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetRC2Encryption(_EncryptionKey);
                            break;
                        }
                    case "XOR":
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetXorEncryption(_EncryptionKey);
                            break;
                        }
                    // Any other name, for example "BLOWFISH", falls back to AES.
                    default:
                        {
                            EncryptionAlgorithm = new Lidgren.Network.NetAESEncryption(_EncryptionKey);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Initialize, only called on new content
        /// </summary>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // An empty attribute list returns NOT_FOUND.
            ParseAttributeStatus status = ParseAttributeStatus.NOT_FOUND;
            // The attribute loop runs between the base class's ResetSortedAttributes and
            // ProcessSortedAttributes calls, and Alter keeps the same order.
            ResetSortedAttributes();
            // The loop stops at the first FAILED. The returned status is that of the last
            // attribute parsed, not a summary of all of them. Attributes come in the dictionary's
            // enumeration order, which is not insertion order.
            for (Int32 i = 0; i < attributelist.Count && status != ParseAttributeStatus.FAILED; i++)
            {
                IScriptAttribute value = attributelist.ElementAt(i).Value;
                // Keys are upper-cased so they match the upper-case case labels in ParseAttribute
                // and ParseCustomAttribute.
                status = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), value);
            }

            // if no name then give it one! :)
            if (String.IsNullOrEmpty(_Name))
            {
                // Without a NAME attribute the item gets a GUID string. Unlike names set by
                // ParseAttribute, this one is not upper-cased.
                _Name = Guid.NewGuid().ToString();
            }

            ProcessSortedAttributes();
            return status;
        }

        /// <summary>
        /// Alter, handles some on the fly updates without causing problems.  Instantiate once
        /// only call when needed.
        /// </summary>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // An empty list returns ALTERED rather than NOT_FOUND.
            ParseAttributeStatus status = ParseAttributeStatus.ALTERED;
            ResetSortedAttributes();
            for (Int32 i = 0; i < attributelist.Count && status != ParseAttributeStatus.FAILED; i++)
            {
                IScriptAttribute value = attributelist.ElementAt(i).Value;
                string name = attributelist.ElementAt(i).Key.ToUpper();
                // NAME is skipped, so Alter cannot rename an existing item.
                if (name != "NAME")
                {
                    status = ParseAttribute(name, value);
                }
            }

            ProcessSortedAttributes();
            return status;
        }

        /// <summary>
        /// Parse the attribute for the base item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public override ParseAttributeStatus ParseAttribute(string name, IScriptAttribute attribute)
        {
            // Starts at FAILED, so a known attribute whose value does not parse returns FAILED,
            // and Initialize or Alter then stops parsing.
            ParseAttributeStatus status = ParseAttributeStatus.FAILED;
            switch (name)
            {
                // PARENT and TYPE are accepted here but change nothing in this class.
                case "PARENT":
                    status = ParseAttributeStatus.COMPLETED;
                    break;
                case "TYPE":
                    status = ParseAttributeStatus.COMPLETED;
                    break;
                case "NAME":
                    {
                        // Names are stored upper-cased, so "Sender1" becomes "SENDER1".
                        Name = attribute.Value.ToUpper();
                        status = ParseAttributeStatus.COMPLETED;
                        break;
                    }
                case "EVENTNAME":
                    {
                        // An empty event name returns FAILED and keeps the previous name.
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            _EventName = attribute.Value;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                // Accepts an IP literal, "ANY" or "LOCALHOST" in any case; any other text returns
                // FAILED. A rebuild is requested only when the string form differs from the
                // current interface.
                case "NETWORKINTERFACE":
                    {
                        IPAddress tempIpAddress = new IPAddress(0);
                        // IPAddress.TryParse accepts IPv6 literals as well as IPv4.
                        if (IPAddress.TryParse(attribute.Value, out tempIpAddress))
                        {
                            if (NetworkInterface.ToString() != tempIpAddress.ToString())
                            {
                                NetworkInterface = tempIpAddress;
                                _RecreateComponent = true;
                            }
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        else
                        {
                            if (attribute.Value.ToUpper() == "ANY")
                            {
                                tempIpAddress = new IPAddress(0);
                                if (tempIpAddress.ToString() != NetworkInterface.ToString())
                                {
                                    NetworkInterface = tempIpAddress;
                                    _RecreateComponent = true;
                                }
                                status = ParseAttributeStatus.COMPLETED;
                            }
                            else
                            {
                                if (attribute.Value.ToUpper() == "LOCALHOST")
                                {
                                    // "LOCALHOST" selects 127.0.0.1.
                                    tempIpAddress = new IPAddress(new byte[] { 127, 0, 0, 1 });
                                    if (tempIpAddress.ToString() != NetworkInterface.ToString())
                                    {
                                        NetworkInterface = tempIpAddress;
                                        _RecreateComponent = true;
                                    }
                                    status = ParseAttributeStatus.COMPLETED;
                                }
                            }
                        }
                        break;
                    }
                case "MULTICASTIPADDRESS":
                    {
                        IPAddress ip;
                        // Unlike PORT and TTL, this requests a rebuild even when the address is
                        // unchanged.
                        if (IPAddress.TryParse(attribute.Value, out ip))
                        {
                            MulticastIPAddress = ip;
                            status = ParseAttributeStatus.COMPLETED;
                            _RecreateComponent = true;
                        }
                        break;
                    }
                case "LOGCONTENTPLAY":
                    {
                        bool result = false;
                        if (bool.TryParse(attribute.Value, out result))
                        {
                            _LogContentPlay = result;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "PORT":
                    {
                        Int32 port;
                        if (Int32.TryParse(attribute.Value, out port))
                        {
                            // Parsing PORT "5000" twice requests a rebuild only the first time.
                            if (Port != port)
                            {
                                Port = port;
                                _RecreateComponent = true;
                            }
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "TTL":
                    {
                        uint ttl;
                        // Negative or non-numeric text fails uint.TryParse, so "-1" returns
                        // FAILED.
                        if (uint.TryParse(attribute.Value, out ttl))
                        {
                            if (TTL != ttl)
                            {
                                TTL = ttl;
                                _RecreateComponent = true;
                            }
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "ENCRYPTIONKEY":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // Goes through the property so the algorithm is rebuilt; a rebuild is
                            // requested even when the key is the same.
                            EncryptionKey = attribute.Value;
                            _RecreateComponent = true;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "ENCRYPTIONALGORITHM":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // Goes through the property, which rebuilds the algorithm with the
                            // current key.
                            EncryptionAlgorithmString = attribute.Value;
                            _RecreateComponent = true;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "USEENCRYPTION":
                    {
                        bool result = false;
                        if (bool.TryParse(attribute.Value, out result))
                        {
                            // A rebuild is requested even when the flag keeps its value.
                            UseEncryption = result;
                            _RecreateComponent = true;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                case "MESSAGETYPE":
                    {
                        uint newMessageType;
                        // A numeric value is cast straight to NetIncomingMessageType, and a
                        // rebuild is requested only when it differs from the current type.
                        if (uint.TryParse(attribute.Value, out newMessageType))
                        {
                            if ((uint)MessageType != newMessageType)
                            {
                                Lidgren.Network.NetIncomingMessageType type = (Lidgren.Network.NetIncomingMessageType)newMessageType;
                                MessageType = type;
                                _RecreateComponent = true;
                            }
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(attribute.Value))
                            {
                                // Named values are matched case-sensitively, so only these
                                // upper-case spellings select a message type.
                                switch (attribute.Value)
                                {
                                    case "RAWPACKET":
                                        {
                                            MessageType = Lidgren.Network.NetIncomingMessageType.RawPacket;
                                            status = ParseAttributeStatus.COMPLETED;
                                            _RecreateComponent = true;
                                            break;
                                        }
                                    case "UNCONNECTEDDATA":
                                        {
                                            MessageType = Lidgren.Network.NetIncomingMessageType.UnconnectedData;
                                            status = ParseAttributeStatus.COMPLETED;
                                            _RecreateComponent = true;
                                            break;
                                        }
                                    case "DATA":
                                        {
                                            MessageType = Lidgren.Network.NetIncomingMessageType.Data;
                                            status = ParseAttributeStatus.COMPLETED;
                                            _RecreateComponent = true;
                                            break;
                                        }

                                }
                                _RecreateComponent = true;
                                status = ParseAttributeStatus.COMPLETED;
                            }
                        }
                        break;
                    }
                default:
                    {
                        // The derived class's ParseCustomAttribute handles any other name, and its
                        // result becomes the returned status.
                        status = ParseCustomAttribute(name, attribute);
                        break;
                    }
            }

            return status;
        }

        /// <summary>
        /// initialize the operation label sets
        /// </summary>
        public override void InitializeLabelSet()
        {

        }

        /// <summary>
        /// Handle the label set changes
        /// </summary>
        /// <param name="fullName">the full name of the updated label set</param>
        public override void HandleLabelSetChanges(string fullName)
        {

        }
    }
}
