using System;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// This list the tags and constants that are used in the Deployment Script.
    /// </summary>
    public static class ScriptTags
    {
        /// <summary>
        /// The Script Main Tag
        /// </summary>
        public const string ScriptMainTag = "SCRIPT";
        /// <summary>
        /// The PlaylistRegion tag.
        /// </summary>
        public const string DeploymentControlRegion = "PLAYLISTREGION";
        /// <summary>
        /// The Definitions set, this contains a entries for each definition.
        /// The definition describes the type and initial state of a definition
        /// </summary>
        public const string DefinitionsSetBlock = "DEFINITIONSBLOCK";
        /// <summary>
        /// This set contains a list of regions, this may also include nested regions.
        /// This block describes the size and location of the defined regions.
        /// </summary>
        public const string RegionSetBlock = "REGIONSBLOCK";
        /// <summary>
        /// This set contains a list of fonts that are to be downloaded.
        /// </summary>
        public const string FontSetBlock = "FONTSBLOCK";
        /// <summary>
        /// This block contains a list of resources, each containing a tree of definition that describes how the particular resource is to be deployed.
        /// </summary>
        public const string ResourceSetBlock = "RESOURCESBLOCK";
        /// <summary>
        /// The Variable Block contains a list of Device / Channel variables and their default values.
        /// </summary>
        public const string VariableSetBlock = "VARIABLESBLOCK";
        /// <summary>
        /// This sets describes the qualifications that may be used on the device.
        /// </summary>
        public const string QualificationsSetBlock = "QUALIFICATIONS";
        /// <summary>
        /// This tag defines a single region below.
        /// </summary>
        public const string RegionBlock = "REGION";
        /// <summary>
        /// This set contains a list of script blocks.
        /// </summary>
        public const string ScriptBlockSetBlock = "SCRIPTBLOCKS";
        /// <summary>
        /// This block contains a list of event definitions.
        /// </summary>
        public const string EventSetBlock = "EVENTSBLOCK";
        /// <summary>
        /// This set contains an ordered list of attributes defining the start state of the resources in the regions defined by this deployment.
        /// </summary>
        public const string AttributeBlock = "ATTRIBUTESBLOCK";
        /// <summary>
        /// This script block contains the commands and logic to configure a region on a device.
        /// </summary>
        public const string BlockConstruct = "CONSTRUCT";
        /// <summary>
        /// This block contains the main script and control logic, it may call other script blocks.
        /// </summary>
        public const string BlockMain = "MAIN";
        /// <summary>
        /// This script block called if an error occurred during the script pre-parse phase.
        /// </summary>
        public const string BlockError = "ERROR";
        /// <summary>
        /// Create Item command tag.
        /// This instructs a device to create a definition of a resource.
        /// </summary>
        public const string CmdCreateItem = "CREATEITEM";
        /// <summary>
        /// Alter Item command tag.
        /// This instructs a device to modify a sub-definition of a resource.
        /// </summary>
        public const string CmdAlterItem = "ALTERITEM";
        /// <summary>
        /// Destroy Item command tag.
        /// This instructs a device to remove a resource from a playlist.
        /// </summary>
        public const string CmdDestroyItem = "DESTROYITEM";
        /// <summary>
        /// Transition Item command tag
        /// This instructs a resource to start a transition
        /// </summary>
        public const string CmdTransitionItem = "TRANSITIONITEM";
        /// <summary>
        /// Create Region command tag
        /// This causes a region to become visible without tearing down its content and deleting all its definitions.
        /// </summary>
        public const string CmdCreateRegion = "CREATEREGION";
        /// <summary>
        /// Alter Region command tag
        /// This modifies a region / the content resources in a region.
        /// </summary>
        public const string CmdAlterRegion = "ALTERREGION";
        /// <summary>
        ///  Destory Region command tag
        /// This causes a region to become non-visible without tearing down its content and deleting all its definitions.
        /// </summary>
        public const string CmdDestroyRegion = "DESTROYREGION";
        /// <summary>
        /// Transition Region command tag / note this is not currently supported.
        /// </summary>
        public const string CmdTransitionRegion = "TRANSITIONREGION";
        /// <summary>
        /// Start the content in a region
        /// </summary>
        public const string CmdRegion = "REGION";
        /// <summary>
        /// Wait command tag
        /// This causes the script to wait for the next event before resuming. Normally this is only valid in the main block.
        /// </summary>
        public const string CmdWait = "WAIT";
        /// <summary>
        /// Script block command tag
        /// This causes the script to jump to a script block definition
        /// </summary>
        public const string CmdScriptBlock = "SCRIPTBLOCK";
        /// <summary>
        /// Marks the end of a script block definition
        /// </summary>
        public const string CmdScriptBlockEnd = "/SCRIPTBLOCK";
        /// <summary>
        /// Loop command tag
        /// This causes a sub statement set to be executed a given number of times.
        /// </summary>
        public const string CmdLoop = "LOOP";
        /// <summary>
        /// Loop end tag
        /// This indicated the end of the loop statement set.
        /// </summary>
        public const string CmdLoopEnd = "/LOOP";
        /// <summary>
        /// /Command call tag
        /// This causes the script to jump to a script definition, this is similar to Script Block, except it is defined to return to where it was called.
        /// </summary>
        public const string CmdCall = "CALL";
        /// <summary>
        /// Goto command tag
        /// This causes the script to jump to a script block within the main block.
        /// </summary>
        public const string CmdGoto = "GOTO";
        /// <summary>
        /// Resource command tag.
        /// This as defined in the deployment file and script is the similar to a region definition, but it defines the start state of a resource,
        /// it could actually be deployed by a REGION or CREATEITEM command.
        /// </summary>
        public const string CmdResource = "RESOURCE";
        /// <summary>
        /// FONT command tag
        /// This as defined in the deployment file and script is used by other commands to set variables and define text appearance.
        /// </summary>
        public const string CmdFont = "FONT";
        /// <summary>
        /// DEFINE command tab
        /// This a create and start command, it should only be used on resources that do not need quantum control.
        /// </summary>
        public const string CmdDefine = "DEFINE";
        /// <summary>
        /// Trigger Event command tag
        /// This generates an event on the content bus, to allow content to pass information without the use of HTTP pulls, or user-input.
        /// </summary>
        public const string CmdTrigEvent = "TRIGGEREVENT";
        /// <summary>
        /// Region Done command tag
        /// This disposes of a region and signals that it is done - this will cause the event on region done event to trigger
        /// </summary>
        public const string CmdRegionDone = "REGIONDONE";
        /// <summary>
        /// Performs a loop over all definitions within the specified category.
        /// </summary>
        public const string CmdCategoryLoop = "CATEGORY";

        /// <summary>
        /// The inner Variable Tag
        /// </summary>
        public const string InnerVariable = "VARIABLE";
        /// <summary>
        /// The inner Event Tag
        /// </summary>
        public const string InnerEvent = "EVENT";
        /// <summary>
        /// The inner Font Tag
        /// </summary>
        public const string InnerFont = "FONT";
        /// <summary>
        /// The Attribute Define Name Tag.
        /// </summary>
        public const string AttriDefineName = "DEFINENAME";
        /// <summary>
        /// The Height Tag
        /// </summary>
        public const string AttriHeight = "HEIGHT";
        /// <summary>
        /// The common Name Tag.
        /// </summary>
        public const string AttriName = "NAME";
        /// <summary>
        /// The Priority Tag.
        /// </summary>
        public const string AttriPriority = "PRIORITY";
        /// <summary>
        /// The Scope Tag
        /// </summary>
        public const string AttriScope = "SCOPE";
        /// <summary>
        /// The Trigger Type Tag.
        /// </summary>
        public const string AttriTriggerType = "TRIGGERTYPE";
        /// <summary>
        /// The Width Tag.
        /// </summary>
        public const string AttriWidth = "WIDTH";
        /// <summary>
        /// The Arguments Tag.
        /// </summary>
        public const string AttriArguments = "ARGUMENTS";
        /// <summary>
        /// The Content Type Tag.
        /// </summary>
        public const string AttriContentType = "TYPE";
        /// <summary>
        /// The RENRORIX Content Type Tag.
        /// </summary>
        public const string AttriRENRORIXContentType = "MCPTYPE";
        /// <summary>
        /// The RENRORIX Prefix Tag.
        /// </summary>
        public const string AttriRENRORIXPrefix = "RENRORIX";
        /// <summary>
        /// The RENRORIX Content Type 2 Tag.
        /// </summary>
        public const string AttriRENRORIXContentType_2 = "CPITYPE";
        /// <summary>
        /// The RENRORIX Prefix 2 Tag.
        /// </summary>
        public const string AttriRENRORIXPrefix_2 = "CPI";
        /// <summary>
        /// The Parent Tag.
        /// </summary>
        public const string AttriParent = "PARENT";
        /// <summary>
        /// The Count Tag.
        /// </summary>
        public const string AttriCount = "COUNT";
        /// <summary>
        /// The Incident Tag.
        /// </summary>
        public const string AttriIncident = "INCIDENT";
        /// <summary>
        /// The Duration Tag.
        /// </summary>
        public const string AttriDuration = "DURATION";
        /// <summary>
        /// The Duration Variable Tag.
        /// </summary>
        public const string AttriDurationVar = "DURATIONVARIABLE";
        /// <summary>
        /// The Exact Duration Tag.
        /// </summary>
        public const string AttriExactDuration = "EXACTDURATION";
        /// <summary>
        /// The Page Duration Tag.
        /// </summary>
        public const string AttriPageDuration = "PAGEDURATION";
        /// <summary>
        /// The Page Duration Variable Tag.
        /// </summary>
        public const string AttriPageDurationVar = "PAGEDURATIONVARIABLE";
        /// <summary>
        /// The Page Use Duration Tag.
        /// </summary>
        public const string AttriPageUseDuration = "PAGEUSEDURATION";
        /// <summary>
        /// The Block Name Tag.
        /// </summary>
        public const string AttriBlockName = "SCRIPTBLOCKNAME";
        /// <summary>
        /// The Value Tag.
        /// </summary>
        public const string AttriValue = "VALUE";
        /// <summary>
        /// The Check More Items on Done Tag.
        /// </summary>
        public const string AttriCheckOtherItems = "CHECKMOREITEMSONDONE";
        /// <summary>
        /// The Label Tag.
        /// </summary>
        public const string AttriLabel = "LABEL";
        /// <summary>
        /// The Alpha Channel Tag.
        /// </summary>
        public const string AttriAlpha = "ALPHA";
        /// <summary>
        /// The Left Tag
        /// </summary>
        public const string AttriLeft = "LEFT";
        /// <summary>
        /// The Top Tag.
        /// </summary>
        public const string AttriTop = "TOP";
        /// <summary>
        /// The File Name Tag.
        /// </summary>
        public const string AttriFileName = "FILENAME";
        /// <summary>
        /// The Visible Tag.
        /// </summary>
        public const string AttriVisible = "VISIBLE";
        /// <summary>
        /// The Rotation Tag
        /// </summary>
        public const string AttriRotation = "ROTATION";
        /// <summary>
        /// The Depth Tag.
        /// </summary>
        public const string AttriDepth = "DEPTH";
        /// <summary>
        /// The Update Interval Tag.
        /// </summary>
        public const string AttriUpdateInterval = "UPDATEINTERVAL";
        /// <summary>
        /// The Dynamic URL String Tag.
        /// </summary>
        public const string AttriDynamicUrlString = "DYNAMICURL";
        /// <summary>
        /// The Resource Retrieval type Tag.
        /// </summary>
        public const string AttriResourceRetrievalType = "RETRIEVAL";
        /// <summary>
        /// The Additional resource Tag.
        /// </summary>
        public const string AttriResourceAddResource = "ADDITIONALRESOURCE";
        /// <summary>
        /// The Download Engine Tage.
        /// </summary>
        public const string AttriEngineDownload = "ENGINEDOWNLOAD";
        /// <summary>
        /// The Friendly Name.
        /// </summary>
        public const string AttriFriendName = "FRIENDLYNAME";
        /// <summary>
        /// The Format Guid.
        /// </summary>
        public const string AttriFormatGuid = "FORMATGUID";
        /// <summary>
        /// The Font Color Tag.
        /// </summary>
        public const string AttriFontForeGndColor = "FONTFOREGROUNDCOLOR";
        /// <summary>
        /// The Background Color Tag.
        /// </summary>
        public const string AttriBkGndColor = "BACKGROUNDCOLOR";
        /// <summary>
        /// The Foreground Color Tag.
        /// </summary>
        public const string AttriForeGndColor = "FOREGROUNDCOLOR";
        /// <summary>
        /// The border color tag.
        /// </summary>
        public const string AttriBorderColor = "BORDERCOLOR";
        /// <summary>
        /// The Corner Radius Top left Tag.
        /// </summary>
        public const string AttrCornerRadiusTopLeft = "CORNERRADIUSTOPLEFT";
        /// <summary>
        /// /The Corner Radius Top right Tag.
        /// </summary>
        public const string AttrCornerRadiusTopRight = "CORNERRADIUSTOPRIGHT";
        /// <summary>
        /// The Corner Radius Bottom left Tag.
        /// </summary>
        public const string AttrCornerRadiusBottomLeft = "CORNERRADIUSBOTTOMLEFT";
        /// <summary>
        /// The Corner Radius Bottom right Tag.
        /// </summary>
        public const string AttrCornerRadiusBottomRight = "CORNERRADIUSBOTTOMRIGHT";
        /// <summary>
        /// The Border Thickness Tag.
        /// </summary>
        public const string AttriBorderThickness = "BORDERTHICKNESS";
        /// <summary>
        /// The Scale Mode Tag.
        /// </summary>
        public const string AttriScaleMode = "SCALEMODE";
        /// <summary>
        /// The Text Tag.
        /// </summary>
        public const string AttriText = "TEXT";
        /// <summary>
        /// The Font Tag.
        /// </summary>
        public const string AttriFont = "FONT";
        /// <summary>
        /// The Font Weight Tag.
        /// </summary>
        public const string AttriFontWeight = "FONTWEIGHT";
        /// <summary>
        /// The Font Size Tag.
        /// </summary>
        public const string AttriFontSize = "FONTSIZE";
        /// <summary>
        /// The Font Style Tag.
        /// </summary>
        public const string AttriFontStyle = "FONTSTYLE";
        /// <summary>
        /// The Font Stretch Tag
        /// </summary>
        public const string AttriFontStretch = "FONTSTRETCH";
        /// <summary>
        /// The Font Point Size Tag.
        /// </summary>
        public const string AttriFontPointSize = "FONTPOINTSIZE";
        /// <summary>
        /// The Log Play Tag.
        /// </summary>
        public const string AttriLogPlay = "LOGCONTENTPLAY";
        /// <summary>
        /// The Repeat Count Tag.
        /// </summary>
        public const string AttriRepeatCnt = "REPEATCOUNT";
        /// <summary>
        /// The Action Tag.
        /// </summary>
        public const string AttriAction = "ACTION";
        /// <summary>
        /// The Volume Tag.
        /// </summary>
        public const string AttriVolume = "VOLUME";
        /// <summary>
        /// The Mute Tag.
        /// </summary>
        public const string AttriMute = "MUTE";
        /// <summary>
        /// The Multicast IP Address Tag.
        /// </summary>
        public const string AttriMulticastIp = "MULTICASTIPADDRESS";
        /// <summary>
        /// The Server IP Address Tag.
        /// </summary>
        public const string AttriServerIp = "SERVERIPADDRESS";
        /// <summary>
        /// The Port Tag.
        /// </summary>
        public const string AttriPort = "PORT";
        /// <summary>
        /// The Event Name Tag.
        /// </summary>
        public const string AttriEventName = "EVENTNAME";
        /// <summary>
        /// The Panel Done Tag.
        /// </summary>
        public const string AttriPanelDone = "PANELDONE";
        /// <summary>
        /// The Data Source Tag.
        /// </summary>
        public const string AttriDataSource = "DATASOURCE";
        /// <summary>
        /// The Display Finctionals Tag
        /// </summary>
        public const string AttriFractions = "DISPLAYFRACTIONALS";
        /// <summary>
        /// The Increment fractionals Tag.
        /// </summary>
        public const string AttriIncrementFractions = "INCREMENTFRACTIONALS";
        /// <summary>
        /// The Display Leading Zeros Tag.
        /// </summary>
        public const string AttriLeadZeros = "DISPLAYLEADINGZEROS";
        /// <summary>
        /// The Display Separators Tag.
        /// </summary>
        public const string AttriSeparators = "DISPLAYSEPERATORS";
        /// <summary>
        /// The Display Currency Symbol Tag.
        /// </summary>
        public const string AttriCurSym = "DISPLAYCURRENCYSYMBOL";
        /// <summary>
        /// The Trailing Currency Symbol Tag.
        /// </summary>
        public const string AttriTrailCurSym = "TRAILINGCURRENCYSYMBOL";
        /// <summary>
        /// The Snap threshold tag.
        /// </summary>
        public const string AttriSnapThreshold = "SNAPTHRESHOLD";
        /// <summary>
        /// The Optimum Digits Tag.
        /// </summary>
        public const string AttriDigits = "OPTIMUMDIGITS";
        /// <summary>
        /// The Odometer Type Tag.
        /// </summary>
        public const string AttriOdomType = "ODOMETERTYPE";
        /// <summary>
        /// The Movement Direction Tag.
        /// </summary>
        public const string AttriMoveDirection = "MOVEMENTDIRECTION";
        /// <summary>
        /// The Max Velocity Tag.
        /// </summary>
        public const string AttriMaxVelocity = "MAXVELOCITY";
        /// <summary>
        /// The Max Acceleration Tag.
        /// </summary>
        public const string AttriMaxAcceleration = "MAXACCELERATION";
        /// <summary>
        /// The Justify Tag.
        /// </summary>
        public const string AttriJustify = "JUSTIFY";
        /// <summary>
        /// The Repeat Tag.
        /// </summary>
        public const string AttriRepeat = "REPEAT";
        /// <summary>
        /// The Origin X Tag.
        /// </summary>
        public const string AttriOriginX = "ORIGINX";
        /// <summary>
        /// The Origin Y Tag.
        /// </summary>
        public const string AttriOriginY = "ORIGINY";
        /// <summary>
        /// The Font Alignment Tag.
        /// </summary>
        public const string AttriFontAlignment = "FONTALIGNMENT";
        /// <summary>
        /// The Stale Timeout Tag.
        /// </summary>
        public const string AttriStaleTimeout = "STALETIMEOUT";
        /// <summary>
        /// The Is markup Text Tag.
        /// </summary>
        public const string AttriIsMarkupText = "MARKUPTEXT";
        /// <summary>
        /// The Qualification Tag.
        /// </summary>
        public const string AttriQualification = "QUALIFICATION";
        /// <summary>
        /// The Panel Type Tag.
        /// </summary>
        public const string AttriPanelScriptType = "PANELTYPE";
        /// <summary>
        /// The Reset Done Tag.
        /// </summary>
        public const string AttriResetDone = "RESETDONE";
        /// <summary>
        /// The Font Auto size Tag.
        /// </summary>
        public const string AttriFontAutoSize = "FONTAUTOSIZE";
        /// <summary>
        /// The Text Format Label Tag.
        /// </summary>
        public const string AttriTextFormatLabel = "TEXTFORMATLABEL";
        /// <summary>
        /// The Use Title Tag.
        /// </summary>
        public const string AttriUseTitle = "SHOWTITLE";
        /// <summary>
        /// The Show Description Tag.
        /// </summary>
        public const string AttriShowDescription = "SHOWDESCRIPTION";
        /// <summary>
        /// The Show Publication Tag.
        /// </summary>
        public const string AttriShowPublication = "SHOWPUBLICATIONDATE";
        /// <summary>
        /// The Syndicated Date Format Tag.
        /// </summary>
        public const string AttriSyndicatedDateFormat = "SYNDICATEDDATEFORMAT";
        /// <summary>
        /// The Text Format Variable Tag.
        /// </summary>
        public const string AttriTextFormatVariable = "TEXTFORMATVARIABLE";
        /// <summary>
        /// The HTML URL Tag.
        /// </summary>
        public const string AttriUrl = "URL";
        /// <summary>
        /// The HTML Allow Pops Tag.
        /// </summary>
        public const string AttriAllowPopups = "ALLOWPOPUPS";
        /// <summary>
        /// The HTML Show Scroll bars Tag.
        /// </summary>
        public const string AttriShowScrollbars = "SHOWSCROLLBARS";
        /// <summary>
        /// The HTML Scroll Text Tag.
        /// </summary>
        public const string AttriScrollText = "SCROLLSTEXT";
        /// <summary>
        /// The Effect Data.
        /// </summary>
        public const string AttriEffectData = "EFFECTDATA";
        /// <summary>
        /// The Pause Region Tag.
        /// </summary>
        public const string AttriPauseRegion = "PAUSEREGION";
        /// <summary>
        /// The Auto Highlight Tag.
        /// </summary>
        public const string AttriAutoHighlight = "AUTOHIGHLIGHT";
        /// <summary>
        /// The HighlightTimeout Tag.
        /// </summary>
        public const string AttriHighlightBandsTimeout = "HIGHLIGHTTIMEOUT";
        /// <summary>
        /// The HighlightInterval Tag.
        /// </summary>
        public const string AttriHighlightBandsInterval = "HIGHLIGHTINTERVAL";
        /// <summary>
        /// The HighlightInteractive Setting Tag.
        /// </summary>
        public const string AttriHighlightBandsInteractive = "HIGHLIGHTINTERACTIVE";
        /// <summary>
        /// The alternate content guid Tag.
        /// </summary>
        public const string AttriAltContentGuid = "ALTERNATECONTENTGUID";
        /// <summary>
        /// The Reset Content Tag.
        /// </summary>
        public const string AttriResetContent = "RESETCONTENT";
        /// <summary>
        /// The Paging style tag.
        /// </summary>
        public const string AttriPagingStyle = "PAGINGSTYLE";
        /// <summary>
        /// The Clip to Regions Tag.
        /// </summary>
        public const string AttriClipToRegion = "CLIPTOREGION";
        /// <summary>
        /// The Wait Destroy for transition Tag.
        /// </summary>
        public const string AttriWaitDestroyForTransition = "WAITNEXTTRANSITION";
        /// <summary>
        /// The Transition In is Copy Transition Out Tag.
        /// </summary>
        public const string AttriTranOutIsCopyTransIn = "TRANSITIONINCOPYOUT";
        /// <summary>
        /// The Scheduled Content guid Tag.
        /// </summary>
        public const string AttriScheduledContent = "SCHEDULEDCONTENTGUID";
        /// <summary>
        /// The General Content guid Tag.
        /// </summary>
        public const string AttriGeneralContent = "GENERALCONTENTGUID";
        /// <summary>
        /// The behaviors run when an item plays.
        /// </summary>
        public const string AttriPlayBehaviors = "PLAYBEHAVIORS";
        /// <summary>
        /// The behaviors run when an item is clicked.
        /// </summary>
        public const string AttriClickBehaviors = "CLICKBEHAVIORS";
        /// <summary>
        /// Channel Subscription guid.
        /// </summary>
        public const string AttriChannelSubscriptionGuid = "CHANNELSUBSCRIPTIONGUID";
        /// <summary>
        /// The Channel Id.
        /// </summary>
        public const string AttriChannelId = "CHANNELID";
        /// <summary>
        /// The Channel's Event name.
        /// </summary>
        public const string AttriChannelEventName = "CHANNELEVENTNAME";
        /// <summary>
        /// The Channels Done event name.
        /// </summary>
        public const string AttriChannelsDoneEventName = "CHANNELDONEEVENTNAME";
        /// <summary>
        /// The Channel Ref Id.
        /// </summary>
        public const string AttriChannelRefId = "CHANNELREFERENCEID";

        
        
        /// <summary>
        /// The edge trigger value tag.
        /// </summary>
        public const string ValueEdge = "EDGE";
        /// <summary>
        /// The threshold trigger value Tag.
        /// </summary>
        public const string ValueThreshold = "THRESHOLD";
        /// <summary>
        /// The on item done trigger Tag.
        /// </summary>
        public const string ValueItemDone = "ONITEMDONE";
        /// <summary>
        /// The on region done trigger Tag.
        /// </summary>
        public const string ValueRegionDone = "ONREGIONDONE";
        /// <summary>
        /// The on qualified region done Tag.
        /// </summary>
        public const string ValueQualifiedRegionDone = "ONQUALIFIEDREGIONDONE";
        /// <summary>
        /// The on Item Transition Done Tag.
        /// </summary>
        public const string ValueItemTransitionDone = "ONITEMTRANSITIONDONE";
        /// <summary>
        /// The on Region Transition Done Tag.
        /// </summary>
        public const string ValueRegionTransitionDone = "ONREGIONTRANSITIONDONE";
        /// <summary>
        /// The movie sync trigger Tag.
        /// </summary>
        public const string ValueMovieSyncEvent = "MOVIESYNC";
        /// <summary>
        /// The Movie Play Tag
        /// </summary>
        public const string ValueMoviePlay = "PLAY";
        /// <summary>
        /// The Movie pause tag.
        /// </summary>
        public const string ValueMoviePause = "PAUSE";
        /// <summary>
        /// The Flipper scale mode tag.
        /// </summary>
        public const string ValueFlipper = "FLIPPER";
        /// <summary>
        /// The Spinner scale mode tag.
        /// </summary>
        public const string ValueSpinner = "SPINNER";
        /// <summary>
        /// The wheel scale mode tag.
        /// </summary>
        public const string ValueWheel = "WHEEL";
        /// <summary>
        /// The Top to bottom ticker scale mode tag.
        /// </summary>
        public const string ValueTop2Bottom = "TOPTOBOTTOM";
        /// <summary>
        /// The bottom to top ticker scale mode tag.
        /// </summary>
        public const string ValueBottom2Top = "BOTTOMTOTOP";
        /// <summary>
        /// The volume mute value.
        /// </summary>
        public const string ValueVolumeMute = "0";
        /// <summary>
        /// The script scope Tag. This is the default.
        /// </summary>
        public const string ValueScopeScript = "SCRIPT";
        /// <summary>
        /// The global scope Tag.
        /// </summary>
        public const string ValueScopeGlobal = "GLOBAL";
        /// <summary>
        /// The resend events action tag.
        /// </summary>
        public const string ValueResendEvents = "RESENDSCRIPTEVENTS";
        /// <summary>
        /// The true boolean check value.
        /// </summary>
        public const string ValueTrue = "TRUE";
        /// <summary>
        /// The false boolean check value.
        /// </summary>
        public const string ValueFalse = "FALSE";
        
        
        /// <summary>
        /// The Event Receiver item type tag.
        /// </summary>
        public const string ItemTypeEventReceiver = "EventReceiver";
        /// <summary>
        /// The Event Sender item type tag.
        /// </summary>
        public const string ItemTypeEventSender = "EventSender";
        /// <summary>
        /// The Image item type tag.
        /// </summary>
        public const string ItemTypeImage = "Image";
        /// <summary>
        /// The progressive event receiver item type tag.
        /// </summary>
        public const string ItemTypeZalvaTroProgressive = "ZalvaTroProgressive";
        /// <summary>
        /// The Live Data item type tag.
        /// </summary>
        public const string ItemTypeZalvaTroLiveData = "ZalvaTroLiveData";
        /// <summary>
        /// The Clock item type tag.
        /// </summary>
        public const string ItemTypeZalvaTroClock = "ZalvaTroClock";
        /// <summary>
        /// The Control pad item type tag.
        /// </summary>
        public const string ItemTypeZalvaTroPad = "ZalvaTroControlPad";
        /// <summary>
        /// The Content feed item type tag.
        /// </summary>
        public const string ItemTypeZalvaTroContentFeed = "ZalvaTroContentFeed";
        /// <summary>
        /// The Ticker item type tag.
        /// </summary>
        public const string ItemTypeTicker = "Ticker";
        /// <summary>
        /// The Movie item type tag.
        /// </summary>
        public const string ItemTypeMovieFile = "Movie";
        /// <summary>
        /// The Odometer item type tag.
        /// </summary>
        public const string ItemTypeOdometer = "Odometer";
        /// <summary>
        /// The Region Root item type tag.
        /// </summary>
        public const string RegionRootItem = "REGIONITEM";
        /// <summary>
        /// The Panel item type tag.
        /// </summary>
        public const string ItemTypePanel = "Panel";
        /// <summary>
        /// The Rss item type tag.
        /// </summary>
        public const string ItemTypeRssText = "ZalvaTroRssText";
        /// <summary>
        /// The Rss Ticker item type tag.
        /// </summary>
        public const string ItemTypeRssTicker = "ZalvaTroRssTicker";
        /// <summary>
        /// The Streaming Movie item type tag.
        /// </summary>
        public const string ItemTypeMovieStreaming = "StreamingVideo";
        /// <summary>
        /// The Text item type tag.
        /// </summary>
        public const string ItemTypeText = "Text";
        /// <summary>
        /// The Slot item type tag.
        /// </summary>
        public const string ItemTypeSlot = "ZalvaTroSlot";
        /// <summary>
        /// The HTML item type tag.
        /// </summary>
        public const string ItemTypeHtml = "ZalvaTroHtml";
        /// <summary>
        /// The Way Finding item type tag.
        /// </summary>
        public const string ItemTypeWayFind = "ZalvaTroWayFind";
        /// <summary>
        /// The Channel Subscription item type tag.
        /// </summary>
        public const string ItemTypeChannelSubscription = "ZalvaTroChannelSubscription";
        /// <summary>
        /// The Script Engine item type tag.
        /// </summary>
        public const string ItemTypeScriptEngine = "ScriptEngine";

        /// <summary>
        /// The Start Progressive Event Win type.
        /// </summary>
        public const string EventProgressive_StartWin = "Win_";
        /// <summary>
        /// The Start Progressive Event Clear type.
        /// </summary>
        public const string EventProgressive_StartClear = "Clear_";
        /// <summary>
        /// The Progressive Communication Established type.
        /// </summary>
        public const string EventProgressive_Comms = "Comms_Established";
        /// <summary>
        /// The Progressive Communication Lost to Host Type.
        /// </summary>
        public const string EventProgressive_LostComms = "Comms_Lost";

        /// <summary>
        /// Device running remote viewer for deployment.
        /// </summary>
        public const string Deploy_Machine = "DeployMachine";
        /// <summary>
        /// Device running remote viewer deployment Id.
        /// </summary>
        public const string Deploy_MachineDeploymentId = "DeployMachineDeploymentId";
        /// <summary>
        /// The Channel Reference Id of the device running remote viewer for deployment
        /// </summary>
        public const string Deploy_ChannelRefId = "ChannelReferenceId";
        /// <summary>
        /// If Device running remote viewer for deployment is ZalvaTro Device.
        /// </summary>
        public const string Deploy_MachineIsZalvatroDeployment = "DeployMachineIsZalvatroDeployment";
        /// <summary>
        /// Not Currently Supported.
        /// </summary>
        public const string Deploy_ScheduledRegion = "ScheduledRegionGuid";
        /// <summary>
        /// Not Currently Supported.
        /// </summary>
        public const string Deploy_ScheduledTemplateFormat = "ScheduledTemplateFormat";
        /// <summary>
        /// Not Currently Supported.
        /// </summary>
        public const string Deploy_ScheduledTemplateIndex = "ScheduledTemplateIndex";
        /// <summary>
        /// The Menu Template variable keyword.
        /// </summary>
        public const string MenuVarKeyWord = "_IS_MOBILE_MENU_TEMPLATE";
        
        /// <summary>
        /// Minimum value Event priority.
        /// </summary>
        public static readonly int MinimumEventPriority = 0xff;
        /// <summary>
        /// Maximum value Event Priority.
        /// </summary>
        public static readonly int MaximumEventPriority = 0;
    }
}
