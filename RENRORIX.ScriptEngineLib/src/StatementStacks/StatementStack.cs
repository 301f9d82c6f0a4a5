/*
 * Abstract base for every executable statement: it holds the owning region stack, the parent
 * statement and the action stack that steps it, and defines the result codes that Step returns.
 * Requests to add, destroy or release content items and regions climb the parent chain until a
 * stack overrides them, and the root disposes what it is asked to destroy. PopSelf detaches the
 * statement from its action stack and switches the error helpers from Ready to DisposeReady.
 */
using System;
using System.Collections.Concurrent;
using log4net;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    public abstract class StatementStack : IDisposable
    {
        /// <summary>
        /// Idle shares DisposeReady's value 3, so the two cannot be told apart at run time.
        /// </summary>
        public enum StatementRunResults
        {
            MajorError = -3,
            Ready = 0,
            Waiting = 2,
            DisposeReady = 3,
            DisploseAndWait = 4,
            Idle = DisposeReady,
        }

        private bool _Disposed;
        public ScriptInstruction BaseInstruction { get; protected set; }
        public RegionStack RgnStack { get; protected set; }
        public ActionStack ControllingActionStack { get; set; }

        protected IVariableContainer _Vars;
        public virtual IVariableContainer Variables
        {
            get
            {
                // Cached lazily from the region's parent panel; while there is no panel this
                // returns null and tries again on the next access.
                if (null == _Vars && null != RgnStack.ParentPanel)
                {
                    _Vars = RgnStack.ParentPanel.Variables;
                }

                return _Vars;
            }
        }

        public StatementStack ParentStack { get; protected set; }

        public void ChangeParent(StatementStack stack)
        {
            ParentStack = stack;
        }

        public bool ForceQualifiedStack { get; protected set; }

        /// <summary>
        /// True until PopSelf runs; decides whether the error and status helpers return Ready or
        /// DisposeReady.
        /// </summary>
        protected bool _StatementAttached = true;

        protected StatementStack(RegionStack regionStack, StatementStack parentStack)
        {
            RgnStack = regionStack;
            ParentStack = parentStack;
            ForceQualifiedStack = false;
        }

        /// <summary>
        /// The finalizer runs Dispose(false) only when Dispose was never called, since Dispose
        /// suppresses finalization.
        /// </summary>
        ~StatementStack()
        {
            if (!_Disposed)
            {
                Dispose(false);
            }
        }

        public void Dispose()
        {
            if (!_Disposed)
            {
                var logger = RgnStack == null ? null : RgnStack.Log;
                try
                {
                    // Exceptions from a derived Dispose are caught, so the rest of the teardown
                    // below still runs.
                    Dispose(true);
                }
                catch (Exception ex)
                {
                    if (null != logger)
                    {
                        RgnStack.Log.Error("Exception disposing of statement stack.", ex);
                    }
                }

                ControllingActionStack = null;

                _Disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            _Disposed = true;

            // Derived overrides in this code call this last, because RgnStack is null afterwards.
            RgnStack = null;
        }

        public abstract StatementRunResults Step();

        protected StatementRunResults EncounteredScriptError(string msg)
        {
            // Script errors only log: a statement still attached reports Ready, one that has
            // popped itself reports DisposeReady.
            var retval = _StatementAttached ? StatementRunResults.Ready : StatementRunResults.DisposeReady;
            RgnStack.Log.Error(msg);
            return retval;
        }

        protected StatementRunResults EncounteredItemError(string msg)
        {
            var retval = _StatementAttached ? StatementRunResults.Ready : StatementRunResults.DisposeReady;
            RgnStack.Log.Error(msg);
            // An item failure is a major error: the region runs its ERROR block next.
            RgnStack.ReportMajorError(msg);
            return retval;
        }

        public StatementRunResults ConvertContentItemReturnToScriptRunResults(ParseAttributeStatus status)
        {
            // Any status other than Failure maps by the attached flag, the same way as the error
            // helpers.
            var retval = _StatementAttached ? StatementRunResults.Ready : StatementRunResults.DisposeReady;
            if (ParseAttributeStatus.Failure == status)
            {
                // There was a failure.  Could be due to an invalid site or something of that nature
                retval = StatementRunResults.MajorError;
            }
            return retval;
        }

        public virtual void AddContentItem(IContentItem item)
        {
            if (null != ParentStack)
            {
                ParentStack.AddContentItem(item);
            }
        }

        public virtual void DestroyContentItem(IContentItem item)
        {
            if (null != ParentStack)
            {
                ParentStack.DestroyContentItem(item);
            }
            else
            {
                // At the root of the chain nothing owns the item, so it is disposed directly;
                // adding and releasing at the root do nothing.
                item.Dispose();
            }
        }

        public virtual void ReleaseOwnershipContentItem(IContentItem item)
        {
            if (null != ParentStack)
            {
                ParentStack.ReleaseOwnershipContentItem(item);
            }
        }

        public virtual void AddRegionStack(RegionStack rgn)
        {
            if (null != ParentStack)
            {
                ParentStack.AddRegionStack(rgn);
            }
        }

        public virtual void DestroyRegion(RegionStack rgn)
        {
            if (null != ParentStack)
            {
                ParentStack.DestroyRegion(rgn);
            }
            else
            {
                rgn.Dispose();
            }
        }

        public virtual void ReleaseOwnershipRegion(RegionStack rgn)
        {
            if (null != ParentStack)
            {
                ParentStack.ReleaseOwnershipRegion(rgn);
            }
        }

        protected void PopSelf()
        {
            _StatementAttached = false;
            // Requires ControllingActionStack to be set; Dispose clears it.
            ControllingActionStack.PopSelf(this);
        }

        public virtual bool EvalutateQualifications()
        {
            return true;
        }

        public virtual bool IsForcedRun()
        {
            // Forced if this stack or any ancestor has ForceQualifiedStack set.
            return ForceQualifiedStack || ((null != ParentStack) && ParentStack.IsForcedRun());
        }

        public virtual void SetForceQualifiedStack(bool newVal)
        {
            ForceQualifiedStack = newVal;
        }

        public virtual void UnregisterNames()
        {
        }

        public virtual bool AnySpecialDestroyObjects()
        {
            return false;
        }

        public virtual bool Waiting()
        {
            return false;
        }

        public virtual bool IsTransitionNext()
        {
            return false;
        }

        public virtual void HandleSpecialCaseDestruction()
        {
        }
    }
}
