/*
 * Holds the fixed keywords used by the script engine for sections, blocks, commands, inner
 * commands, attributes, attribute values and root item locations, plus two deployment keys and the
 * event priority bounds. Every member is a public const or static readonly field on a static
 * class, so callers read them by name and the class is never instantiated. Most texts are single
 * upper-case words. Several words appear twice (REGION, FONT and SCRIPT), so the meaning of such a
 * word depends on where it occurs in a script.
 */
using System;

namespace RENRORIX.ScriptEngineLib
{
    public static class ScriptTags
    {
        #region Declarations

        #region Main sections
        /// <summary>
        /// Shares its text with ValueScopeScript, so the string alone cannot tell the root tag from
        /// the script scope value.
        /// </summary>
        public const String ScriptMainTag = "SCRIPT";
        public const String DeploymentControlRegion = "PLAYLISTREGION";
        public const String DefinitionsSetBlock = "DEFINITIONSBLOCK";
        public const String RegionSetBlock = "REGIONSBLOCK";
        public const String ResourceSetBlock = "RESOURCESBLOCK";
        public const String FontSetBlock = "FONTSBLOCK";
        public const String EventSetBlock = "EVENTSBLOCK";
        public const String VariableSetBlock = "VARIABLESBLOCK";
        public const String QualificationsSetBlock = "QUALIFICATIONS";
        #endregion

        #region Script definition blocks
        /// <summary>
        /// RegionBlock and CmdRegion hold the same word, so a comparison against either constant
        /// matches both uses.
        /// </summary>
        public const String RegionBlock = "REGION";
        public const String ScriptBlockSetBlock = "SCRIPTBLOCKS";
        public const String AttributeBlock = "ATTRIBUTESBLOCK";
        #endregion

        #region Scrip blocks and commands
        public const String BlockConstruct = "CONSTRUCT";
        public const String BlockMain = "MAIN";
        public const String BlockError = "ERROR";

        #region Scrip blocks
        public const String CmdCreateItem = "CREATEITEM";
        public const String CmdAlterItem = "ALTERITEM";
        public const String CmdDestroyItem = "DESTROYITEM";
        public const String CmdTransitionItem = "TRANSITIONITEM";
        public const String CmdCreateRegion = "CREATEREGION";
        public const String CmdAlterRegion = "ALTERREGION";
        public const String CmdDestroyRegion = "DESTROYREGION";
        public const String CmdTransitionRegion = "TRANSITIONREGION";
        public const String CmdRegion = "REGION";
        public const String CmdWait = "WAIT";
        public const String CmdScriptBlock = "SCRIPTBLOCK";
        public const String CmdLoop = "LOOP";
        public const String CmdCall = "CALL";
        public const String CmdGoto = "GOTO";
        public const String CmdResource = "RESOURCE";
        public const String CmdFont = "FONT";
        public const String CmdDefine = "DEFINE";
        public const String CmdTrigEvent = "TRIGGEREVENT";
        public const String CmdRegionDone = "REGIONDONE";
        /// <summary>
        /// The keyword text for this command is CATEGORY, so it will not be found by searching
        /// scripts for LOOP.
        /// </summary>
        public const String CmdCategoryLoop = "CATEGORY";
        #endregion

        #region Inner commands
        public const String InnerVariable = "VARIABLE";
        public const String InnerEvent = "EVENT";
        #endregion

