/*
 * Holds Windows networking (WNet) constants as one int-backed enum, so its values can be passed as
 * the integer arguments and structure fields of those native calls. Many members share a value:
 * RESOURCE_CONNECTED, RESOURCETYPE_DISK and CONNECT_UPDATE_PROFILE all equal 1. Because of this,
 * converting a number back to a member name, or switching on it, cannot tell the groups apart, so
 * each value should be read only within its own prefix group.
 */
namespace ContentManager.Util
{
    /* from c/c++ windows defines */
    public enum DEFINES
    {
        /// <summary>
        /// Network provider type codes keep the provider number in the high 16 bits, so LANMAN is 2
        /// shifted left by 16, giving 0x00020000.
        /// </summary>
        WNNC_NET_MSNET              = (0x00010000),
        WNNC_NET_LANMAN             = (0x00020000),
        WNNC_NET_NETWARE            = (0x00030000),
        WNNC_NET_VINES              = (0x00040000),
        WNNC_NET_10NET              = (0x00050000),
        WNNC_NET_LOCUS              = (0x00060000),
        WNNC_NET_SUN_PC_NFS         = (0x00070000),
        WNNC_NET_LANSTEP            = (0x00080000),
        WNNC_NET_9TILES             = (0x00090000),
        WNNC_NET_LANTASTIC          = (0x000A0000),
        WNNC_NET_AS400              = (0x000B0000),
        WNNC_NET_FTP_NFS            = (0x000C0000),
        WNNC_NET_PATHWORKS          = (0x000D0000),
        WNNC_NET_LIFENET            = (0x000E0000),
        WNNC_NET_POWERLAN           = (0x000F0000),
        WNNC_NET_BWNFS              = (0x00100000),
        WNNC_NET_COGENT             = (0x00110000),
        WNNC_NET_FARALLON           = (0x00120000),
        WNNC_NET_APPLETALK          = (0x00130000),
        WNNC_NET_INTERGRAPH         = (0x00140000),
        WNNC_NET_SYMFONET           = (0x00150000),
        WNNC_NET_CLEARCASE          = (0x00160000),
        WNNC_NET_FRONTIER           = (0x00170000),
        WNNC_NET_BMC                = (0x00180000),
        WNNC_NET_DCE                = (0x00190000),
        WNNC_NET_DECORB             = (0x00200000),
        WNNC_NET_PROTSTOR           = (0x00210000),
        WNNC_NET_FJ_REDIR           = (0x00220000),
        WNNC_NET_DISTINCT           = (0x00230000),
        WNNC_NET_TWINS              = (0x00240000),
        WNNC_NET_RDR2SAMPLE         = (0x00250000),

        /// <summary>
        /// These are scope values for enumerating network resources, and each one is a distinct
        /// value rather than a bit flag.
        /// </summary>
        RESOURCE_CONNECTED          =0x00000001,
        RESOURCE_GLOBALNET          =0x00000002,
        RESOURCE_REMEMBERED         =0x00000003,
        RESOURCE_RECENT             =0x00000004,
        RESOURCE_CONTEXT            =0x00000005,

        RESOURCETYPE_ANY            =0x00000000,
        RESOURCETYPE_DISK           =0x00000001,
        RESOURCETYPE_PRINT          =0x00000002,
        RESOURCETYPE_RESERVED       =0x00000008,
        /// <summary>
        /// -1 is the signed int form of 0xFFFFFFFF.
        /// </summary>
        RESOURCETYPE_UNKNOWN        =(-1),

        /// <summary>
        /// 0x13 is the OR of CONNECTABLE (0x01), CONTAINER (0x02) and ATTACHED (0x10).
        /// </summary>
        RESOURCEUSAGE_ALL           =0x00000013,
        RESOURCEUSAGE_CONNECTABLE   =0x00000001,
        RESOURCEUSAGE_CONTAINER     =0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE =0x00000004,
        RESOURCEUSAGE_SIBLING       =0x00000008,
        RESOURCEUSAGE_ATTACHED      =0x00000010,
        /// <summary>
        /// Written as a negative number because the enum is backed by int, which cannot hold the
        /// literal 0x80000000 without an unchecked cast.
        /// </summary>
        RESOURCEUSAGE_RESERVED      =(-2147483648), //0x80000000

