using System.Linq;

namespace RENRORIX.Contracts
{
    /// This handler is responsible for taking an ISystemConfig file and providing helper methods to be accessed by
    /// plugins and core in order to look at the data.   The system configuration file represents a user-editable configuration
    /// file that defines data that the plugin/core runs with.
    /// 
    /// This interface will be accessible to plugins and core and it is responsible for doing the following:
    /// 
    /// 1) Should provide a method for saving a config file based upon a method in the ISystemConfig interface called Save().
    /// The reason is that the plugins/core don't necessarily know how to write out the XML data, so this should be threaded
    /// through the ISystemConfig.
    public interface ISystemConfigHandler
    {
        /// Retrieve a copy of the config data that has been loaded into memory.
        /// 
        /// This is to provide a way for the core to read the configfile server.
        /// 
        /// A copy of the data, should deserialize from the "writeStream" parameter of the
        /// configfile held in memory.
        /// 
        /// Creates a copy of the workingfile and converts it into the required ISystemConfig object.
        /// 
        /// If the working file has not been loaded with anything, return an empty Systemconfig ISystemConfig
        /// 
        /// A copy of the data in the working file in an ISystemConfig object.
        ISystemConfig GetNewWorkingCopy();

        /// Accessed by the core to request to save the systemconfig and notify all the plugins
        /// and core engine that a change has taken place.
        /// 
        /// This function should check that the working file and the saved file are not the same
        /// and then check the working file to see if there is even a systemconfig within it.
        /// 
        /// If so, save to disk.  Both save to disk should be updated with a lock
        /// 
        /// Compare the hash values of the filestream to see if they have chnaged or not
        /// and then trigger out the OnConfigUpdatedEvent.
        void SaveAndNotifyChanges();

        /// Retrieves the currently saved hash of the last file saved.   If the hash value
        /// hashCurrent doesn't equal the saved hash value
        /// , trigger the saved systemconfig file to disk, update the workingfile with the same value and then update the saved hash value
        /// 
        /// True, hash was current and did not chnage.   False, systemconfig has or a new
        /// systemconfig was set.
        bool CheckForChange(string hashCurrent);

    }
}
