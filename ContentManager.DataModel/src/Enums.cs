/*
 * Enums shared across the data model. Most members are numbered implicitly from zero in
 * declaration order, so inserting or reordering one renumbers every later member. Many enums add
 * alias members that reuse another member's value; for a value with several names, Enum.ToString
 * does not guarantee which name it returns, and a switch cannot list two aliases as separate
 * cases.
 */
using System;

namespace ContentManager.DataModel
{
    public enum BinaryOperator
    {
        And,
        Or,
    }

    public enum ClockResolution
    {
        /// <summary>
        /// The two values differ by a factor of 60, in step with their names.
        /// </summary>
        OneSecond = 1000,
        OneMinute = 60000,
    }

    [Serializable]
    public enum DeploymentBehavior
    {
        /// <summary>
        /// How source media reaches the player at deployment. Null is the lowest and Default the
        /// highest stored value; AlwaysProxy lies past that range.
        /// </summary>
        Null = -1,
        /// <summary>
        /// Counting resumes after Null's -1, so None is 0 and default(DeploymentBehavior) is None,
        /// not Null; Default works out to 13 and AlwaysProxy to 14.
        /// </summary>
        None,
        CopySource,
        UseCurrentLocation,
        DownloadSource,
        NativeOnly,
        Cache,
        SubFolder,
        Local,
        Always,
        Asynchronously,
        SEQUENTIAL,
        PERSISTENT,
        DontDownload,
        Default,
        AlwaysProxy,
        /// <summary>
        /// These aliases take explicit values and add no new numbers: UseLocation is 2 and Download
        /// is 3.
        /// </summary>
        UseLocation = UseCurrentLocation,
        Download = DownloadSource,
    }

    public enum EventListFilterOperator
    {
        LessThan,
        LessThanOrEqualTo,
        Equals,
        GreaterThanOrEqualTo,
        GreaterThan,
        NotEqualTo,
        OnSameDayAs,
        Before,
        OnOrBefore,
        After,
        OnOrAfter,
        OnSameDayOfWeekAs,
        BeforeOrAfter,
        ExactlyMatches,
        /// <summary>
        /// Equal is 13, not the 2 of Equals; Contains then continues from 13 as 14, and
        /// DoesNotMatch ends at 17.
        /// </summary>
        Equal = ExactlyMatches,
        Contains,
        StartsWith,
        EndsWith,
        DoesNotMatch,
    }

    [Serializable]
    public enum EventListSortOrder
    {
        Ascending,
        Descending,
    }

    public enum GestureDirection
    {
        Any,
        Left,
        Right,
        Up,
        Down,
        /// <summary>
        /// None and Any are both 0, so a test for None also matches Any.
        /// </summary>
        None = Any,
    }

    public enum GestureType
    {
        Touch,
        Swipe,
        TwoTouch,
        Pan,
        HorizontalDrag,
        VerticalDrag,
        DoubleTap,
        LongPress,
        Tap = Touch,
        POINTER_DOWN = Touch,
        Flick = Swipe,
        GlobalDoubleTap = DoubleTap,
        /// <summary>
        /// Pinch and GlobalDoubleTap share DoubleTap's 6, so code that branches on the value cannot
        /// tell a pinch from a double tap.
        /// </summary>
        Pinch = DoubleTap,
        GlobalHold = LongPress,
    }

    public enum ImageScaleMode
    {
        None,
        Center,
        FillProportionate,
        FillNonProportionate,
        ClipProportionate,
        AspectToFill,
        /// <summary>
        /// Four names map to FillProportionate (2) and two to FillNonProportionate (3);
        /// AspectToFill stays 5.
        /// </summary>
        Fit = FillProportionate,
        ResizeToFit = FillProportionate,
        FitRetainingAspect = FillProportionate,
        MaintainAspectRatio = FillProportionate,
        Stretch = FillNonProportionate,
        Fill = FillNonProportionate,
    }

    [Serializable]
    public enum JsonDataFormatQueryType
    {
        SelectToken,
        XPath,
    }