        #region Command attributes
        /// <summary>
        /// Attribute keywords often differ from their member names: AttriContentType is TYPE,
        /// AttriBlockName is SCRIPTBLOCKNAME and AttriWaitDestroyForTransition is
        /// WAITNEXTTRANSITION. Search scripts by the string value, not by the member name.
        /// </summary>
        public const String AttriDefineName = "DEFINENAME";
        public const String AttriHeight = "HEIGHT";
        public const String AttriName = "NAME";
        public const String AttriPriority = "PRIORITY";
        public const String AttriScope = "SCOPE";
        public const String AttriTriggerType = "TRIGGERTYPE";
        public const String AttriWidth = "WIDTH";
        /// <summary>
        /// ActionStack.PassArgumentsToItem upper-cases this text and uses it as the dictionary key
        /// when it forwards stored arguments to a content item.
        /// </summary>
        public const String AttriArguments = "ARGUMENTS";
        public const String AttriContentType = "TYPE";
        public const String AttriParent = "PARENT";
        public const String AttriCount = "COUNT";
        public const String AttriIncident = "INCIDENT";
        public const String AttriDuration = "DURATION";
        public const String AttriBlockName = "SCRIPTBLOCKNAME";
        public const String AttriValue = "VALUE";
        public const String AttriQualification = "QUALIFICATION";
        public const String AttriPanelScriptType = "PANELTYPE";
        public const String AttriVisible = "VISIBLE";
        public const String AttriFormatGuid = "FORMATGUID";
        public const String AttriFriendName = "FRIENDLYNAME";
        public const String AttriVariables = "VARIABLES";
        public const String AttriCheckOtherItems = "CHECKMOREITEMSONDONE";
        public const String AttriDepth = "DEPTH";
        public const String AttriWaitDestroyForTransition = "WAITNEXTTRANSITION";
        public const String AttriInvertTransDirection = "INVERTTRANSITIONENTERDIRECTION";
        public const String AttriIgnoreInteractivity = "IGNOREINTERACTIVITY";
        public const String AttriEngineDownload = "ENGINEDOWNLOAD";
        public const String AttriPauseRegion = "PAUSEREGION";
        #endregion

        #region Command attribute values
        public const String ValueEdge = "EDGE";
        public const String ValueThreshold = "THRESHOLD";
        public const String ValueItemDone = "ONITEMDONE";
        public const String ValueRegionDone = "ONREGIONDONE";
        public const String ValueQualifiedRegionDone = "ONQUALIFIEDREGIONDONE";
        public const String ValueParentRegion = "ONPARENTRUNNING";
        public const String ValueItemTransitionDone = "ONITEMTRANSITIONDONE";
        public const String ValueRegionTransitionDone = "ONREGIONTRANSITIONDONE";
        public const String ValueMovieSyncEvent = "MOVIESYNC";
        public const String ValueMoviePlay = "PLAY";
        public const String ValueMoviePause = "PAUSE";
        public const String ValueFlipper = "FLIPPER";
        public const String ValueSpinner = "SPINNER";
        public const String ValueWheel = "WHEEL";
        public const String ValueTop2Bottom = "TOPTOBOTTOM";
        public const String ValueBottom2Top = "BOTTOMTOTOP";
        /// <summary>
        /// Unlike the other values this one is numeric text, so it must be compared as the string
        /// "0".
        /// </summary>
        public const String ValueVolumeMute = "0";
        public const String ValueScopeScript = "SCRIPT";
        public const String ValueScopeGlobal = "GLOBAL";
        public const String ValueResendEvents = "RESENDSCRIPTEVENTS";
        /// <summary>
        /// These are upper case, while bool.ToString yields "True" and "False", so comparing them
        /// with a formatted bool needs upper-casing or a case-insensitive match.
        /// </summary>
        public const String ValueTrue = "TRUE";
        public const String ValueFalse = "FALSE";

        #endregion

        #region Region locations
        public const String RegionRootItem = "REGIONITEM";
        public const String TemplateRootItem = "TEMPLATEITEM";
        public const String PlaylistRootItem = "PLAYLISTITEM";
        public const String ScreenShotItem = "SCREENSHOT";
        #endregion

        #region new fontsubstitution fields

        /// <summary>
        /// Same text as CmdFont, so one word serves as both a command and an attribute.
        /// </summary>
        public const String AttriFont = "FONT";
        public const String AttriFontWeight = "FONTWEIGHT";
        public const String AttriFontStyle = "FONTSTYLE";
        public const String AttriFontStretch = "FONTSTRETCH";

        #endregion

        #region new machine type scheduling types

        /// <summary>
        /// These two keys are mixed case, unlike every other constant here, so code that
        /// upper-cases text before comparing will not match them unchanged.
        /// </summary>
        public const String Deploy_MachineIsZalvatroDeployment = "DeployMachineIsZalvatroDeployment";
        public const String Deploy_ScheduledTemplateIndex = "ScheduledTemplateIndex";

        #endregion

        #endregion

        /// <summary>
        /// The minimum is the larger number (255) and the maximum the smaller (0), so a numerically
        /// lower priority ranks higher. ActionStack starts and resets CurrentStackPriority at 255,
        /// the lowest rank. Being static readonly rather than const, these values are read at run
        /// time instead of being compiled into callers.
        /// </summary>
        public static readonly int MinimumEventPriority = 255;
        public static readonly int MaximumEventPriority = 0;

        #endregion
    }
}
