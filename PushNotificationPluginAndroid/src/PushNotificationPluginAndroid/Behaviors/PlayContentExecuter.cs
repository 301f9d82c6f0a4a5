using System;
using ZalvaTro.Contracts.Players;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Commands;

namespace PushNotificationPluginAndroid.Behaviors
{
    /// <summary>
    /// Turns a play content behavior into a region command and sends it to the notify item.
    /// </summary>
    public class PlayContentExecuter
    {
        /// <summary>
        /// This is where we take the RENRORIX.Contracts.IScriptEngineCommand returned from the script engine
        /// and pass it back.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify _Notify;

        /// <summary>
        /// the behavior manager and its children need to access literals in
        /// the Player class through this property
        /// </summary>
        public ZalvaTro.Download.ITextResolver TextResolverLocal { get; set; }

        /// <summary>
        /// Main constructor requires this.
        /// </summary>
        /// <param name="notify"></param>
        public PlayContentExecuter(RENRORIX.Contracts.IContentItemNotify notify)
        {
            _Notify = notify;
        }

        /// <summary>
        /// Process it.
        /// </summary>
        /// <param name="behavior"></param>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is PlayContentClickBehavior)
            {
                IScriptStackCommand c = ProcessBehavior(behavior as PlayContentClickBehavior);
                if (c != null && _Notify != null)
                {
                    _Notify.NotifyCommand(c);
                }
            }
        }

        /// <summary>
        /// Builds the region command (start, stop, advance, rewind, play or restart)
        /// for the address of the play content behavior.
        /// </summary>
        /// <param name="behavior"></param>
        private IScriptStackCommand ProcessBehavior(PlayContentClickBehavior behavior)
        {
            IScriptStackCommand cmd = null;

            // Flags are checked in order: start, end, advance, rewind. The first true flag decides
            // the command.
            if (behavior.Address.IsStartRegion)
            {
                StartRegionCommand startRegionCmd = new StartRegionCommand();
                // The region list holds the template id first, then the region id.
                startRegionCmd.RegionList = new string[]{behavior.Address.TemplateId,
                                    behavior.Address.RegionId };

                cmd = startRegionCmd;
            }
            else if (behavior.Address.IsEndRegion)
            {
                StopRegionCommand stopRegionCmd = new StopRegionCommand();

                stopRegionCmd.RegionList = new string[]{behavior.Address.TemplateId,
                                    behavior.Address.RegionId };

                cmd = stopRegionCmd;
            }
            else if (behavior.Address.IsAdvance)
            {
                AdvanceRegionContentCommand advCmd = new AdvanceRegionContentCommand();
                advCmd.RegionList = new string[]{behavior.Address.TemplateId,
                                    behavior.Address.RegionId };

                // Wrapping lets the region advance from its last item back to the first.
                advCmd.CanWrap = true;

                cmd = advCmd;
            }
            else if (behavior.Address.IsRewind)
            {
                RewindRegionContentCommand revCmd = new RewindRegionContentCommand();
                revCmd.RegionList = new string[]{behavior.Address.TemplateId,
                                    behavior.Address.RegionId };

                // Wrapping lets the region rewind from its first item to the last.
                revCmd.CanWrap = true;

                cmd = revCmd;
            }
            else
            {
                // With no region id, the template id names a playlist entry, or the all-zero id
                // requests a restart.
                if (string.IsNullOrEmpty(behavior.Address.RegionId))
                {
                    // The comparison ignores case, and a null TemplateId compares as not equal, so
                    // a playlist play is built.
                    if (!"00000000-0000-0000-0000-000000000000".Equals(behavior.Address.TemplateId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        PlayRegionContentCommand playCmd = new PlayRegionContentCommand();
                        playCmd.RegionList = new string[] { "PLAYLISTREGION" };
                        playCmd.ContentName = behavior.Address.TemplateId;
                        // The index picks the entry when several playlist items share the name.
                        playCmd.ContentIndex = behavior.Address.TemplateIndex;
                        playCmd.SearchType = PlayRegionCommand.SearchNameAttribute.FriendlyName;

                        cmd = playCmd;
                        if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                        {
                            PlayRegionContentCommand prCmd = cmd as PlayRegionContentCommand;
                            // Arguments are attached only when at least one pair exists.
                            prCmd.Arguments = ResolvedArguments(behavior.Arguments);
                        }
                    }
                    else
                    {
                        RestartRegionCommand restartCmd = new RestartRegionCommand();
                        restartCmd.RegionList = new string[] { "00000000-0000-0000-0000-000000000000" };

                        cmd = restartCmd;
                    }
                }
                else
                {
                    PlayRegionContentCommand playCmd = new PlayRegionContentCommand();

                    playCmd.RegionList = new string[]{  behavior.Address.TemplateId,
                                    behavior.Address.RegionId };
                    // Content is looked up by name within the template and region.
                    playCmd.ContentName = behavior.Address.ContentId;
                    playCmd.SearchType = PlayRegionCommand.SearchNameAttribute.FriendlyName;

                    cmd = playCmd;
                    if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                    {
                        PlayRegionContentCommand prCmd = cmd as PlayRegionContentCommand;
                        prCmd.Arguments = ResolvedArguments(behavior.Arguments);
                    }
                }
            }

            return cmd;
        }

        /// <summary>
        /// Resolves the markup in the argument values of a behavior
        /// and returns them serialized.
        /// </summary>
        /// <param name="originalContainer"></param>
        /// <returns></returns>
        public string ResolvedArguments(QueryContainer originalContainer)
        {
            // A fresh container is built so the behavior's own arguments are left unchanged.
            QueryContainer resolved = new QueryContainer();
            // Without a resolver or arguments, the serialized empty container is returned.
            if (originalContainer != null && TextResolverLocal != null)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in originalContainer.Pairs)
                {
                    resolved.Pairs[kvp.Key] = TextResolverLocal.MarkupParser.Value(kvp.Value,TextResolverLocal,false);
                }
            }
            return resolved.DbSerializablePairs;
        }
    }
}