        /// <summary>
        /// These are display type codes that say how a resource should be shown, and each one is a
        /// single value, not a set of flags.
        /// </summary>
        RESOURCEDISPLAYTYPE_GENERIC =0x00000000,
        RESOURCEDISPLAYTYPE_DOMAIN  =0x00000001,
        RESOURCEDISPLAYTYPE_SERVER  =0x00000002,
        RESOURCEDISPLAYTYPE_SHARE   =0x00000003,
        RESOURCEDISPLAYTYPE_FILE    =0x00000004,
        RESOURCEDISPLAYTYPE_GROUP   =0x00000005,
        RESOURCEDISPLAYTYPE_NETWORK =0x00000006,
        RESOURCEDISPLAYTYPE_ROOT    =0x00000007,
        RESOURCEDISPLAYTYPE_SHAREADMIN =0x00000008,
        RESOURCEDISPLAYTYPE_DIRECTORY =0x00000009,
        RESOURCEDISPLAYTYPE_TREE    =0x0000000a,
        RESOURCEDISPLAYTYPE_NDSCONTAINER    = 0x0000000b,

        NETPROPERTY_PERSISTENT      =1,

        /// <summary>
        /// These connection options are bit flags and are meant to be combined with OR, for example
        /// CONNECT_TEMPORARY | CONNECT_INTERACTIVE gives 0x0C.
        /// </summary>
        CONNECT_UPDATE_PROFILE      =0x00000001,
        CONNECT_UPDATE_RECENT       =0x00000002,
        CONNECT_TEMPORARY           =0x00000004,
        CONNECT_INTERACTIVE         =0x00000008,
        CONNECT_PROMPT              =0x00000010,
        CONNECT_NEED_DRIVE          =0x00000020,    /* Retry with drive letter */
        CONNECT_REFCOUNT            =0x00000040,
        CONNECT_REDIRECT            =0x00000080,
        CONNECT_LOCALDRIVE          =0x00000100,
        CONNECT_CURRENT_MEDIA       =0x00000200,
        CONNECT_DEFERRED            =0x00000400,    /* Resource connection will be deferred */
        /// <summary>
        /// 0xFF000000 is stored as the signed int -16777216, which is 0xFF000000 minus 2^32.
        /// </summary>
        CONNECT_RESERVED            =(-16777216),//0xFF000000,

        /// <summary>
        /// These are flags for the connect dialog; PERSIST and NOT_PERSIST force the checkbox in
        /// opposite directions.
        /// </summary>
        CONNDLG_RO_PATH             =0x00000001,    /* Resource path should be read-only*/
        CONNDLG_CONN_POINT          =0x00000002,    /* Allow conn. point selections */
        CONNDLG_USE_MRU             =0x00000004,    /* Use MRU combo */
        CONNDLG_HIDE_BOX            =0x00000008,    /* Hide "persistent conn." checkbox*/
        CONNDLG_PERSIST             =0x00000010,    /* Force "persistent conn." checked*/
        CONNDLG_NOT_PERSIST         =0x00000020,    /* Force "persistent conn." unchecked*/

        /// <summary>
        /// These are disconnect options; DISC_NO_FORCE (0x40) lies well apart from
        /// DISC_UPDATE_PROFILE (0x01).
        /// </summary>
        DISC_UPDATE_PROFILE         =0x00000001,
        DISC_NO_FORCE               =0x00000040,

        /// <summary>
        /// This is the info level that selects which structure a universal name lookup fills in.
        /// </summary>
        UNIVERSAL_NAME_INFO_LEVEL   =0x00000001,
        REMOTE_NAME_INFO_LEVEL      =0x00000002,

        /// <summary>
        /// These formatting flags combine by OR, so MULTILINE | INENUM gives 0x11.
        /// </summary>
        WNFMT_MULTILINE             =0x01,
        WNFMT_ABBREVIATED           =0x02,
        WNFMT_INENUM                =0x00000010,
        WNFMT_CONNECTION            =0x00000020,

        /// <summary>
        /// These are provider capability bits, so 0x0C means the provider redirects both disks and
        /// printers.
        /// </summary>
        NETINFO_DLL16               =0x00000001,
        NETINFO_DISKRED             =0x00000004,    // Uses disk redirections
        NETINFO_PRINTERRED          =0x00000008,    // Redirects printers

        /// <summary>
        /// These connection-performance flags are single bits and are tested with AND.
        /// </summary>
        WNCON_FORNETCARD            =0x00000001,
        WNCON_NOTROUTED             =0x00000002,
        WNCON_SLOWLINK              =0x00000004,
        WNCON_DYNAMIC               =0x00000008,
    }
}
