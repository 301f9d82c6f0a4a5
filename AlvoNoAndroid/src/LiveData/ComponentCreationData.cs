/*
 * Carries what a live data band needs to create its child components: the owning live data
 * component, screen, panel, offsets, size, a private copy of the parent's text resolver, and a
 * playable flag with a change callback. A second constructor derives a copy for another panel with
 * zero offsets. The lookups reach through the owning component's deployment data to the first
 * machine's playlist and find scheduled content either anywhere in its nested tree or only under
 * the region named by the ScheduledRegionGuid variable.
 */
namespace AlvoNo.LiveData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ContentManager.DataModel;
    using ZalvaTro.Download;
    using Common.DataManagement;
    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.RENRORIXDownload;

    public class ComponentCreationData
    {

        #region consts

        /// <summary>
        /// Added to the panel's or screen's depth in BandDepth, so a panel depth of 0.5 gives a
        /// band depth of 0.4999.
        /// </summary>
        public const float BandIncreasedDepth = -0.0001f;

        #endregion

        #region members

        protected ITextResolver _LocalTextResolver = null;
        public String _TransitionIn = String.Empty;
        public String _TransitionOut = String.Empty;

        public bool ScrollsText
        {
            get 
            { 
                return _ScrollsText; 
            }
            protected set 
            { 
                _ScrollsText = value; 
            }
        }
        /// <summary>
        /// Both constructors overwrite this default, copying the value from the live data component
        /// or from the source data.
        /// </summary>
        private bool _ScrollsText = true;

        public LiveDataReceiverComponent LiveDataComponent { get; protected set; }
        public IGameScreen AttachedScreen { get; protected set; }
        public PanelScaler ParentPanel { get; protected set; }
        public int TotalItems { get; protected set; }
        public Int32 OffsetX { get; protected set; }
        public Int32 OffsetY { get; protected set; }
        public Int32 Width { get; protected set; }
        public Int32 Height { get; protected set; }

        /// <summary>
        /// Changed after construction only through SetCanContentBePlaying, which is what fires
        /// CanContentBePlayingChanged.
        /// </summary>
        public bool CanContentBePlaying { get; private set; }

        public ITextResolver LocalTextResolver
        {
            get { return _LocalTextResolver; }
        }

        public float BandDepth
        {
            get
            {
                // Falls back to the screen's depth when there is no parent panel, so
                // AttachedScreen must be set whenever ParentPanel is null.
                return (ParentPanel != null ? ParentPanel.Depth : AttachedScreen.Depth) + BandIncreasedDepth;
            }
        }

        public delegate void NeedToUpdateBandPlayableState(bool playing);
        public NeedToUpdateBandPlayableState CanContentBePlayingChanged;

        #endregion

        #region ctor

        /// <summary>
        /// Data used to create a band, contains all the important continguent
        /// </summary>
        /// <param name="liveData">The live data that created this component</param>
        /// <param name="screen">The screen that this component will be displayed on</param>
        /// <param name="parentPanel">The panel that this component will be displayed on</param>
        /// <param name="totalItems">The item index</param>
        /// <param name="x">The x starting point</param>
        /// <param name="y">The y starting point</param>
        ///<param name="cloneParentResolver">The parent's resolver</param>
        /// <param name="canContentBePlaying">Can the contents of this component play</param>
        public ComponentCreationData(LiveDataReceiverComponent liveData, IGameScreen screen, PanelScaler parentPanel, int totalItems, float x, float y, Int32 width, Int32 height,
                                     ITextResolver cloneParentResolver ,
                                     bool canContentBePlaying = true)
        {
            LiveDataComponent = liveData;
            AttachedScreen = screen;
            ParentPanel = parentPanel;
            TotalItems = totalItems;
            // The casts truncate toward zero, so x = 10.7 gives 10 and x = -2.5 gives -2.
            OffsetX = (int)x;
            OffsetY = (int)y;
            // liveData is dereferenced here, so it must not be null even though DataModel later
            // checks it for null.
            ScrollsText = liveData.ScrollsText;
            Width = width;
            Height = height;
            // Gives this data its own cloned container, so changes to the resolved data here do
            // not touch the parent's container.
            CloneResolver(cloneParentResolver);
            CanContentBePlaying = canContentBePlaying;
        }

        /// <summary>
        /// Initialize using a base ComponentCreationData
        /// </summary>
        /// <param name="data">base data</param>
        public ComponentCreationData(ComponentCreationData data, PanelScaler parentPanel)
        {
            LiveDataComponent = data.LiveDataComponent;
            AttachedScreen = data.AttachedScreen;
            TotalItems = data.TotalItems;
            ScrollsText = data.ScrollsText;
            Width = data.Width;
            Height = data.Height;
            // Clones the source's already cloned container again, so the two creation data objects
            // do not share one container.
            CloneResolver(data.LocalTextResolver);
            CanContentBePlaying = data.CanContentBePlaying;

            // Unlike the other fields, the offsets are not copied but reset to zero for the new
            // panel.
            ParentPanel = parentPanel;
            OffsetX = 0;
            OffsetY = 0;
        }

        ~ComponentCreationData()
        {
            CanContentBePlayingChanged = null;
        }

        /// <summary>
        /// Called once you have changed the state of the current CanContentBePlaying.
        /// </summary>
        /// <param name="playing">Is the component visible enough to be useful</param>
        public void SetCanContentBePlaying(bool playing)
        {
            // The callback fires only on an actual change, so repeating the current value does
            // nothing.
            if (CanContentBePlaying != playing)
            {
                CanContentBePlaying = playing;
                CanContentBePlayingChanged?.Invoke(CanContentBePlaying);
            }
        }

        /// <summary>
        /// The name of the device in case you want to use variables, deployment info, etc
        /// </summary>
        public DeploymentData DataModel
        {
            get
            {
                DeploymentData retVal = null;

                // Yields null when there is no owning component or it has no deployment info yet.
                if(LiveDataComponent != null &&
                   LiveDataComponent.Deployment != null)
                {
                    retVal = LiveDataComponent.Deployment.DataModel;
                }
                return retVal;
            }
        }

        public IExpandingDataHelper DataHelper
        {
            // Dereferences LiveDataComponent without a null check.
            get { return LiveDataComponent.DataHelper; }
        }

        public IVariableContainer Variables
        {
            get
            {
                // Without a data helper a new empty container is returned on each call, so values
                // stored in it are not kept.
                if (LiveDataComponent.DataHelper != null)
                    return LiveDataComponent.DataHelper.Variables;
                else
                    return new VariableContainer();
            }
        }

        public ScheduledContent FindScheduledContent(Content content)
        {
            ScheduledContent final = null;
            if (DataModel != null &&
                DataModel.Company != null &&
                DataModel.Company.Machines != null &&
                content != null)
            {
                // Only the first machine's playlist is searched; other machines are ignored.
                // Playlist itself is not null-checked.
                var machines = DataModel.Company.Machines.ToList();
                if (!machines.Any())
                {
                    return null;
                }

                var machine = machines[0];
                var items = machine.Playlist.ScheduledItems;

                final = FindScheduledItem(content, items);
            }
            return final;
        }

        private ScheduledContent FindScheduledItem(Content content, IEnumerable<ScheduledContent> scheduledItems)
        {
            // Reuses the sequence if it is already an array, so it is enumerated once.
            var capturedItems = scheduledItems as ScheduledContent[] ?? scheduledItems.ToArray();
            // Matches the item's ContentUniqueId against the content's UniqueId.
            var find = capturedItems.FirstOrDefault(a => a.ContentUniqueId == content.UniqueId);
            if (find == null)
            {
                // All items at one level are checked before descending, then each item's subtree
                // is searched in order. For example, if the target sits at depth three under the
                // first item and at depth two under the second, the first item's subtree is
                // searched first, so the depth three match is returned.
                foreach (var subItem in capturedItems)
                {
                    find = FindScheduledItem(content, subItem.ScheduledContents);
                    if (find != null)
                        break;
                }
            }

            return find;
        }

        public ScheduledContent FindScheduledContentInCurrentRegion(Content content)
        {
            ScheduledContent final = null;

            if (DataModel != null &&
                DataModel.Company != null &&
                DataModel.Company.Machines != null &&
                content != null)
            {
                var machines = DataModel.Company.Machines.ToList();
                if (!machines.Any())
                {
                    return null;
                }

                var machine = machines[0];
                var items = machine.Playlist.ScheduledItems;
                Guid region;

                // Returns null when the region variable is missing or does not parse as a Guid.
                if (GetScheduleRegionGuid(out region))
                {
                    // The region node is found by its own UniqueId anywhere in the tree, then the
                    // content is searched only inside that region's children, and the region node
                    // itself is not matched against the content.
                    var regionContent = FindScheduledContent(region, items);
                    if (regionContent != null)
                    {
                        final = FindScheduledItem(content, regionContent.ScheduledContents);
                    }
                }

            }

            return final;
        }

        private ScheduledContent FindScheduledContent(Guid contentGuid, IEnumerable<ScheduledContent> scheduledItems)
        {
            var capturedItems = scheduledItems as ScheduledContent[] ?? scheduledItems.ToArray();
            // Unlike FindScheduledItem, this compares the item's UniqueId rather than its
            // ContentUniqueId.
            var find = capturedItems.FirstOrDefault(a => a.UniqueId == contentGuid);
            if (find == null)
            {
                foreach (var subItem in capturedItems)
                {
                    find = FindScheduledContent(contentGuid, subItem.ScheduledContents);
                    if (find != null)
                        break;
                }
            }
            return find;
        }

        public bool GetScheduleRegionGuid(out Guid regionGuid)
        {
            var retVal = false;
            regionGuid = Guid.Empty;
            string tmpString;

            if (Variables.TryGet("ScheduledRegionGuid", out tmpString))
            {
                // On a parse failure regionGuid is left as Guid.Empty and false is returned.
                retVal = Guid.TryParse(tmpString, out regionGuid);
            }

            return retVal;
        }
        #endregion

        #region private methods

        private void CloneResolver(ITextResolver cloneParentResolver)
        {
            if (cloneParentResolver == null)
            {
                // A resolver over a null container is still created, so LocalTextResolver is never
                // null after construction.
                _LocalTextResolver = new RENRORIXTextResolver(null);
                Logging.Logger.Warn("Live Data creation data does not have a text resolver!");
            }
            else
            {
                // The clone is cast with as, so a clone that is not a LiveDataContainer leaves the
                // new resolver over a null container.
                LiveDataContainer tmp = cloneParentResolver.Container.Clone() as LiveDataContainer;
                _LocalTextResolver = new RENRORIXTextResolver(tmp);
            }
        }

        #endregion
    }
}
