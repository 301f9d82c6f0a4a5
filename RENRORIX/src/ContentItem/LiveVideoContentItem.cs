/*
 * Shows a live capture preview through a VidCapPreviewComponent that the constructor creates and
 * GetComponent exposes. Script attributes that the base classes do not handle reach
 * ParseCustomAttribute. That method sets up the preview for input-source and action attributes and
 * passes play, stop, pause and repeat count on to the player. Transition looks for an EFFECT
 * attribute and hands it to ProcessTransition. StatusUpdateFunction writes proof-of-play start and
 * end records when the player's status changes and LogContentPlay is on, then passes the update to
 * the base handler.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using RENRORIX;
using RENRORIX.Contracts;

namespace RENRORIX.ContentItem
{
    public class LiveVideoContentItem : ScreenContentItem
    {
        /// <summary>
        /// Created once in the constructor, released in Dispose, and reached by other code through
        /// GetComponent.
        /// </summary>
        public VidCapPreviewComponent _VideoPlayer;

        public LiveVideoContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            int statusCode = 0;
            // Scaler is passed through an as-cast, so the component receives null when the scaler
            // is not a PanelScaler.
            _VideoPlayer = new VidCapPreviewComponent(
            AttachedScreen, mgr, Scaler as PanelScaler, true, out statusCode);

        }

        public override IMCPGameComponent GetComponent()
        {
            return _VideoPlayer;
        }

        /// <summary>
        /// Initialize, only called on new content
        /// </summary>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return base.Initialize(attributelist);
        }

        /// <summary>
        /// Parse the custom attributes
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            // Starts at ALTERED, so a value that fails validation returns ALTERED and changes
            // nothing.
            ParseAttributeStatus status = ParseAttributeStatus.ALTERED;
            // Validation is looked up by the runtime type's full name together with the attribute
            // name.
            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return status;
            }

            switch (name)
            {
                case "INPUTSOURCE":
                    {
                        status = ParseAttributeStatus.COMPLETED;

                        // All four known sources make the same SetupPreview call and the source
                        // itself is not passed on; any other value returns NOT_FOUND.
                        switch (attribute.Value.ToUpper())
                        {
                            case "HDMI":
                                {
                                    _VideoPlayer.SetupPreview();
                                    break;
                                }
                            case "COMPONENT":
                                {
                                    _VideoPlayer.SetupPreview();
                                    break;
                                }
                            case "SVIDEO":
                                {
                                    _VideoPlayer.SetupPreview();
                                    break;
                                }
                            case "COMPOSITE":
                                {
                                    _VideoPlayer.SetupPreview();
                                    break;
                                }
                            default:
                                {
                                    status = ParseAttributeStatus.NOT_FOUND;
                                    break;
                                }
                        }
                        break;
                    }

                case "ACTION":
                    {
                        // The preview is set up before the action is checked, so it also runs when
                        // the value is not PLAY, STOP or PAUSE.
                        _VideoPlayer.SetupPreview();
                        status = ParseAttributeStatus.COMPLETED;

                        // Matched after upper-casing, so "play" and "Play" both start playback.
                        switch (attribute.Value.ToUpper())
                        {
                            case "PLAY":
                                {
                                    if (_VideoPlayer != null)
                                    {
                                        _VideoPlayer.Play();
                                    }
                                    break;
                                }
                            case "STOP":
                                {
                                    if (_VideoPlayer != null)
                                    {
                                        _VideoPlayer.Stop();
                                    }
                                    break;
                                }
                            case "PAUSE":
                                {
                                    if (_VideoPlayer != null)
                                    {
                                        _VideoPlayer.Pause();
                                    }
                                    break;
                                }
                            default:
                                {
                                    status = ParseAttributeStatus.NOT_FOUND;
                                    break;
                                }
                        }
                        break;
                    }
                case "REPEATCOUNT":
                    {
                        Int32 tempValue;
                        // Text that is not a number leaves the status at its starting ALTERED.
                        if (Int32.TryParse(attribute.Value, out tempValue))
                        {
                            _VideoPlayer.RepeatCount = tempValue;
                            status = ParseAttributeStatus.COMPLETED;
                        }
                        break;
                    }
                default:
                    {
                        // Unknown attribute names return NOT_FOUND.
                        status = ParseAttributeStatus.NOT_FOUND;
                        break;
                    }
            }

            return status;
        }


        /// <summary>
        /// Disposes of the item
        /// </summary>
        public override void Dispose()
        {
            // The player is stopped before it is disposed, and the base item is disposed after
            // that.
            if (_VideoPlayer != null)
            {
                _VideoPlayer.Stop();
                _VideoPlayer.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Process the transition for this content item
        /// </summary>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus status = ParseAttributeStatus.NOT_FOUND;
            try
            {
                // The first key equal to "EFFECT" in any case decides the transition; its value is
                // upper-cased before ProcessTransition sees it.
                for (Int32 i = 0; i < attributelist.Count; i++)
                {
                    IScriptAttribute attr = attributelist.ElementAt(i).Value;
                    if (attributelist.ElementAt(i).Key.ToString().ToUpper() == "EFFECT")
                    {
                        status = ProcessTransition(attr.Value.ToUpper(), attributelist);
                        return status;
                    }
                }
            }
            catch
            {

            }
            // Returns NOT_FOUND when there is no EFFECT key or when an exception was caught.
            return status;
        }

        /// <summary>
        /// overriding the status update function to listen for stream start
        /// messages shouldn't be too noisy due to the event only being called
        /// when the status changes
        /// </summary>
        /// <param name="gc"></param>
        public override void StatusUpdateFunction(GameComponent gc)
        {
            // Only updates from the capture component write proof-of-play records; every other
            // component goes straight to the base handler.
            if (gc is VidCapPreviewComponent)
            {
                switch (gc.StatusCode)
                {
                    // Codes 0, 2 and 3 all close the proof-of-play record for this item.
                    case 0:  // Finished
                    case 2: // Error
                    case 3:
                        {
                            if (LogContentPlay)
                            {
                                _ProofOfPlayLog.WriteItemEndLog(Name);
                            }
                            break;
                        }
                    case 1:  // Started
                        {
                            if (LogContentPlay)
                            {
                                // With logging on, this reads ParentItem and its ParentItem, so
                                // both must be set.
                                _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
                            }

                            break;
                        }
                }
            }
            // The base handler runs for every update, whether or not a record was written.
            base.StatusUpdateFunction(gc);
        }
    }
}
