/*
 * Wraps a panel collection item so that callers and subclasses reach its manager, name, GUID,
 * variables and player context through getters that return null or an empty string when no item is
 * held. The protected helpers cover three jobs. A restart is built as a restart-region command
 * naming this panel's format GUID and is sent through the manager's notifier. A single named
 * attribute is pushed into the panel through its Alter method. Coordinates are shifted by the
 * panel's origin.
 */
namespace RENRORIX.Behaviors.Players
{
    using System;
    using System.Collections.Concurrent;
    using ZalvaTro.Contracts.Players;
    using RENRORIXDownload.Deployments;
    using RENRORIX.ContentItem;
    using RENRORIX.Contracts;
    using RENRORIX.ScriptEngineLib.Commands;
    using RENRORIX.ScriptEngineLib;
    using Microsoft.Xna.Framework;

    public class PanelImpl
    {
        #region Constants

        public const String AttriLeft = "LEFT";
        public const String AttriTop = "TOP";
        public const String AttriWidth = "WIDTH";
        public const String AttriHeight = "HEIGHT";
        public const String AttriRotation = "ROTATION";
        public const String AttriOriginLeft = "ORIGINX";
        public const String AttriOriginTop = "ORIGINY";
        public const String AttriDepth = "DEPTH";

        #endregion

        #region Properties

        protected IPanelCollectionItem PanelItem { get; set; }

        public IBehaviorManager Manager
        {
            get
            {
                if (PanelItem == null)
                {
                    return null;
                }
                return PanelItem.Manager;
            }
        }
        public string Name
        {
            get
            {
                if (PanelItem == null)
                {
                    return String.Empty;
                }
                return PanelItem.Name;
            }
        }
        public string FriendlyName
        {
            get
            {
                if (PanelItem == null)
                {
                    return String.Empty;
                }
                return PanelItem.FriendlyName;
            }
        }
        public string FormatGuid
        {
            get
            {
                if (PanelItem == null)
                {
                    return String.Empty;
                }
                return PanelItem.FormatGuid;
            }
        }

        public IVariableContainer Vars
        {
            get
            {
                if (PanelItem == null) {
                    return null;
                }
                return PanelItem.Variables;
            }
        }

        /// <summary>
        /// Walks item, text resolver and container in turn; if any link is missing the result is
        /// null rather than an exception.
        /// </summary>
        protected ContentManager.DataModel.IPlayerContext Context {
            get {
                if (PanelItem != null && PanelItem.ItemTextResolver != null && PanelItem.ItemTextResolver.Container != null) {
                    return PanelItem.ItemTextResolver.Container.Context;
                }
                return null;
            }
       }

        #endregion
        #region Constructors

        /// <summary>
        /// The item may be null; every getter and helper handles that case.
        /// </summary>
        public PanelImpl(IPanelCollectionItem panel)
        {
            PanelItem = panel;
        }

        #endregion
        #region Support Methods

        /// <summary>
        /// The region list holds only this panel's format GUID. With no panel item the manager is
        /// also null, so the command is built but never delivered.
        /// </summary>
        protected void RestartPanel()
        {
            IScriptStackCommand cmd = new RestartRegionCommand() { RegionList = new string[] { FormatGuid } };
            NotifyOfCommand(cmd);
        }

        /// <summary>
        /// If there is no manager or it has no notifier, the command is dropped without any error
        /// or log.
        /// </summary>
        protected void NotifyOfCommand(IScriptStackCommand cmd)
        {
            if (Manager != null && Manager.NotifyItem != null) {
                Manager.NotifyItem.NotifyCommand(cmd);
            }
        }

        /// <summary>
        /// Returns false only when there is no panel. Any exception while building the attribute or
        /// applying it is logged when a logger exists and then swallowed, and true is still
        /// returned, so true does not confirm the change was applied.
        /// </summary>
        protected bool SendAttribute(string name, string argValue)
        {
            if (PanelItem == null) {
                return false;
            }
            try {
                // The dictionary holds exactly one entry, keyed by the attribute name, so each
                // call alters a single attribute.
                ConcurrentDictionary<string, IScriptAttribute> outVals = new ConcurrentDictionary<string, IScriptAttribute>();
                IScriptAttribute attri = new ScriptAttribute();
                attri.SetAttribute(name, argValue);
                outVals[name] = attri;
                PanelItem.Alter(outVals);
            } catch (Exception ex) {
                if (global::Logging.Logger != null) {
                    global::Logging.Logger.Error("Exception setting attribute on a panel.", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the panel origin's X to the value: 10 with an origin of (4, 6) gives 14. Without a
        /// panel the value is returned unchanged.
        /// </summary>
        protected double AdjustOriginX(double value) {
            if (PanelItem != null) {
                Vector2 origin = PanelItem.Origin;
                value += origin.X;
            }

            return value;
        }

        /// <summary>
        /// Same as AdjustOriginX but uses the origin's Y: 10 with an origin of (4, 6) gives 16.
        /// </summary>
        protected double AdjustOriginY(double value) {
            if (PanelItem != null) {
                Vector2 origin = PanelItem.Origin;
                value += origin.Y;
            }

            return value;
        }

        #endregion
        #region Conditional AND Methods

        /// <summary>
        /// Null when there is no panel or no data helper; otherwise the helper's deployment info is
        /// returned.
        /// </summary>
        public CacheDeploymentInfo GetDeploymentInfo()
        {
            CacheDeploymentInfo outValue = null;
            if (PanelItem != null && PanelItem.DataHelper != null) {
                outValue = PanelItem.DataHelper.GetDeploymentInfo();
            }

            return outValue;
        }

        #endregion
    }
}
