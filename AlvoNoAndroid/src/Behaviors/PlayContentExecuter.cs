/*
 * Turns a play-content click behavior into one script-stack command and hands it to the notifier
 * given at construction. Process filters by behavior type. ProcessBehavior picks the command from
 * the behavior's address flags in a fixed priority order: start, end, advance, rewind, then play
 * or restart. ResolvedArguments rewrites any argument values through the text resolver before they
 * are serialized onto a play command. TextResolverLocal should be set before Process is called; if
 * it is null, the arguments come from an empty container.
 */
using System;
using ContentManager.DataModel;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Contracts;

namespace AlvoNo.Behaviors
{
    public class PlayContentExecuter
    {
        /// <summary>
        /// Resolver whose MarkupParser rewrites argument values in ResolvedArguments; while it is
        /// null, ResolvedArguments skips every pair.
        /// </summary>
        public ZalvaTro.Download.ITextResolver TextResolverLocal
        {
            get;
            set;
        }
        /// <summary>
        /// Receiver of the built command; when null, Process still builds the command but discards
        /// it.
        /// </summary>
        public IContentItemNotify _Notify;
        public PlayContentExecuter(IContentItemNotify notify)
        {
            this._Notify = notify;
        }


        /// <summary>
        /// Only PlayContentClickBehavior instances are handled; other types and null are ignored
        /// without error. The type check passes only for a non-null instance, and every branch of
        /// ProcessBehavior sets a command, so a notifier that is present is always called for a
        /// matching behavior unless ProcessBehavior throws.
        /// </summary>
        public void Process(InteractiveClickBehavior behavior)
        {
            if (behavior is PlayContentClickBehavior)
            {
                var scriptStackCommand = this.ProcessBehavior(behavior as PlayContentClickBehavior);
                if (scriptStackCommand != null && this._Notify != null)
                {
                    this._Notify.NotifyCommand(scriptStackCommand);
                }
            }
        }

        /// <summary>
        /// The address flags are tested in order, so if more than one is set the earliest wins:
        /// IsStartRegion, then IsEndRegion, IsAdvance and IsRewind. Only when none of the four is
        /// set does RegionId decide between playing in the playlist region (empty or null RegionId)
        /// and playing in the named template and region pair.
        /// </summary>
        private IScriptStackCommand ProcessBehavior(PlayContentClickBehavior behavior)
        {
            IScriptStackCommand retVal = null;

            if (null != behavior)
            {
                if (behavior.Address.IsStartRegion)
                {
                    var startRegionCommand = new StartRegionCommand();
                    // RegionList is the two-element pair TemplateId then RegionId; the stop,
                    // advance, rewind and named-region play branches use the same shape.
                    startRegionCommand.RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId };
                    retVal = startRegionCommand;
                }
                else if (behavior.Address.IsEndRegion)
                {
                    var startRegionCommand = new StopRegionCommand();
                    startRegionCommand.RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId };
                    retVal = startRegionCommand;
                }
                else if (behavior.Address.IsAdvance)
                {
                    var advanceRegionCommand = new AdvanceRegionContentCommand();
                    advanceRegionCommand.RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId };
                    // Advance and rewind are built alike except for the command type, and both set
                    // CanWrap true, so any change to wrap handling has to touch both branches.
                    advanceRegionCommand.CanWrap = true;
                    retVal = advanceRegionCommand;
                }
                else if (behavior.Address.IsRewind)
                {
                    var rewindRegionCommand = new RewindRegionContentCommand();
                    rewindRegionCommand.RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId };
                    rewindRegionCommand.CanWrap = true;
                    retVal = rewindRegionCommand;

                }
                else if (String.IsNullOrEmpty(behavior.Address.RegionId))
                {
                    if (!"00000000-0000-0000-0000-000000000000".Equals(behavior.Address.TemplateId, StringComparison.OrdinalIgnoreCase))
                    {
                        // In this branch RegionList has the single fixed entry "PLAYLISTREGION",
                        // TemplateId becomes ContentName, and TemplateIndex is passed through as
                        // ContentIndex.
                        var playMainRegionContentCommand = new PlayRegionContentCommand();
                        playMainRegionContentCommand.RegionList = new string[] { "PLAYLISTREGION" };
                        playMainRegionContentCommand.ContentName = behavior.Address.TemplateId;
                        playMainRegionContentCommand.ContentIndex = behavior.Address.TemplateIndex;
                        playMainRegionContentCommand.SearchType = PlayRegionCommand.SearchNameAttribute.ByName;
                        retVal = playMainRegionContentCommand;
                        // Arguments are attached only when at least one pair exists, so a null or
                        // empty container leaves Arguments unset.
                        if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                        {
                            playMainRegionContentCommand.Arguments = ResolvedArguments(behavior.Arguments);
                        }
                    }
                    else
                    {
                        
                        // The restart names the literal constant rather than the behavior's
                        // TemplateId string, so a differently cased input never reaches the
                        // command.
                        var restartRegionCommand = new RestartRegionCommand();
                        restartRegionCommand.RegionList = new string[]{"00000000-0000-0000-0000-000000000000"};
                        retVal = restartRegionCommand;
                    }
                    
                }
                else
                {
                    // Named-region play looks the content up by ContentId, not TemplateId, within
                    // the TemplateId and RegionId pair, and sets no ContentIndex.
                    var playRegionContentCommand = new PlayRegionContentCommand();
                    playRegionContentCommand.RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId };
                    playRegionContentCommand.ContentName = behavior.Address.ContentId;
                    playRegionContentCommand.SearchType = PlayRegionCommand.SearchNameAttribute.ByName;
                    retVal = playRegionContentCommand;
                   
                        
                    
                    if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                    {
                        playRegionContentCommand.Arguments = ResolvedArguments(behavior.Arguments);
                    }
                }
            }
            return retVal;


        }
        /// <summary>
        /// Builds a fresh container, so only the new container is written. Each value goes through
        /// the resolver's MarkupParser, with the resolver itself as context and false as the last
        /// flag, and keys are copied unchanged. The result is the new container's
        /// DbSerializablePairs string. A null input or a missing resolver gives the serialization
        /// of an empty container rather than null.
        /// </summary>
        public string ResolvedArguments(QueryContainer originalContainer)
        {
            QueryContainer resolvedContainer = new QueryContainer();
            if (null != originalContainer && null != TextResolverLocal)
            {
                foreach (var pair in originalContainer.Pairs)
                {
                    resolvedContainer.Pairs[pair.Key] = TextResolverLocal.MarkupParser.Value(pair.Value, TextResolverLocal, false);
                }
            }
            return resolvedContainer.DbSerializablePairs;
        }

    }
}
