/*
 * Holds the network settings of an IO event content item: bind interface, multicast address, port,
 * TTL and Lidgren message type. The constructor seeds the bind interface from the data store.
 * Initialize or Alter then walk a script attribute dictionary and hand each upper-cased key to
 * ParseAttribute. ParseAttribute parses the value, stores it and sets RecreateComponent when a
 * network setting changes, and passes keys it does not know to ParseCustomAttribute. Nothing in
 * this class sets RecreateComponent back to false.
 */
using AlvoNo;
using Lidgren.Network;
using RENRORIX.Contracts;
using System;
using System.Linq;
using System.Net;

namespace AlvoNo
{
    public abstract class IOEventProgressiveItem : AlvoNoContentItem
    {
        protected IPAddress _MulticastIPAddress = new IPAddress(0);
        public IPAddress MulticastIPAddress
        {
            get { return _MulticastIPAddress; }
            set { _MulticastIPAddress = value; }
        }

        public IPAddress NetworkInterface
        {
            get { return _NetworkInterface; }
            set { _NetworkInterface = value; }
        }

        protected IPAddress _NetworkInterface = new IPAddress(0);

        protected int _Port;
        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        protected uint _TTL = 1;
        public uint TTL
        {
            get { return _TTL; }
            set { _TTL = value; }
        }

        /// <summary>
        /// RawPacket stays the message type unless a MESSAGETYPE attribute selects another one.
        /// </summary>
        protected NetIncomingMessageType _MessageType = NetIncomingMessageType.RawPacket;
        public NetIncomingMessageType MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }

        /// <summary>
        /// ParseAttribute sets this to true when a network setting changes, and once set it stays
        /// true as far as this class is concerned.
        /// </summary>
        protected bool _RecreateComponent;
        public bool RecreateComponent
        {
            get { return _RecreateComponent; }
            set { _RecreateComponent = value; }
        }

