/*
 * Executes playlist script statements against an IPlaylistPlayer. Execute matches the statement's
 * method name in a fixed order and checks argument counts for most methods. On a count mismatch it
 * logs a warning and returns false; otherwise it forwards the arguments to the player. Names it
 * does not match go to the expanded-handler depot. Command adds a second level of dispatch on its
 * first argument, and PlayTemplate resolves a template by name and index before playing it.
 * Dispose clears the player and template references.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using ZalvaTro.Contracts.Players;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;

using RENRORIX.RENRORIXDownload.ZalvaTroScripting;

namespace RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers
{
    public class PlaylistScriptHandler : IPlaylistScriptHandler
    {
        #region locals
        IPlaylistPlayer _player;
        /// <summary>
        /// Holds at most one template: AddTemplate sets it and RemoveTemplate clears it, whatever
        /// name is passed to either.
        /// </summary>
        ITemplateScriptHandler _Template;
        /// <summary>
        /// May be null, in which case ExpandedScripting drops unmatched statements.
        /// </summary>
        readonly IExpandedScriptHandlerDepot _ExpandedScriptHandlerDepot;
        #endregion locals
        #region public properties
        public IPlaylistPlayer PlaylistPlayer
        {
            get { return _player; }
        }

        public ITemplateScriptHandler TemplatePlayer
        {
            get { return _Template; }
        }

        #endregion public properties
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="player"></param>
        /// <param name="depot"></param>
        public PlaylistScriptHandler(IPlaylistPlayer player, IExpandedScriptHandlerDepot depot)
        {
            // The template slot starts empty, and only AddTemplate fills it.
            _player = player;
            _ExpandedScriptHandlerDepot = depot;
        }

        public IExpandedScriptHandlerDepot ScriptHandlerDepot
        {
            get { return _ExpandedScriptHandlerDepot; }
        }

        /// <summary>
        /// The playlist script handler should never handle plugin methods. So just punt.
        /// Interface requirement.
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public bool ExecuteScriptForPlugin(IScriptStatement statement)
        {
            return false;
        }

        /// <summary>
        /// The workhorse of the player scripting system.
        /// Parses the script method name and runs the matching player command.
        /// Methods that are not recognized here are passed on to the expanded script handlers.
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public bool Execute(IScriptStatement statement)
        {
            // Every failed check sets false explicitly, and results from the player pass through
            // unchanged, so false can also be the player's own return value.
            bool result = false;
            if (statement.MethodEquals("SetLanguage"))
            {
                // The branches up to UnsetVariable check the count through ArgCountEquals, while
                // LaunchApp, Download, ShowToast and ShowNotification below test Args.Length as a
                // minimum.
                if (statement.ArgCountEquals(1))
                {
                    result = _player.SetLanguage(statement.Args[0]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetLanguage.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("SetVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    result = _player.SetVariable(statement.Args[0], statement.Args[1]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetVariable.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("SetPersistentVariable"))
            {
                if (statement.ArgCountEquals(2))
                {
                    result = _player.SetPersistentVariable(statement.Args[0], statement.Args[1]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to SetPersistentVariable.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("UnsetPersistentVariable"))
            {
                if (statement.ArgCountEquals (1))
                {
                    result = _player.UnsetPersistentVariable(statement.Args[0]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetPersistentVariable.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("TogglePersistentVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    result = _player.TogglePersistentVariable(statement.Args[0]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to TogglePersistentVariable.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("ToggleVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    result = _player.ToggleVariable(statement.Args[0]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ToggleVariable.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("ExecuteCommand"))
            {
                // ExecuteCommand and Command do no count check here; the whole argument array is
                // passed on, and Command handles an empty one itself.
                result = this.ExecuteCommand(statement.Args);
            }
            else if (statement.MethodEquals("Command"))
            {
                result = this.Command(statement.Args);
            }
            else if (statement.MethodEquals("UnsetVariable"))
            {
                if (statement.ArgCountEquals(1))
                {
                    result = _player.UnsetVariable(statement.Args[0]);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to UnsetVariable.");
                    result = false;
                }
            }
            // not managed by the Playlist Scripting Engine
            else if (statement.MethodEquals("ResetIdleTimer"))
            {
                // No arguments are read, so any that are supplied are ignored.
                _player.ResetIdleTimer();
                result = true; //can't tell if anything was actually reset by us
            }
            else if (statement.MethodEquals("Restart"))
            {
                _player.Restart();
                result = true; //can't tell if anything was actually reset by us
            }
            else if (statement.MethodEquals("Speak"))
            {
                // Speak, SendMail and LogReportData hand the raw argument array to the player with
                // no count check here.
                result = _player.SpeakFromScript(statement.Args);
            }
            else if (statement.MethodEquals("SendMail"))
            {
                result = _player.SendMailFromScript(statement.Args);
            }
            else if (statement.MethodEquals("LogReportData"))
            {
                result = _player.LogReportData(statement.Args);
            }
            else if (statement.MethodEquals("PlayTemplate"))
            {
                result = ExecutePlayTemplate(statement);
            }
            else if (statement.MethodEquals("PlayApp"))
            {
                result = ExecutePlayApp(statement);
            }
            else if (statement.MethodEquals("LaunchApp"))
            {
                if (statement.Args.Length >= 2)
                {
                    // Args[0] is passed on its own and also stays in the full array given as the
                    // second argument.
                    result = _player.LaunchApp(statement.Args[0], statement.Args);
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to LaunchApp.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("Download"))
            {
                if (statement.Args.Length >= 1)
                {
                    // Only the first argument is positional. Filename, title and description are
                    // looked up by name among all the arguments, with null passed as the fallback
                    // for each.
                    result = _player.Download(statement.Args[0], CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("filename", statement.Args, null), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("title", statement.Args, null), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("description", statement.Args, null));
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to Download.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("ShowToast"))
            {
                if (statement.Args.Length >= 1)
                {
                    result = _player.ShowToast(statement.Args[0], CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("length", statement.Args, null), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("location", statement.Args, null));
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ShowToast.");
                    result = false;
                }
            }
            else if (statement.MethodEquals("ShowNotification"))
            {
                if (statement.Args.Length >= 2)
                {	
                    // Defaults to true when showoverapp is absent or empty. Boolean.TryParse sets
                    // its out value to false on failure, so a value that does not parse as true or
                    // false, such as "yes", gives false rather than the default.
                    bool showOverApp = true;
                    string t = CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("showoverapp", statement.Args, null);
                    if (!string.IsNullOrEmpty(t))
                        Boolean.TryParse(t, out showOverApp);

                    // Tag and sound are given "(defaultTag)" and "default" as their fallbacks when
                    // looked up by name.
                    result = _player.ShowNotification(statement.Args[0], statement.Args[1], showOverApp, CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("tag", statement.Args, "(defaultTag)"), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("sound", statement.Args, "default"));
                }
                else
                {
                    Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to ShowNotification. Expected 2.");
                    result = false;
                }
            }
            else
            {
                // Unmatched names reach the depot, but Execute then reports false even if a
                // handler there ran the statement.
                result = ExpandedScripting(statement);
            }
            return result;
        }

        public bool ExecuteCommand(string[] args)
        {
            return _player.ExecuteCommand(args);
        }



        /// <summary>
        /// Returns false for an empty array, for an unknown first argument, and for SENDREADERID or
        /// SETCHANNEL with no further arguments.
        /// </summary>
        bool Command(string[] args)
        {
            bool result = false;
            if (args.Length >= 1)
            {
                // The sub-command name is compared after invariant upper-casing, so "setchannel"
                // and "SetChannel" both match.
                switch (args[0].ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "SENDREADERID":
                        if (args.Length > 1)
                        {
                            // The second argument has a leading ReaderId= prefix and its
                            // surrounding quotes stripped first; see GetFieldValue.
                            result = ReaderIdInput(this.GetFieldValue(args[1], "ReaderId="));
                        }
                        break;
                    case "SETCHANNEL":
                        // With three or more arguments, duration and end time are also looked up
                        // by name. With exactly two, only ChannelId is used.
                        if (args.Length > 2)
                        {
                            result = SetChannel(CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("ChannelId", args, null), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("Duration", args, null), CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("EndTime", args, null));
                        }
                        else if (args.Length > 1)
                        {
                            result = SetChannel(CommonShared.MiscUtilityFunctions.GetVariableFromArgsWithName("ChannelId", args, null));
                        }
                        break;
                    case "RESTARTMAINDEPLOYMENT":
                        result = RestartMainDeployment();
                        break;
                }
            }
            return result;
        }

        #region templatescripttarget methods
        /// <summary>
        /// required by interface
        /// </summary>
        /// <param name="template"></param>
        public void AddTemplate(string name, ITemplateScriptHandler template)
        {
            // Replaces any earlier template, and the name is not used.
            _Template = template;
        }

        /// <summary>
        /// required by interface
        /// </summary>
        /// <param name="name"></param>
        public void RemoveTemplate(string name)
        {
            _Template = null;
        }

        /// <summary>
        /// Contains the logic for the PlayTemplate scripting method.
        /// Looks up the scheduled template by name and optional index and asks the player to play it.
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        bool ExecutePlayTemplate(IScriptStatement statement)
        {
            // Accepts exactly one or two arguments: the template name and an optional index, which
            // defaults to 0.
            if (!(statement.ArgCountEquals(1) || statement.ArgCountEquals(2)))
            {
                Logger.Warn("PlaylistPlayer: Incorrect number of arguments passed to PlayTemplate.");
                return false;
            }
            string templateName = statement.Args[0];
            // this syntax is a little messy, but you have access to zero or one arguments by default 
            // (in the interest of compatibility). found out later that you could acutally get two (just not via the designer drop downs and a + sign
            // add the second argument if you want access to it.
            int index = 0;
            if (statement.ArgCountEquals(2))
            {
                // TryParse already leaves index at 0 on failure; the assignment keeps that
                // explicit.
                if (!Int32.TryParse(statement.Args[1], out index))
                {
                    Logger.WarnFormat("PlaylistPlayer: Invalid index argument passed to PlayTemplate: \"{0}\". Using 0.", statement.Args[1]);
                    index = 0;
                }
            }
            int index_actual;
            // The player reports the index it resolved in index_actual, and a result that is not
            // ScheduledContent counts as not found.
            ScheduledContent template = _player.FindScheduledTemplate(templateName, index, out index_actual) as ScheduledContent;
            if (template == null)
            {
                Logger.WarnFormat("PlaylistPlayer: No template found with the name: \"{0}\". Ignoring PlayTemplate script.", templateName);
                return false;
            }

            // When the resolved index differs from the requested one, nothing is played but true
            // is still returned, just as after a successful play. For example, asking for index 3
            // when the lookup resolves index 1 logs a warning and plays nothing.
            if (index != index_actual)
            {
                Logger.WarnFormat("PlaylistPlayer: Invalid index argument passed to PlayTemplate: \"{0}\".", statement.Args[1]);
            }
            else
                _player.PlayTemplate(template.ContentUniqueId.ToString(), index_actual);
            return true;
        }

        /// <summary>
        /// The PlayApp scripting method is accepted but does nothing.
        /// </summary>
        /// <param name="statement"></param>
        /// <returns>Always true</returns>
        bool ExecutePlayApp(IScriptStatement statement)
        {
            return true;
        }
        #endregion templatescripttarget methods



        #region disposable
        /// <summary>
        /// pretty minimal
        /// </summary>
        public void Dispose()
        {
            // Releases references only; the readonly depot is kept.
            _player = null;
            _Template = null;
        }
        #endregion disposable

        /// <summary>
        /// See if there is an expanded script handler that understands this and if so
        /// pass the statement to it.
        /// </summary>
        /// <param name="statement"></param>
        /// <returns>Always false</returns>
        private bool ExpandedScripting(IScriptStatement statement)
        {
            if (_ExpandedScriptHandlerDepot != null)
            {
                // The statement's Target and the player go to the depot along with the statement
                // itself.
                _ExpandedScriptHandlerDepot.ExecuteScript(statement.Target, this.PlaylistPlayer, statement);
            }
            return false;
        }

        /// <summary>
        /// Returns arg unchanged unless it starts with namePlusEqual, ignoring case. In that case
        /// the prefix is cut off, and quotes are removed only when the rest is longer than two
        /// characters and both starts and ends with a double quote. For example, ReaderId="1234"
        /// gives 1234 and readerid=42 gives 42, while ReaderId="" keeps its two quote characters.
        /// </summary>
        private string GetFieldValue(string arg, string namePlusEqual)
        {
            string result = arg;
            if (string.IsNullOrEmpty(arg) == false && string.IsNullOrEmpty(namePlusEqual) == false)
            {
                if (arg.StartsWith(namePlusEqual, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = arg.Substring(namePlusEqual.Length);
                    if (string.IsNullOrEmpty(result) == false)
                    {
                        if (result.Length > 2)
                        {
                            if (result[0] == '\"' && result[result.Length - 1] == '\"')
                            {
                                result = result.Substring(1, result.Length - 2);
                            }
                        }
                    }
                }
            }
            return result;
        }

        public bool ReaderIdInput(string id)
        {
            return _player.ReaderId(id);
        }

        /// <summary>
        /// This helper and the two below only forward to the player and return its result.
        /// </summary>
        private bool SetChannel(string channelId)
        {
            return _player.SetChannel(channelId);
        }

        private bool SetChannel(string channelId, string duration, string endTime)
        {
            return _player.SetChannel(channelId, duration, endTime);
        }

        private bool RestartMainDeployment()
        {
            return _player.RestartMainDeployment();
        }
    }
}
