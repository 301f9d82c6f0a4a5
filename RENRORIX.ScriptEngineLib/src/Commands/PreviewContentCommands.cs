/*
 * Preview commands look up the next or previous content of a region's control loop without moving
 * the loop. They build or reuse a preview path on that loop and report both the current and the
 * preview item through a PreviewHandler callback. PreviewReleaseContentCommand and
 * PreviewChangeStatementToPreviewPath take a release id of the kind reported. Each searches the
 * region's running stacks for a LoopStack that holds the id, then asks it to release the preview
 * path or to switch its statement to that path.
 */
using System;
using RENRORIX.ScriptEngineLib.StatementStacks;
using RENRORIX.Contracts;

namespace RENRORIX.ScriptEngineLib.Commands
{
    public class PreviewResponseData
    {
        /// <summary>
        /// Value of PreviewReleaseId whenever there is no preview item.
        /// </summary>
        public const int InvalidPreviewId = -3;

        public IContentItem CurrentItem;
        public IContentItem PreviewItem;
        public int PreviewReleaseId = InvalidPreviewId;
    }

    public class PreviewNextContentCommand : AdvanceRegionContentCommand
    {
        public delegate void SetPreviewContentDelegate(PreviewResponseData data);
        public SetPreviewContentDelegate PreviewHandler;

        /// <summary>
        /// Overrides the base Execute, so the loop is neither played nor moved and the region is
        /// never signalled done; the inherited Process still supplies the indices and the match
        /// positions.
        /// </summary>
        protected override void Execute(StatementStack[] currentStacks, int lastCurrentMatchIndex, int[] targetIndices,
                                        int lastTargetMatchIndex)
        {
            PreviewResponseData response = new PreviewResponseData
            {
                CurrentItem = Stack?._ActionStack?.GetFirstControlledContentItem()
            };

            // When targetIndices is null or every level already matches the running stacks, the
            // handler receives only CurrentItem with the invalid id.
            if (targetIndices != null && lastTargetMatchIndex != targetIndices.Length)
            {
                //figure out which indices are being played and only play the next ones.
                int length = targetIndices.Length - lastTargetMatchIndex;
                // Keeps the unmatched tail: for targetIndices [2, 5, 1] and lastTargetMatchIndex 1
                // this copies [5, 1].
                int[] playLastIndices = new int[length];
                Array.Copy(targetIndices, lastTargetMatchIndex, playLastIndices, 0, length);

                LoopStack playLoop = currentStacks[lastCurrentMatchIndex] as LoopStack;

                // Set again because the out argument is only written when playLoop is not null;
                // otherwise the id stays invalid.
                response.PreviewReleaseId = PreviewResponseData.InvalidPreviewId;

                var path = playLoop?.GetOrCreatePreviewPath(playLastIndices, FindQualifiedContentOnly, out response.PreviewReleaseId);
                // The path's running stack is stepped before its content item is read.
                path?.ProcessRunningStack();
                response.PreviewItem = path?.GetContentItem();

                // A null item also covers a missing loop or path, and it discards any id the loop
                // handed out.
                if (response.PreviewItem == null)
                {
                    response.PreviewReleaseId = PreviewResponseData.InvalidPreviewId;
                }
                else
                {
                    // tie the preview item to its running layer
                    var puid = response.PreviewItem?.GetComponent();
                    // A non-null PreviewItem means path, and so playLoop, were not null, so this
                    // dereference is reached only with a loop.
                    puid?.AddComponent(playLoop.RgnStack.ParentPanel.ChildScreen);
                }
                PreviewHandler?.Invoke(response);
            }
            else
            {
                PreviewHandler?.Invoke(response);
            }
        }

        public bool QualifiedContentOnly { get; set; }
        /// <summary>
        /// Defaults to false, so unlike a plain advance the preview considers all content, not only
        /// qualified content; the inherited GetProcedureIndices also reads this override.
        /// </summary>
        protected override bool FindQualifiedContentOnly => QualifiedContentOnly;
    }

