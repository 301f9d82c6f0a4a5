/*
 * Routes script statements aimed at one piece of content to the content player it wraps, and keeps
 * that handler registered with its host region. The constructor registers the handler with the
 * region under the player's FriendlyName. Execute matches the statement's method name against a
 * fixed chain of commands, checks the argument count for each one, and forwards the arguments to
 * the matching IContentPlayer call. The private helpers turn raw string arguments into field
 * labels, band lists and DynamicUrl requests. Dispose undoes the registration and drops both
 * references, after which Execute does nothing and returns false.
 */
using System;
using System.Linq;
using CommonShared;
using ZalvaTro.Contracts.Players;
using log4net;
using ContentManager.DataModel;

namespace Signage.Contents
{
    public class ContentScriptHandler : IContentScriptHandler
    {
        /// <summary>
        /// The wrapped player. Every command in Execute goes through it, and Execute checks it for
        /// null once at the top, so the individual branches never recheck it.
        /// </summary>
        public IContentPlayer _player { get; protected set; }
        /// <summary>
        /// The region this content belongs to. It is used for registration and removal, and by
        /// ExecuteCommand to reach the playlist player through TemplatePlayer.
        /// </summary>
        public IRegionScriptHandler HostRegionPlayer { get; protected set; }

        /// <summary>
        /// Both references are stored before the null check, so a handler built with a null region
        /// still forwards commands to its player; it just never appears in the region's content
        /// list.
        /// </summary>
        public ContentScriptHandler(IRegionScriptHandler region, IContentPlayer player)
        {
            HostRegionPlayer = region;
            _player = player;

            // Registration needs both objects, because the key is the player's FriendlyName. When
            // either is missing, the handler stays unregistered and only a warning is logged.
            if (HostRegionPlayer != null && _player != null)
            {
                HostRegionPlayer.AddContent(_player.FriendlyName, this);
            }
            else
            {
                // The name is empty when the player itself is null, since there is no FriendlyName
                // to report.
                Logging.Logger.WarnFormat("Unable to add content with name \"{0}\" since there is no region. Ignoring script command.", _player != null ? _player.FriendlyName : string.Empty);
                return;
            }
        }

