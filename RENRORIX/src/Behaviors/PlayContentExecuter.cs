/*
 * Turns a play-content click behavior into a region script command and passes it to the content
 * item notifier. Process filters by behavior type, ProcessBehavior chooses the command from the
 * behavior's address, and ResolvedArguments expands argument values through the text resolver
 * before they are attached. TextResolverLocal must be set before Process for arguments to survive;
 * if it is null they serialize as an empty container.
 */
using System;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.ScriptEngineLib;
using RENRORIX.Contracts;

namespace RENRORIX.Behaviors
{
    public class PlayContentExecuter
    {
        /// <summary>
        /// May be null, in which case Process still builds the command but sends nothing.
        /// </summary>
        public RENRORIX.Contracts.IContentItemNotify _Notify;

        public PlayContentExecuter(RENRORIX.Contracts.IContentItemNotify notify)
        {
            _Notify = notify;
        }

        public ZalvaTro.Download.ITextResolver TextResolverLocal { get; set; }

        /// <summary>
        /// Runs behavior.
        /// </summary>
        /// <param name="behavior">The behavior who's parameters to process.</param>
        public void Process(InteractiveClickBehavior behavior)
        {
            // Any other behavior type is ignored without a log entry.
            if (behavior is PlayContentClickBehavior)
            {
                RENRORIX.ScriptEngineLib.Commands.IScriptStackCommand command = ProcessBehavior((PlayContentClickBehavior)behavior); 
                if (command != null && _Notify != null)
                {    
                    _Notify.NotifyCommand(command);
                }
            }
        }

        /// <summary>
        /// Generates the region command from the given behavior.
        /// </summary>
        /// <param name="behavior"></param>
        private RENRORIX.ScriptEngineLib.Commands.IScriptStackCommand ProcessBehavior(PlayContentClickBehavior behavior)
        {

            RENRORIX.ScriptEngineLib.Commands.IScriptStackCommand command = null;

            // The address flags are tested in this order and the first true one wins, so an
            // address marked both start and advance yields only a StartRegionCommand. These four
            // commands all target the pair TemplateId, RegionId.
            if (behavior.Address.IsStartRegion)
            {
                command = new StartRegionCommand()
                {
                    RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId }
                };
            }
            else if (behavior.Address.IsEndRegion)
            {
                command = new StopRegionCommand()
                {
                    RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId }
                };
            }           
            else if (behavior.Address.IsAdvance)
            {
                // Advance and rewind both set CanWrap to true; the play and restart commands below
                // leave it unset.
                command = new AdvanceRegionContentCommand()
                {
                    RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId },
                    CanWrap = true                    
                };
            }
            else if (behavior.Address.IsRewind)
            {
                command = new RewindRegionContentCommand()
                {
                    RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId },
                    CanWrap = true   
                }; 
            }
            else
            {
                // With no region id, the template id itself is the content to play. It is looked
                // up by Id in the single region PLAYLISTREGION at TemplateIndex. For example,
                // TemplateId "abc" with RegionId "" gives RegionList ["PLAYLISTREGION"] and
                // ContentName "abc".
                if (String.IsNullOrEmpty(behavior.Address.RegionId))
                {
                    // The comparison ignores case. When TemplateId equals this fixed id string, a
                    // RestartRegionCommand is built instead, with that same string as its only
                    // region entry. A null TemplateId does not match and takes the play branch.
                    if (!"00000000-0000-0000-0000-000000000000".Equals(behavior.Address.TemplateId, StringComparison.OrdinalIgnoreCase))
                    {
                        command = new RENRORIX.ScriptEngineLib.Commands.PlayRegionContentCommand
                        {
                            RegionList = new string[] { "PLAYLISTREGION" },                                
                            ContentName = behavior.Address.TemplateId,
                            ContentIndex = behavior.Address.TemplateIndex,
                            SearchType = ScriptEngineLib.Commands.PlayRegionCommand.SearchNameAttribute.Id
                            
                        };

                        // Arguments are attached only when at least one pair exists, so an empty
                        // container leaves Arguments unset.
                        if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                        {
                            ((RENRORIX.ScriptEngineLib.Commands.PlayRegionContentCommand)command).Arguments = ResolvedArguments(behavior.Arguments);
                        }
                    }
                    else
                    {
                        command = new RENRORIX.ScriptEngineLib.Commands.RestartRegionCommand()
                        {
                            RegionList = new string[] { "00000000-0000-0000-0000-000000000000" }
                        }; 
                        
                    }
                }
                else
                {
                    // With a region id, the content id is played inside that template region, and
                    // TemplateIndex is not used.
                    command = new RENRORIX.ScriptEngineLib.Commands.PlayRegionContentCommand
                    {
                        RegionList = new string[] { behavior.Address.TemplateId, behavior.Address.RegionId },
                        ContentName = behavior.Address.ContentId,
                        SearchType = ScriptEngineLib.Commands.PlayRegionCommand.SearchNameAttribute.Id
                    };

                    if (behavior.Arguments != null && behavior.Arguments.Count > 0)
                    {
                        ((RENRORIX.ScriptEngineLib.Commands.PlayRegionContentCommand)command).Arguments = ResolvedArguments(behavior.Arguments);
                    }
                }

            }

            return command;
        }

        /// <summary>
        /// Each value is run through the resolver's markup parser and stored under its original
        /// key. The result is returned in the container's serialized string form. A null container
        /// or a null resolver returns the serialization of an empty container.
        /// </summary>
        public string ResolvedArguments(QueryContainer originalContainer)
        {
            QueryContainer resolvedContainer = new QueryContainer();
            if (originalContainer != null && TextResolverLocal != null)
            {
                foreach(var keyValPair in originalContainer.Pairs)
                {
                    resolvedContainer.Pairs[keyValPair.Key] = TextResolverLocal.MarkupParser.Value(keyValPair.Value,TextResolverLocal,false);
                }
            }
            return resolvedContainer.DbSerializablePairs;
        }
    }
}