        /// <summary>
        /// The data store's bind adapter is read here, before any script attributes, so a
        /// NETWORKINTERFACE attribute parsed later takes precedence over it.
        /// </summary>
        public IOEventProgressiveItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent, RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            ContentItemCategory = ContentItemCategories.IOEVENT_ContentItem;
            GetConfigurationSettings();
        }
        
        private void GetConfigurationSettings()
        {
            var store = RENRORIXGameEngine.RENRORIXLocalServiceProvider.GetService(typeof(RENRORIX.Contracts.IDataStore)) as RENRORIX.Contracts.IDataStore;
            RENRORIX.Contracts.IDSItem item;
            var networkInterfaceString = string.Empty;
            if (store.GetItem("NetworkBindAdapter", out item, false))
                networkInterfaceString = item.Payload as string;

            IPAddress networkAddress = new IPAddress(0);
            if (!String.IsNullOrEmpty(networkInterfaceString))
            {
                if (IPAddress.TryParse(networkInterfaceString, out networkAddress))
                {
                    if (NetworkInterface.ToString() != networkAddress.ToString())
                    {
                        NetworkInterface = networkAddress;
                    }
                }
            }
            else
                NetworkInterface = networkAddress;
        }

        /// <summary>
        /// Runs ParseAttribute on each attribute and stops at the first ParseError. Each result
        /// overwrites the previous one, so the status returned is that of the last attribute
        /// parsed, or ParseError, or NotFound for an empty list. The ParseAttribute calls sit
        /// between ResetSortedAttributes and ProcessSortedAttributes, which bracket the pass.
        /// </summary>
        public override ParseAttributeStatus Initialize(System.Collections.Concurrent.ConcurrentDictionary<string, RENRORIX.Contracts.IScriptAttribute> attributelist)
        {
            ParseAttributeStatus nStatus = ParseAttributeStatus.NotFound;
            ResetSortedAttributes();

            if (attributelist.Count > 0)
            {
                for (int i = 0; i < attributelist.Count && nStatus != ParseAttributeStatus.ParseError; i++)
                {
                    IScriptAttribute attribute = attributelist.ElementAt(i).Value;
                    nStatus = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), attribute);
                }
            }

            // An item given no NAME attribute gets a new GUID string as its name, so it has a name
            // once Initialize returns.
            if (string.IsNullOrEmpty(_Name))
            {
                _Name = System.Guid.NewGuid().ToString();
            }

            ProcessSortedAttributes();

            return nStatus;
        }

        /// <summary>
        /// Works like Initialize with three differences: NAME keys are skipped so the name set
        /// earlier is kept, the status starts at NotAltered, and no GUID name is assigned. A list
        /// holding only NAME therefore returns NotAltered.
        /// </summary>
        public override ParseAttributeStatus Alter(System.Collections.Concurrent.ConcurrentDictionary<string, RENRORIX.Contracts.IScriptAttribute> attributelist)
        {
            ParseAttributeStatus nStatus = ParseAttributeStatus.NotAltered;
            ResetSortedAttributes();

            for (int i = 0; i < attributelist.Count && nStatus != ParseAttributeStatus.ParseError; i++)
            {
                IScriptAttribute attribute = attributelist.ElementAt(i).Value;
                // As in Initialize, keys are upper-cased to match the upper-case case labels.
                string key = attributelist.ElementAt(i).Key.ToUpper();

                if (key != "NAME")
                {
                    nStatus = ParseAttribute(key, attribute);
                }
            }

            ProcessSortedAttributes();

            return nStatus;
        }

        /// <summary>
        /// Expects the name to be upper-cased already. The status starts at ParseError, so a value
        /// that no branch accepts reports ParseError and stops the Initialize or Alter loop. PARENT
        /// and TYPE are accepted without storing anything here.
        /// </summary>
        public override ParseAttributeStatus ParseAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus nStatus = ParseAttributeStatus.ParseError;

            switch (name)
            {
                case "PARENT":
                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                    break;
                case "TYPE":
                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                    break;
                case "NAME":
                    // The name is stored upper-cased, so "Feed1" becomes "FEED1".
                    Name = attribute.Value.ToUpper();
                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                    break;
                case "NETWORKINTERFACE":
                    IPAddress networkInterfaceAddress = new IPAddress(0);
                    if (IPAddress.TryParse(attribute.Value, out networkInterfaceAddress))
                    {
                        if (NetworkInterface.ToString() != networkInterfaceAddress.ToString())
                        {
                            NetworkInterface = networkInterfaceAddress;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    else if (attribute.Value.ToUpper() == "ANY")
                    {
                        networkInterfaceAddress = new IPAddress(0);
                        if (NetworkInterface.ToString() != networkInterfaceAddress.ToString())
                        {
                            NetworkInterface = networkInterfaceAddress;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    else if (attribute.Value.ToUpper() == "LOCALHOST")
                    {
                        networkInterfaceAddress = new IPAddress(new byte[4] { 127, 0, 0, 1 });
                        if (NetworkInterface.ToString() != networkInterfaceAddress.ToString())
                        {
                            NetworkInterface = networkInterfaceAddress;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    break;
                case "MULTICASTIPADDRESS":
                    IPAddress address;
                    // Unlike the other settings, a parsed multicast address always flags
                    // recreation, even when it equals the current one.
                    if (IPAddress.TryParse(attribute.Value, out address))
                    {
                        MulticastIPAddress = address;
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                        RecreateComponent = true;
                    }
                    break;
                case "PORT":
                    int port;
                    // Only a change of port flags recreation; text that is not an Int32, such as
                    // "80a", leaves ParseError.
                    if (Int32.TryParse(attribute.Value, out port))
                    {
                        if (Port != port)
                        {
                            Port = port;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    break;
                case "TTL":
                    uint ttl;
                    // UInt32 parsing rejects a negative TTL such as "-1", which then reports
                    // ParseError.
                    if (UInt32.TryParse(attribute.Value, out ttl))
                    {
                        if (TTL != ttl)
                        {
                            TTL = ttl;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    break;
                case "MESSAGETYPE":
                    uint messageType;
                    // Numeric text is cast straight to NetIncomingMessageType, and only a
                    // different number flags recreation.
                    if (UInt32.TryParse(attribute.Value, out messageType))
                    {
                        if ((uint)MessageType != messageType)
                        {
                            NetIncomingMessageType nmt = (NetIncomingMessageType)messageType;
                            MessageType = nmt;
                            RecreateComponent = true;
                        }
                        nStatus = ParseAttributeStatus.AlteredORInitialized;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // Text names match case-sensitively, so "rawpacket" does not select
                            // RawPacket.
                            switch (attribute.Value)
                            {
                                case "RAWPACKET":
                                    MessageType = NetIncomingMessageType.RawPacket;
                                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                                    RecreateComponent = true;
                                    break;
                                case "UNCONNECTEDDATA":
                                    MessageType = NetIncomingMessageType.UnconnectedData;
                                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                                    RecreateComponent = true;
                                    break;
                                case "DATA":
                                    MessageType = NetIncomingMessageType.Data;
                                    nStatus = ParseAttributeStatus.AlteredORInitialized;
                                    RecreateComponent = true;
                                    break;
                            }
                            RecreateComponent = true;
                            nStatus = ParseAttributeStatus.AlteredORInitialized;
                        }
                    }
                    break;
                default:
                    // Keys not handled here go to ParseCustomAttribute, and its status is
                    // returned.
                    nStatus = ParseCustomAttribute(name, attribute);
                    break;
            }

            return nStatus;
        }
    }
}
