/*
 * Displays one image from a content feed. It rewrites a free form layout into a single field that
 * fills the panel before the base parses it, then drives page updates from the collector's update
 * event. Before the first successful load it waits for that event: on success it switches to
 * loaded, and on failure it tries alternate content. Without an event it times out after 30
 * seconds. Once loaded, each signalled event resets to the first page, advances, or refreshes the
 * current page.
 */
namespace AlvoNo.LiveData
{
    using ContentManager.DataModel;
    using Microsoft.Xna.Framework;
    using RENRORIX.Contracts;
    using static Logging;

    /// <summary>
    /// Shows a single image from a content feed, scaled to fit the panel.
    /// </summary>
    public class ContentFeedComponent : LiveDataReceiverComponent
    {
        public ContentFeedComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, RENRORIX.PanelScaler parent, string name, int startingwidth, int startingheight)
            : base(parentScreen, contentManager, parent, name, startingwidth, startingheight)
        { }

        protected override void ParseLayout()
        {
            var layout = VisualLayout as FreeFormEventListLayout;
            if (layout != null)
            {
                // Zeroing the title, gap and footer heights leaves the whole panel height to the
                // single band.
                layout.TitleHeight = 0;
                layout.TitleGapHeight = 0;
                layout.FooterHeight = 0;

                var width = Panel.StartingWidth;
                var height = Panel.StartingHeight;

                var field = new FreeFormFieldData();
                var imageConverter = new ContentFeedImageTextConverter
                    {
                        ScaleMode = ImageScaleMode.Fit
                        ,
                        IsCached = true
                    };

                field.Converter = imageConverter;
                field.X = 0;
                field.Y = 0;
                field.Width = width;
                field.Height = height;
                // The image converter reads the item's "URL" field, fits the image to the panel
                // size and caches it.
                field.FieldName = "URL";

                field.TextFormat = null;
                layout.ItemData = new[]
                    {
                        field
                    };
                layout.BandWidth = width;
                layout.BandHeight = height;

                //Doesn't matter as there is only one item
                layout.BandGapHeight = 0;
            }

            // The base parse runs whether or not the layout was a free form layout.
            base.ParseLayout();
        }

        protected override void UpdateLiveData(GameTime gameTime)
        {
            // Startup is attempted first; it loads the deployment info.
            if (Startup())
            {
                return;
            }

            if (LoadedOnce)
            {
                // WaitOne(0) only polls the event's state and never blocks the update loop.
                if (_UpdatedCollectorEvents.Event.WaitOne(0))
                {
                    if (Collector != null && Collector.ResetDisplayEventList())
                    {
                        // Unlike the other two branches this one does not reset the event, so the
                        // next update sees it still signalled.
                        UseNewEventList(gameTime, LiveDataTableScreen.UpdateEventsType.ResetToFirstPage);
                    }
                    else if (_TableScreen.Done && !_TableScreen.PauseUpdating)
                    {
                        UpdateComponents(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);

                        _UpdatedCollectorEvents.Event.Reset();
                    }
                    else
                    {
                        UpdateComponents(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateCurrentPage);

                        _UpdatedCollectorEvents.Event.Reset();
                    }
                }
                else if (_TableScreen.Done && !_TableScreen.PauseUpdating)
                {
                    // Without new data the page still advances whenever the table screen is done
                    // and updating is not paused.
                    UpdateComponents(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
                }
            }
            else
            {
                if (_UpdatedCollectorEvents.Event.WaitOne(0))
                {
                    if (_Collector.StatusCode == (int)LiveDataCollector.StatusCodes.Success)
                    {
                        StatusCode = (int)StatusCodes.LoadedOnce;
                        LoadedOnce = true;
                        UseNewEventList(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
                        ResetDoneFlag();
                    }
                    else
                    {
                        // The event is reset before the fallback, so a later signal from the
                        // collector is needed to retry the load.
                        _UpdatedCollectorEvents.Event.Reset();
                        if (!FindAlternateContentInDeployment())
                        {
                            SetDone(StatusCodes.DoneError);
                        }
                    }
                }
                else if (!_Done && HasActualContentTimeElapsed(30000))
                {
                    DoneTimeout();
                }
            }
        }
    }
}
