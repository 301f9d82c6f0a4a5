using System.Text;
using System.Xml.Serialization;

namespace RENRORIX.Contracts
{
    /// This interface defines the data and methods for a config file to support system 
    /// configuration files for plugins and core.
    /// 
    /// The system configuration file represents a user-editable configuration file that 
    /// defines data that the plugin/core runs with.
    /// 
    /// This interface, it is recommended that the code for your config file definition implement all of the required methods.   The 
    /// expected flow of setting the configuration file is as follows:
    /// 
    /// An ISystemConfigHandler implementation should be created and will be holding the current version of the configuration 
    /// data for the session.   This will get accessed and checked by the plugin/core to see if the configuration data has
    /// changed.
    /// 
    /// The public data should first be serialized into an xml byte array in the "write" parameter of the xml file.
    /// 
    /// The Save() function should be called.   The Save() function will convert the data into an XML string, set that
    /// as the value to the SystemConfigBytes and call the save function in the SystemConfigHandler, which should 
    /// grab the bytes, write it into the config file and update the session configuration file state.
    public interface ISystemConfig
    {
        /// Given the member data -> serialize it into an XML data file -> set the XML data to the member string -> call this
        /// function to save the file to disk and then notify everyone that the systemconfig parameters have chnaged unless told
        /// not to.
        void Save();

        /// Retrieve the name of the directory in IsolatedStorage where the plugin stores persistent configuration data.
        string PluginConfigDirectory
        {
            // Directory under IsolatedStorage for this plugin's configuration.
            get;
        }

        /// Access to setting the config file string data.  
        /// 
        /// This member data should be used as the place where the xmldata for the this config file is stored.
        /// 
        /// The getter will return a byte array of the
        /// UTF8Encoding of this data.
        /// 
        /// The setter will assume that the data it is given is an array of bytes UTF8Encoded.
        /// 
        /// This member data is used as the cache for the current version of the configA file.
        byte[] SystemConfigBytes { get; set; }


    }
}