        /// <summary>
        /// Returns true only when a command was recognised, had an accepted argument count, and the
        /// player call reported success; Url, UrlAsync, HighlightRows and SetMaxZoom report true as
        /// soon as the call is made. Unknown commands and bad argument counts log a warning and
        /// return false instead of throwing.
        /// </summary>
        public bool Execute(IScriptStatement statement)
        {
            bool success = false;

            // After Dispose, or when no player was supplied, every statement falls through to
            // false without any logging.
            if (_player != null)
            {
                if (statement.MethodEquals("Setargument"))
                {
                    if (statement.ArgCountEquals(2))
                    {
                        success = _player.SetArgument(statement.Args[0], statement.Args[1]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetArgument.");
                    }
                }
                else if (statement.MethodEquals("Print"))
                {
                    // Print passes the whole argument array through unchecked, so the player
                    // decides what an empty or null argument list means.
                    success = _player.PrintFromScript(statement.Args);
                }
                else if (statement.MethodEquals("ExecuteCommand"))
                {
                    Logging.Logger.Warn("Content.ExecuteCommand has been deprecated. Please use Player.ExecuteCommand instead.");
                    // Every link from region to template to playlist player must exist; if any is
                    // null the command is skipped and success stays false, after the deprecation
                    // warning has already been logged.
                    if (HostRegionPlayer != null && HostRegionPlayer.TemplatePlayer != null && HostRegionPlayer.TemplatePlayer.PlaylistPlayer != null)
                    {
                        success = HostRegionPlayer.TemplatePlayer.PlaylistPlayer.ExecuteCommand(statement.Args);
                    }
                }
                else if (statement.MethodEquals("Seek"))
                {
                    success = _player.Seek(statement);
                }
                else if (statement.MethodEquals("Url"))
                {
                    // UrlFromArgs returns null only when there is no first argument, so a null
                    // here means the statement had no URI at all.
                    DynamicUrl url = UrlFromArgs(statement.Args);
                    if (url != null)
                    {
                        _player.AccessUrl(url);
                        success = true;
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to Url.");
                    }
                }
                else if (statement.MethodEquals("UrlAsync"))
                {
                    DynamicUrl url = UrlFromArgs(statement.Args);
                    if (url != null)
                    {
                        _player.AccessUrlAsync(url);
                        success = true;
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to UrlAsync.");
                    }
                }
                else if (statement.MethodEquals("HighlightRows"))
                {
                    // HighlightRows gets the raw argument array with no count check, and success
                    // is reported without a result from the player.
                    _player.HighlightRows(statement.Args);
                    success = true;
                }
                else if (statement.MethodEquals("SeekBy"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.SeekBy(statement.Args[0]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SeekBy.");
                    }
                }
                else if (statement.MethodEquals("SeekTo"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.SeekTo(statement.Args[0]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SeekTo.");
                    }
                }
                else if (statement.MethodEquals("Play"))
                {
                    success = _player.Play();
                }
                else if (statement.MethodEquals("Stop"))
                {
                    success = _player.Stop();
                }
                else if (statement.MethodEquals("Pause"))
                {
                    success = _player.Pause();
                }
                else if (statement.MethodEquals("TogglePlay"))
                {
                    success = _player.TogglePlay();
                }
                else if (statement.MethodEquals("ToggleMute"))
                {
                    success = _player.ToggleMute();
                }
                else if (statement.MethodEquals("SetMute"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.SetMute(statement.Args[0]);
                    }
                    else if (statement.ArgCountEquals(0))
                    {
                        // With no argument, SetMute means mute, so the string "true" is passed
                        // exactly as a script would have written it.
                        success = _player.SetMute("true");
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetMute.");
                    }
                }
                else if (statement.MethodEquals("SetBalance"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.SetBalance(statement.Args[0]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetBalance.");
                    }
                }
                else if (statement.MethodEquals("SetVolume"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.SetVolume(statement.Args[0]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetVolume.");
                    }
                }
                else if (statement.MethodEquals("FieldSeekTo"))
                {
                    if (statement.ArgCountEquals(2))
                    {
                        // In the Field* commands the first argument names the field and may carry
                        // a "label=" prefix. An optional last argument lists bands; when it is
                        // absent, null is passed as the band list.
                        success = _player.FieldSeekTo(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], null);
                    }
                    else if (statement.ArgCountEquals(3))
                    {
                        success = _player.FieldSeekTo(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], BandsFromArgs(statement.Args[2]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldSeekTo.");
                    }
                }
                else if (statement.MethodEquals("FieldSeekBy"))
                {
                    if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldSeekBy(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], null);
                    }
                    else if (statement.ArgCountEquals(3))
                    {
                        success = _player.FieldSeekBy(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], BandsFromArgs(statement.Args[2]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldSeekBy.");
                    }
                }
                else if (statement.MethodEquals("FieldPlay"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.FieldPlay(GetFieldLabelNameFromArg(statement.Args[0]), null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldPlay(GetFieldLabelNameFromArg(statement.Args[0]), BandsFromArgs(statement.Args[1]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldPlay.");
                    }
                }
                else if (statement.MethodEquals("FieldTogglePlay"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.FieldTogglePlay(GetFieldLabelNameFromArg(statement.Args[0]), null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldTogglePlay(GetFieldLabelNameFromArg(statement.Args[0]), BandsFromArgs(statement.Args[1]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldTogglePlay.");
                    }
                }
                else if (statement.MethodEquals("FieldStop"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.FieldStop(GetFieldLabelNameFromArg(statement.Args[0]), null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldStop(GetFieldLabelNameFromArg(statement.Args[0]), BandsFromArgs(statement.Args[1]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldStop.");
                    }
                }
                else if (statement.MethodEquals("FieldPause"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.FieldPause(GetFieldLabelNameFromArg(statement.Args[0]), null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldPause(GetFieldLabelNameFromArg(statement.Args[0]), BandsFromArgs(statement.Args[1]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldPause.");
                    }
                }
                else if (statement.MethodEquals("FieldToggleMute"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        success = _player.FieldToggleMute(GetFieldLabelNameFromArg(statement.Args[0]), null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldToggleMute(GetFieldLabelNameFromArg(statement.Args[0]), BandsFromArgs(statement.Args[1]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldToggleMute.");
                    }
                }
                else if (statement.MethodEquals("FieldSetMute"))
                {
                    if (statement.ArgCountEquals(1))
                    {
                        // With only the field label given, FieldSetMute mutes that field in all
                        // the given bands, using the same "true" default as SetMute. Two arguments
                        // add the mute value, and three add the bands.
                        success = _player.FieldSetMute(GetFieldLabelNameFromArg(statement.Args[0]), "true", null);
                    }
                    else if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldSetMute(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], null);
                    }
                    else if (statement.ArgCountEquals(3))
                    {
                        success = _player.FieldSetMute(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], BandsFromArgs(statement.Args[2]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldSetMute.");
                    }
                }
                else if (statement.MethodEquals("FieldSetBalance"))
                {
                    if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldSetBalance(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], null);
                    }
                    else if (statement.ArgCountEquals(3))
                    {
                        success = _player.FieldSetBalance(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], BandsFromArgs(statement.Args[2]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldSetBalance.");
                    }
                }
                else if (statement.MethodEquals("FieldSetVolume"))
                {
                    if (statement.ArgCountEquals(2))
                    {
                        success = _player.FieldSetVolume(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], null);
                    }
                    else if (statement.ArgCountEquals(3))
                    {
                        success = _player.FieldSetVolume(GetFieldLabelNameFromArg(statement.Args[0]), statement.Args[1], BandsFromArgs(statement.Args[2]));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to FieldSetVolume.");
                    }
                }
                else if (statement.MethodEquals("ShowRoute"))
                {
                    // ShowRoute accepts any number of arguments from one upwards and hands the
                    // whole array to the player.
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        success = _player.ShowRoute(statement.Args);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ShowRoute. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("PauseRoute"))
                {
                    success = _player.PauseRoute();
                }
                else if (statement.MethodEquals("ResumeRoute"))
                {
                    success = _player.ResumeRoute();
                }
                else if (statement.MethodEquals("ClearRoute"))
                {
                    success = _player.ClearRoute();
                }
                else if (statement.MethodEquals("ShowPopup"))
                {
                    // ShowPopup needs the popup name in Args[0] plus either a BreadcrumbIndex or
                    // both X and Y, looked up by name anywhere in the arguments. Fewer than two
                    // arguments fails at once.
                    bool shouldWarn = statement.Args == null || statement.Args.Length < 2;
                    string breadcrumbIndex = null;
                    bool breadcrumbIndexSpecified = false;
                    if (!shouldWarn)
                    {
                        breadcrumbIndex = MiscUtilityFunctions.GetVariableFromArgsWithName("BreadcrumbIndex", statement.Args);
                        breadcrumbIndexSpecified = breadcrumbIndex != null;
                        // Without a BreadcrumbIndex, at least three arguments are required (name,
                        // X, Y). For example, two arguments with no BreadcrumbIndex set shouldWarn
                        // here.
                        shouldWarn = !breadcrumbIndexSpecified && statement.Args.Length < 3;
                    }
                    string x = null;
                    string y = null;
                    bool xAndYSpecified = false;
                    // X and Y are only read when no BreadcrumbIndex was found, so a breadcrumb
                    // placement wins and x and y are passed as null.
                    if (!shouldWarn && !breadcrumbIndexSpecified)
                    {
                        x = MiscUtilityFunctions.GetVariableFromArgsWithName("X", statement.Args);
                        y = MiscUtilityFunctions.GetVariableFromArgsWithName("Y", statement.Args);
                        xAndYSpecified = x != null && y != null;
                        // Missing either X or Y is treated as a wrong argument count, even if
                        // three or more arguments were given.
                        shouldWarn = !xAndYSpecified;
                    }
                    if (!shouldWarn)
                    {
                        string alignment = null;
                        string offsetX = null;
                        string offsetY = null;
                        // Alignment and offsets are only looked for when there is room beyond the
                        // required arguments. For example, a breadcrumb popup with exactly 2
                        // arguments leaves them null, while 3 arguments trigger the lookups; an
                        // X/Y popup needs 4.
                        if ((breadcrumbIndexSpecified && statement.Args.Length >= 3) || (xAndYSpecified && statement.Args.Length >= 4))
                        {
                            alignment = MiscUtilityFunctions.GetVariableFromArgsWithName("Alignment", statement.Args);
                            offsetX = MiscUtilityFunctions.GetVariableFromArgsWithName("OffsetX", statement.Args);
                            offsetY = MiscUtilityFunctions.GetVariableFromArgsWithName("OffsetY", statement.Args);
                        }
                        // Every argument that was not found stays null here, and the player
                        // receives them in this fixed order.
                        success = _player.ShowPopup(statement.Args[0], x, y, breadcrumbIndex, alignment, offsetX, offsetY);
                    }
                    if (shouldWarn)
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ShowPopup. At least 2 required.");
                    }
                }
                else if (statement.MethodEquals("HidePopup"))
                {
                    if (statement.Args != null && statement.ArgCountEquals(1))
                    {
                        success = _player.HidePopup(statement.Args[0]);
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to HidePopup. 1 is required.");
                    }
                }
                else if (statement.MethodEquals("ScaleToFit") || statement.MethodEquals("AnimatedScaleToFit"))
                {
                    // One branch serves both the plain and the "Animated" spelling of each
                    // command; the prefix test ignores case, so "AnimatedScaleToFit" gives true
                    // and "ScaleToFit" gives false.
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null)
                    {
                        // Duration and easing are looked up by name and passed as whatever the
                        // lookup returns, so a missing one reaches the player as that result.
                        success = _player.ScaleToFit(animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ScaleToFit. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("PanTo") || statement.MethodEquals("AnimatedPanTo"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 2)
                    {
                        // A third positional argument is optional and passed as null when the
                        // statement has only two. Duration and easing are always looked up by
                        // name, even for the non-animated form.
                        success = _player.PanTo(statement.Args[0], statement.Args[1], statement.Args.Length >= 3 ? statement.Args[2] : null, animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to PanTo. At least 2 required.");
                    }
                }
                else if (statement.MethodEquals("PanToBreadcrumb") || statement.MethodEquals("AnimatedPanToBreadcrumb"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        // PanToBreadcrumb, ZoomBy, ZoomTo, RotateTo and RotateBy all take one
                        // required positional argument, followed by the named duration and easing.
                        success = _player.PanToBreadcrumb(statement.Args[0], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to PanToBreadcrumb. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomBy") || statement.MethodEquals("AnimatedZoomBy"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        success = _player.ZoomBy(statement.Args[0], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomBy. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomTo") || statement.MethodEquals("AnimatedZoomTo"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        success = _player.ZoomTo(statement.Args[0], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomTo. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomToBreadcrumb") || statement.MethodEquals("AnimatedZoomToBreadcrumb"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 2)
                    {
                        // ZoomToBreadcrumb needs two positional arguments, both taken from the
                        // front of the array.
                        success = _player.ZoomToBreadcrumb(statement.Args[0], statement.Args[1], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomToBreadcrumb. At least 2 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomAboutPoint") || statement.MethodEquals("AnimatedZoomAboutPoint"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 3)
                    {
                        // ZoomAboutPoint and ZoomToPoint take three required positional values and
                        // an optional fourth, which is null when the statement has exactly three
                        // arguments.
                        success = _player.ZoomAboutPoint(statement.Args[0], statement.Args[1], statement.Args[2], statement.Args.Length >= 4 ? statement.Args[3] : null, animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomAboutPoint. At least 3 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomToPoint") || statement.MethodEquals("AnimatedZoomToPoint"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 3)
                    {
                        success = _player.ZoomToPoint(statement.Args[0], statement.Args[1], statement.Args[2], statement.Args.Length >= 4 ? statement.Args[3] : null, animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomToPoint. At least 3 required.");
                    }
                }
                else if (statement.MethodEquals("ZoomToRect") || statement.MethodEquals("AnimatedZoomToRect"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 4)
                    {
                        // ZoomToRect takes four required positional values and an optional fifth;
                        // with exactly four arguments the fifth parameter is null.
                        success = _player.ZoomToRect(statement.Args[0], statement.Args[1], statement.Args[2], statement.Args[3], statement.Args.Length >= 5 ? statement.Args[4] : null, animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to ZoomToRect. At least 4 required.");
                    }
                }
                else if (statement.MethodEquals("RotateTo") || statement.MethodEquals("AnimatedRotateTo"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        success = _player.RotateTo(statement.Args[0], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to RotateTo. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("RotateBy") || statement.MethodEquals("AnimatedRotateBy"))
                {
                    bool animated = statement.Method.StartsWith("Animated", StringComparison.InvariantCultureIgnoreCase);
                    if (statement.Args != null && statement.Args.Length >= 1)
                    {
                        success = _player.RotateBy(statement.Args[0], animated, MiscUtilityFunctions.GetVariableFromArgsWithName("duration", statement.Args), MiscUtilityFunctions.GetVariableFromArgsWithName("easing", statement.Args));
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to RotateBy. At least 1 required.");
                    }
                }
                else if (statement.MethodEquals("SetMaxZoom"))
                {
                    // Exactly one argument is accepted; zero or two or more both end in the
                    // warning below.
                    if (statement.Args != null && statement.Args.Length == 1)
                    {
                        _player.SetMaxZoom(statement.Args[0]);
                        success = true;
                    }
                    else
                    {
                        Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetMaxZoom. At least 1 required.");
                    }
                }
                else
                {
                    // Any method name that is not matched above ends here and logs the raw method
                    // name, and success stays false.
                    Logging.Logger.WarnFormat("ContentPlayer: didn't understand script invocation \"{0}\".", statement.Method);
                }
            }

            // success is initialised to false, so every path that neither calls the player nor
            // sets it explicitly returns false.
            return success;
        }

        /// <summary>
        /// Strips the "label=" prefix from a field argument. For example, "label=Title" becomes
        /// "Title", and "Title" passes through unchanged. Null or empty input is returned as is.
        /// </summary>
        private string GetFieldLabelNameFromArg(string arg)
        {
            string label = arg;

            if (!string.IsNullOrEmpty(arg))
            {
                // string.Replace matches case-sensitively and removes every occurrence, so
                // "Label=Title" is left untouched and "label=label=X" becomes "X".
                label = arg.Replace("label=", string.Empty);
            }

            return label;
        }

        /// <summary>
        /// Turns a bands argument into a list of band names, or returns null when there is nothing
        /// to split. Null is the same value the Field* commands pass when the band argument is
        /// omitted.
        /// </summary>
        private string[] BandsFromArgs(string arg)
        {
            string[] bands = null;

            if (!string.IsNullOrEmpty(arg))
            {
                // Clean up the string
                string cleanBands = arg.ToUpper().Replace("BANDS=", string.Empty);

                // The argument is upper-cased before the prefix is removed, so "bands=a,b" and
                // "BANDS=A,B" both give ["A","B"], and the returned names are always upper case.
                // An argument of just "bands=" becomes empty here and yields null.
                if (!string.IsNullOrEmpty(cleanBands))
                {
                    // The split keeps empty entries and any spaces, so "A,,B" gives three
                    // elements, one of them empty.
                    bands = cleanBands.Split(',');
                }
            }

            return bands;
        }

        /// <summary>
        /// Builds a DynamicUrl from script arguments: the first is the address, and each later one
        /// is an option written as "method=", "username=" or "password=", with the prefix matched
        /// in any case. Unrecognised options are logged and skipped rather than failing the whole
        /// request.
        /// </summary>
        private DynamicUrl UrlFromArgs(string[] args)
        {
            if (args == null || args.Length < 1)
            {
                return null; // Need at least 1 arg for the URI.
            }

            // The first argument is always taken as the address, with no check of its content.
            DynamicUrl url = new DynamicUrl(args[0]);
            foreach (string arg in args.Skip(1))
            {
                // Later options overwrite earlier ones, so if "method=" appears twice the last
                // valid value wins.
                if (arg.StartsWith("method=", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The text after the prefix is converted by the downloader's parser. A null
                    // result means the name was not recognised, and the URL keeps the method it
                    // had before this argument.
                    Nullable<DynamicUrl.RequestMethod> method = RENRORIX.RENRORIXDownload.DynamicUrlDownloader.RequestMethodFromString(arg.Substring("method=".Length));
                    if (method.HasValue)
                    {
                        url.Method = method.Value;
                    }
                    else
                    {
                        Logging.Logger.Warn("UrlFromScriptArgs: didn't understand method \"" + arg + "\". Ignoring.");
                    }
                }
                else if (arg.StartsWith("username=", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Everything after the first "=" is kept, so "username=a=b" sets the username
                    // to "a=b", and "username=" sets it to an empty string.
                    url.Username = arg.Substring("username=".Length);
                }
                else if (arg.StartsWith("password=", StringComparison.CurrentCultureIgnoreCase))
                {
                    url.Password = arg.Substring("password=".Length);
                }
                else
                {
                    Logging.Logger.Warn("UrlFromScriptArgs: didn't understand arg \"" + arg + "\". Ignoring.");
                }
            }

            return url;
        }

        /// <summary>
        /// Unregisters from the region with the same FriendlyName key that the constructor used,
        /// then clears both references. After this, Execute returns false for every statement.
        /// </summary>
        public void Dispose()
        {
            if (HostRegionPlayer != null && _player != null)
            {
                // Removal only happens when both references are still set, which mirrors the
                // condition under which the constructor registered the handler.
                HostRegionPlayer.RemoveContent(_player.FriendlyName, this);
            }

            // Clear References
            _player = null;
            // Clearing the references lets the player and region be collected even if this handler
            // is still held somewhere; a second Dispose call finds both null and does nothing.
            HostRegionPlayer = null;
        }
    }
}
