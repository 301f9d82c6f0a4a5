/*
 * Builds and runs a playlist region: it creates a PlaylistComponent as the child, connects
 * "READERID" events and an idle timer to it, and lazily creates a playlist script handler. Reader
 * IDs go to the script handler, and the playlist player restarts when the idle timer elapses. The
 * idle duration comes from the first machine in the deployment data. ResetIdleTimer only acts once
 * CreateChildComponent has created the component.
 */
using System;
using System.Linq;
using Common.Component;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;

namespace RENRORIX.ContentItem
{
    internal class PlaylistItem : RegionItem
    {
        public PlaylistItem(IGameScreen gameScreen, IContentItemNotify notify,
                            string         name, IMCPContentMgr      mgr, PanelScaler parentScaler) : base(gameScreen, notify, name, mgr, parentScaler)
        {
            _PanelItemType = RegionItemType.Playlist;
        }

        public PlaylistItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr) : base(gameScreen, parent, notify, mgr)
        {
            _PanelItemType = RegionItemType.Playlist;
        }

        protected override void CreateChildComponent(string itemName, int startingwidth = 0, int startingheight = 0)
        {
            // Any earlier component is disposed before it is replaced, so repeated calls do not
            // leave the old one alive.
            RegionCmp?.Dispose();

            var cmp = new PlaylistComponent(AttachedScreen, _ContentMgr, itemName, Scaler as PanelScaler, startingwidth, startingheight);
            RegionCmp = cmp;
            // The scaler is switched to the new component's panel, so later scaling goes through
            // that panel.
            Scaler    = RegionCmp.Panel;

            RENRORIXGameEngine.RENRORIXSystemEventNotify.Subscribe("READERID", out var evReaderIdInfo);
            // The event info from the subscription is handed to the component, which calls
            // ProcessReaderIdInfo when a reader ID arrives.
            cmp.ConfigureReaderId(evReaderIdInfo, ProcessReaderIdInfo);
            cmp.ConfigureIdleResetTimers(GetIdleTimerTimeSpan(), ProcessIdleTimerElapsed);
        }

        public void ProcessReaderIdInfo()
        {
            (ScriptHandler as PlaylistScriptHandler)?.ReaderIdInput(RENRORIXGameEngine?.InputMgr?.LastReaderID);
        }

        public void ProcessIdleTimerElapsed()
        {
            (ScriptHandler as PlaylistScriptHandler)?.PlaylistPlayer?.Restart();
        }

        public void ResetIdleTimer()
        {
            (RegionCmp as PlaylistComponent)?.ResetIdleTimer();
        }

        private TimeSpan GetIdleTimerTimeSpan()
        {
            // This stays zero when any part of the data chain is null or there are no machines.
            TimeSpan retDuration = new TimeSpan();
            var machines         = DataHelper?.GetDeploymentInfo()?.DataModel?.Company?.Machines;
            if (machines != null)
            {
                // An existing array is reused rather than copied.
                var channels = machines as Machine[] ?? machines.ToArray();
                if (channels.Any())
                {
                    retDuration = channels.ElementAt(0).IdleTimerDuration;
                }
            }

            return retDuration;
        }

        public override ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler
        {
            get
            {
                if (_ScriptHandler == null)
                {
                    _PanelItemType = RegionItemType.Playlist;
                    // The player is built around this item, and the handler is created only on
                    // first access.
                    ScriptHandler = new PlaylistScriptHandler(new Behaviors.Players.PlaylistPlayerImpl(this), GetScriptDepot());
                    _OwnScriptHandler = true;
                }
                return _ScriptHandler;
            }
            protected set => base.ScriptHandler = value;
        }
    }
}
