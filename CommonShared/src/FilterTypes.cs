namespace CommonShared
{
    /// <summary>
    /// Number of filter types to count
    /// </summary>
    public enum FilterTypes
    {
        /// <summary>
        /// No category filter.
        /// </summary>
		NULL = -1,
        /// <summary>
        /// The CID_PAGE
        /// </summary>
        Page = 0,
        /// <summary>
        /// The filterALL Messages
        /// </summary>
        All_Messages,
        /// <summary>
        /// The filterERROR Messages
        /// </summary>
        Error_Messages,
        /// <summary>
        /// The filterWARNING Messages
        /// </summary>
        Warning_Messages,
        /// <summary>
        /// The filterDEBUG Messages
        /// </summary>
        Debug_Messages,
        /// <summary>
        /// The filterFATAL Messages
        /// </summary>
        Fatal_Messages,
        /// <summary>
        /// The filterINFO Messages
        /// </summary>
        Info_Messages,
        /// <summary>
        /// The filterMONTH
        /// </summary>
        Month,
        /// <summary>
        /// The filterDAY
        /// </summary>
        Day,
        /// <summary>
        /// The filterYEAR
        /// </summary>
        Year,
        /// <summary>
        /// The filterROLLOVER
        /// </summary>
        RollOver,
        /// <summary>
        /// The filter for the TOTAL types
        /// </summary>
		TOTAL_TYPES,

        /// <summary>
        /// Log level names for the message filters, and a level no filter button uses.
        /// </summary>
        None = NULL,
        All = All_Messages,
        Error = Error_Messages,
        Warn = Warning_Messages,
        Warning = Warning_Messages,
        Debug = Debug_Messages,
        Fatal = Fatal_Messages,
        Info = Info_Messages,
        Verbose = TOTAL_TYPES + 1,
    }
}