    public enum LineDashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        Custom,
        Default = Solid,
        Dashed = Dash,
    }

    public enum LiveDataBandTransverseLayoutBehavior
    {
        DesignedSize,
        DesignedSizeTile,
        Stretch,
        StretchToWidth = Stretch,
        Restrained = Stretch,
    }

    public enum LogicalVersionType
    {
        Company,
        Channel,
        Global,
    }

    public enum MachineDeploymentType
    {
        Custom,
        Local,
        Lan,
        Sftp,
        Web,
    }

    /// <summary>
    /// Every value is explicit, so reordering these members changes no numbers;
    /// default(MachineDisplayType) is NonRs232, while Custom is -1.
    /// </summary>
    public enum MachineDisplayType
    {
        Custom = -1,
        NonRs232 = 0,
        Lg = 1,
        Nec = 2,
        Olevia = 3,
        Samsung = 4,
        SharpAquos = 5,
        Sony = 6,
        PanelWorx = 7,
        SharpPNE = 8,
        Chilin = 9,
        SharpPNEVideowall = 10,
        SunBrite = 11,
    }

    public enum MediaState
    {
        Unknown,
        Play,
        Pause,
        Stop,
        Playing = Play,
    }

    public enum OdoJustify
    {
        Right,
        Center,
        Left,
    }

    public enum OdometerType
    {
        WheelTopToBottom,
        WheelBottomToTop,
        Spinner,
    }

    public enum PaginationAnimation
    {
        None,
        Scroll,
    }

    public enum PaginationGestures
    {
        None,
        HorizontalSwipe,
        VerticalSwipe,
    }

    public enum PaginationKind
    {
        Back,
        Forward,
        Next = Forward,
        Previous = Back,
        Backward = Back,
    }

    [Serializable]
    public enum PaginationTextPosition
    {
        UpperLeft,
        UpperRight,
        LowerLeft,
        LowerRight,
    }

    public enum PlayOrder
    {
        Sequential,
        Random,
    }

    public enum PlayerPanelType
    {
        NOPANEL,
        PANELONINTERACTION,
        PANELALWAYSVISIBLE,
    }

    public enum PlayerPlatform
    {
        Unknown,
        Windows_Renrorix,
        Android,
        Linux,
        Windows,
        Mac,
        iOS,
        Web,
        DesktopLinux,
    }

    public enum PlaylistBehavior
    {
        EmptyPlayerOnly,
        BeforePlayer,
        AfterPlayer,
        OverridePlayer,
    }

    public enum PopupListDirection
    {
        Vertical,
        Horizontal,
    }

    public enum PopupListOrientation
    {
        Above,
        Below,
        Left,
        Right,
    }

    public enum ProgressiveMeterExtrapolationAlgorithm
    {
        LinearOptimistic,
        Fine,
    }

    public enum Protocol
    {
        Ftp,
        Sftp,
        Zalvatro,
        Lan,
        Http,
        DigitalChannels,
        ZalvatroServices = DigitalChannels,
    }

    public enum PurgeAction
    {
        MoveToRecycleBin,
        DeletePermanently,
        MoveToFolder,
    }

    public enum ScalingBehavior
    {
        ActualSize,
        FitToScreen,
        CustomSize,
    }

    /// <summary>
    /// Values are powers of two meant to be combined with |, for example LoadWithApps |
    /// SaveWithApps is 6; no member is 0, so an empty set prints as 0.
    /// </summary>
    [Flags]
    public enum SerializationFlags
    {
        LiteDeployment = 1,
        LoadWithApps = 2,
        SaveWithApps = 4,
        DoNotLoadWithFormats = 8,
        HasBSAsFiles = 16,
        DoNotLoadWithPlaylists = 32,
    }

    public enum SlotTopperNavigationType
    {
        PlayContent,
        PlayTemplate,
        SwitchToChannel,
    }

    public enum SlotTopperRuleEvent
    {
        JackpotHit,
        MeterThresholdHit,
        LostContact,
        OnJackpotHit = JackpotHit,
        OnThresholdReached = MeterThresholdHit,
        OnLostContact = LostContact,
    }

    /// <summary>
    /// All and anyRegionStops are both 1, the same as Always.
    /// </summary>
    public enum StopTriggerInvokeCondition
    {
        DurationComplete,
        Always,
        All = Always,
        anyRegionStops = Always,
    }

    public enum SyncType
    {
        NoSync,
        SyncMaster,
        SyncSlave,
    }

    public enum TextScrollBehavior
    {
        RightToLeft,
        LeftToRight,
        CurrentCulture,
    }

    public enum TransitionDirection
    {
        Random,
        Left,
        UpperLeft,
        Up,
        UpperRight,
        Right,
        LowerRight,
        Down,
        LowerLeft,
    }

    /// <summary>
    /// The first two members share 0; the others are numbered explicitly.
    /// </summary>
    public enum TvPlayerType
    {
        Hauppauge = 0,
        HauppaugeHVR950Q = 0,
        BlackMagic = 1,
        Direct = 2,
        LeadTools = 3,
    }

    public enum VideoPlayerType
    {
        Default,
        WindowsMediaPlayer,
        QuickTime,
        Vlc,
        COMServer,
    }

    /// <summary>
    /// Last is 0, so default(WeekOfMonth) is Last, while First to Fourth equal their ordinal
    /// numbers.
    /// </summary>
    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 0,
    }

    public enum WorkflowTaskSearchCriteria
    {
        Submitter,
        Approver,
        Admin,
    }
}