    public class PreviewPreviousContentCommand : RewindRegionContentCommand
    {
        public delegate void SetPreviewContentDelegate(PreviewResponseData data);
        public SetPreviewContentDelegate PreviewHandler;

        protected override void Execute(StatementStack[] currentStacks, int lastCurrentMatchIndex, int[] targetIndices,
                                        int lastTargetMatchIndex)
        {
            PreviewResponseData response = new PreviewResponseData
            {
                CurrentItem = Stack?._ActionStack?.GetFirstControlledContentItem()
            };

            // Mirrors the next-content preview, with the target indices coming from
            // RewindContentIndex instead.
            if (targetIndices != null && lastTargetMatchIndex != targetIndices.Length)
            {
                //figure out which indices are being played and only play the next ones.
                int length = targetIndices.Length - lastTargetMatchIndex;
                int[] playLastIndices = new int[length];
                Array.Copy(targetIndices, lastTargetMatchIndex, playLastIndices, 0, length);

                LoopStack playLoop = currentStacks[lastCurrentMatchIndex] as LoopStack;

                response.PreviewReleaseId = PreviewResponseData.InvalidPreviewId;

                var path = playLoop?.GetOrCreatePreviewPath(playLastIndices, FindQualifiedContentOnly,
                                                            out response.PreviewReleaseId);
                path?.ProcessRunningStack();
                response.PreviewItem = path?.GetContentItem();

                if (response.PreviewItem == null)
                {
                    response.PreviewReleaseId = PreviewResponseData.InvalidPreviewId;
                }
                else
                {
                    // tie the preview item to its running layer
                    var puid = response.PreviewItem?.GetComponent();
                    puid?.AddComponent(playLoop.RgnStack.ParentPanel.ChildScreen);
                }
                PreviewHandler?.Invoke(response);
            }
            else
            {
                PreviewHandler?.Invoke(response);
            }
        }

        public bool QualifiedContentOnly { get; set; }
        protected override bool FindQualifiedContentOnly => QualifiedContentOnly;
    }

    public class PreviewReleaseContentCommand : IScriptStackCommand
    {
        public RegionStack Stack { get; set; }
        public string[] RegionList { get; set; }
        public int ReleaseId { get; set; }
        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;
        public IContentItem Item { get; set; }

        public void Process()
        {
            // Stack must be set; a snapshot of the region's main stack is searched.
            var prtMain = Stack._ActionStack;
            var runningStacks = prtMain.ToArray();

            //search all main stacks having the release Id and with the same preview path...
            foreach (var element in runningStacks)
            {
                var loopElement = element as LoopStack;
                if (loopElement != null && loopElement.ContainsReleaseId(ReleaseId))
                {
                    // The search stops at the first loop whose ReleasePreviewPath returns true; a
                    // loop that holds the id but returns false lets the search go on.
                    if (loopElement.ReleasePreviewPath(ReleaseId, Item))
                        break;
                }
            }
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            // No partial command is ever produced for this command.
            return null;
        }

    }

    public class PreviewChangeStatementToPreviewPath : IScriptStackCommand
    {
        public RegionStack Stack { get; set; }
        public string[] RegionList { get; set; }
        public int ReleaseId { get; set; }
        public int TemplateIndex { get; set; } = ScriptCommandStrings.UnknownTemplateIndex;

        public void Process()
        {
            var prtMain = Stack._ActionStack;
            var runningStacks = prtMain.ToArray();

            //search all main stacks having the release Id and with the same preview path...
            foreach (var element in runningStacks)
            {
                var loopElement = element as LoopStack;
                if (loopElement != null && loopElement.ContainsReleaseId(ReleaseId))
                {
                    // Same search as the release command, calling ChangeStatementToPreviewPath
                    // instead.
                    if (loopElement.ChangeStatementToPreviewPath(ReleaseId))
                        break;
                }
            }
        }

        public IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup)
        {
            return null;
        }
    }
}
