namespace CommonShared
{
    /// <summary>
    /// KpPinType
    /// </summary>
    public enum KeypadPinCategory
    {
        /// <summary>
        /// The pin_type_ MANAGER
        /// </summary>
        Manager = 0,
        /// <summary>
        /// The pin_type_ SUPERVISOR
        /// </summary>
        Supervisor = 1,
        /// <summary>
        /// The pin_type_ SERVICE
        /// </summary>
        Service = 2,
        /// <summary>
        /// The pin_type_ TOTAL_ PIN_ CATEGORIES
        /// </summary>
        TOTAL_PIN_CATEGORIES = 3,

        /// <summary>
        /// No category filter.
        /// </summary>
		NotAuthorized = -1,

        /// <summary>
        /// Other names callers use: no category (not logged in) and the lowest user level.
        /// </summary>
        NONE = NotAuthorized,
        None = NotAuthorized,
        UNKNOWN = NotAuthorized,
        Users = Manager,
    }

    /// <summary>
    /// Transport protocol types
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// The FTP protocol.
        /// </summary>
        Ftp,
        /// <summary>
        /// The SFTP protocol.
        /// </summary>
        Sftp,
        /// <summary>
        /// The ZALVATRO protocol.
        /// </summary>
        Zalvatro,
        /// <summary>
        /// The LAN protocol.
        /// </summary>
        Lan,
        /// <summary>
        /// The Http protocol
        /// </summary>
        Http,
    }
}
