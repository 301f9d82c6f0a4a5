/*
 * Models a player computer as a channel under a location, holding its network name, display
 * settings, remote-control flag, login user, an encrypted password and a table of RS-232 commands.
 * Its editable settings record edits through ProcessChange, ProcessDictionaryChange or
 * MarkChanged, while the serialization-only properties and Location write their fields directly.
 * The RS-232 table is exposed three ways: as a dictionary, as a JSON string and as a key/value
 * string array for XML. Connection properties are resolved by walking from the machine up through
 * its Location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using static global::Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    public class Machine : Channel
    {
        /// <summary>
        /// Holds two directory separators, the leading pair of a network path on Windows, which
        /// GetComputerName strips.
        /// </summary>
        public static string ComputerPrefix = "" + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar;

        public Machine()
            : base("Computer", MachineDeploymentType.Local)
        {
        }

        /// <summary>
        /// Builds a machine from any channel by working on a clone of it. A Machine clone is copied
        /// in full through Assign. Any other channel gets only the base channel fields, and its
        /// parent becomes this machine's Location only when that parent is a Location.
        /// </summary>
        public Machine(Channel channel)
        {
            var dest = channel.Clone();
            var mach = dest as Machine;
            if (mach != null)
            {
                Assign(dest);
            }
            else
            {
                base.Assign(dest);
                var loc = channel.Parent as Location;
                if(loc != null)
                {
                    Location = loc;
                }
            }
        }

        // Protected fields
        private string _computerName = string.Empty;
        private uint _displayId;
        private string _extendedProperties;
        private string _userName;
        private bool _controllable = true;
        private string _displayPort = string.Empty;
        private const string NameTemplate = "Content Player";
        private const string EncrypterPass = "<encryption-passphrase>";
        private Location _location;


        /// <summary>
        /// A null template falls back to the default "Content Player" name, because passing an
        /// explicit null bypasses the optional default.
        /// </summary>
        public override void Initialize(string nameTemplate = NameTemplate)
        {
            if (nameTemplate == null)
            {
                nameTemplate = NameTemplate;
            }
            Name = nameTemplate;
        }

        /// <summary>
        /// These overrides only add ExternalProperty metadata, and the values stay stored in
        /// Channel.
        /// </summary>
        [ExternalProperty("property_syncType", true, false, 150, "synchronization")]
        public override string SyncTypeExpr
        {
            get { return base.SyncTypeExpr; }
            set { base.SyncTypeExpr = value; }
        }

        [ExternalProperty("property_multicastIp", true, false, 151, "synchronization")]
        public override string MulticastIPAddressExpr
        {
            get { return base.MulticastIPAddressExpr; }
            set { base.MulticastIPAddressExpr = value; }
        }

        [ExternalProperty("property_multicastPort", true, false, 152, "synchronization")]
        public override string MulticastPortExpr
        {
            get { return base.MulticastPortExpr; }
            set { base.MulticastPortExpr = value; }
        }

        [ExternalProperty("property_connectionDeploymentId")]
        public override string DeploymentId
        {
            get { return base.DeploymentId; }
            set { base.DeploymentId = value; }
        }

        public static Machine PreviewMachine()
        {
            return new Machine();
        }

        /// <summary>
        /// Keys are matched with Event.Comparer, which decides what counts as a duplicate key.
        /// </summary>
        private IDictionary<string, string> _rs232Commands = new Dictionary<string, string>(Event.Comparer);

        [XmlIgnore]
        public virtual IDictionary<string, string> Rs232Commands
        {
            get { return _rs232Commands; }
            set { ProcessDictionaryChange(_rs232Commands, value, "RS-232 Commands"); }
        }

        /// <summary>
        /// Gives the JSON form used for database storage. The setter hands the existing dictionary
        /// to the deserializer instead of assigning a new one, and it bypasses
        /// ProcessDictionaryChange.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableRs232Commands
        {
            get
            {
                return JsonDictionarySerializer.Serialize(_rs232Commands);
            }
            set
            {
                JsonDictionarySerializer.Deserialize(value, _rs232Commands);
            }
        }

        [XmlArray("Rs232Commands")]
        public virtual string[][] SerializedRs232Commands
        {
            get
            {
                // Each entry becomes a two-element array, so a table mapping key "a" to "b"
                // serializes as [["a", "b"]], in the dictionary's key enumeration order.
                var result = new string[_rs232Commands.Keys.Count][];
                int i = 0;
                foreach (var key in _rs232Commands.Keys)
                {
                    var value = _rs232Commands[key];
                    result[i] = new[] { key, value };
                    i++;
                }
                return result;
            }
            set
            {
                // Clearing first makes the XML content replace the whole table. A null array
                // leaves the table empty, each pair must have at least two elements, and a
                // repeated key keeps its last value.
                _rs232Commands.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        var key = pair[0];
                        var val = pair[1];
                        _rs232Commands[key] = val;
                    }
                }
            }
        }

        public virtual bool Controllable
        {
            get { return _controllable; }
            set { ProcessChange(ref _controllable, value, "Remote control"); }
        }

        public virtual uint DisplayId
        {
            get { return _displayId; }
            set
            {
                if (value < 0) throw new ArgumentException("DisplayId value must be greater than or equal to 0, not " + value);
                ProcessChange(ref _displayId, value, "DisplayId");
            }
        }

        [XmlIgnore]
        public virtual int SerializableDisplayId
        {
            get
            {
                return (int)_displayId;
            }
            set
            {
                // Negative values are clamped, so -5 stores 0, and this write skips ProcessChange.
                _displayId = (uint)(value < 0 ? 0 : value);
            }
        }

        public virtual string DisplayPort
        {
            get { return _displayPort; }
            set { ProcessChange(ref _displayPort, value, "Display port"); }
        }

        [ExternalProperty("property_servicesConnectionProperties")]
        public override SftpConnectionProperties ZalvatroServicesConnectionProperties
        {
            get { return base.ZalvatroServicesConnectionProperties; }
            set { base.ZalvatroServicesConnectionProperties = value; }
        }

        [ExternalProperty("property_connectionComputerName")]
        public virtual string ComputerName
        {
            get { return _computerName; }
            set { ProcessChange(ref _computerName, value, "Computer name"); }
        }

        public static string GetComputerName(string path)
        {
            var cpfx = ComputerPrefix;
            // With backslash separators, \\host\share loses the prefix to become host\share, and
            // the text before the next separator gives host. A path with no separator is returned
            // whole.
            if (path.StartsWith(cpfx))
            {
                path = path.Remove(0, cpfx.Length);
            }

            var index = path.IndexOf(Path.DirectorySeparatorChar);
            var computerName = path;
            if (index >= 0)
            {
                computerName = path.Substring(0, index);
            }
            return computerName;
        }

        [XmlIgnore]
        public override Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        [XmlIgnore]
        public override ILevel Parent
        {
            get { return Location; }
            // Parent is another view of the same Location field. Assigning a level that is not a
            // Location throws InvalidCastException, while null clears the link.
            set { Location = (Location)value; }
        }

        public virtual string UserName
        {
            get { return _userName; }
            set { ProcessChange(ref _userName, value, "User name"); }
        }

        [XmlIgnore]
        public virtual string ExtendedProperties
        {
            get { return _extendedProperties; }
        }

        [XmlIgnore]
        public virtual string Password
        {
            // The password is kept only in encrypted form and is decrypted on every read. A
            // missing value or a failed decryption gives null, and the failure is logged at info
            // level.
            get
            {
                string result;
                if (_extendedProperties != null)
                {
                    try
                    {
                        result = CryptNew.Decrypt(_extendedProperties, EncrypterPass);
                    }
                    catch (Exception oops)
                    {
                        Logger.Info("Could not decrypt password.", oops);
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }

                return result;
            }
            set
            {
                // Comparing with the decrypted current value avoids re-encrypting and marking a
                // change when the same password is set again. Setting null clears the stored
                // value.
                if (value != Password)
                {
                    _extendedProperties = value == null ? null : CryptNew.Encrypt(value, EncrypterPass);
                    MarkChanged("Password");
                }
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<Subscription> Subscriptions
        {
            get { return Nodes.Where(node => node is Subscription).Select(node => (Subscription)node); }
        }

        [XmlIgnore]
        public override bool IsHighPriority
        {
            get { return base.IsHighPriority; }
            set { base.IsHighPriority = value; }
        }

        [XmlIgnore]
        public override bool WakeUpPlayer
        {
            get { return base.WakeUpPlayer; }
            set { base.WakeUpPlayer = value; }
        }

        /*
         * EffectiveZalvatroServicesConnectionProperties:
         * This is the ZALVATRO services connection lookup method used in the app.
         * First, the computer tries to get its own properties, ie ZalvatroServicesConnectionProperties.
         * If the computer doesn't have any, then it checks its parent's properties, and so on.
         */
        public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveZalvatroServicesConnectionProperties()
        {
            var ownProperties = ZalvatroServicesConnectionProperties;

            // When the machine has no properties of its own and its location resolves some, the
            // location's tuple is returned. If the location resolves none, the result is this
            // machine paired with null. When the machine has its own properties, the location is
            // never consulted.
            var parentResult = ownProperties == null && Location != null
                ? Location.EffectiveZalvatroServicesConnectionProperties()
                : null;

            var parentProperties = parentResult != null ? parentResult.Item2 : null;

            if (parentProperties != null)
            {
                return parentResult;
            }

            return Tuple.Create<ExternallyReferencedLevel, SftpConnectionProperties>(this, ownProperties);
        }

        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }

            // Base fields are copied first, then each machine field is copied through its setter
            // so that differences are recorded. Location is shared by reference, and the password
            // is decrypted from the source and re-encrypted here.
            base.Assign(source);
            Machine machineSource = (Machine)source;
            ComputerName = machineSource.ComputerName;
            Controllable = machineSource.Controllable;
            DisplayId = machineSource.DisplayId;
            DisplayPort = machineSource.DisplayPort;
            Location = machineSource.Location;
            UserName = machineSource.UserName;
            Password = machineSource.Password;
        }
    }
}
