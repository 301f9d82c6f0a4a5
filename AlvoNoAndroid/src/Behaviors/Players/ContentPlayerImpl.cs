/*
 * Implements the content-player contract for one content item by forwarding commands to whichever
 * optional capabilities that item exposes. Argument setting goes to the item itself, seeking to
 * ISeekableContent, and zoom, pan, rotate and max-zoom commands to IZoomCommandHandler. The
 * remaining members do nothing and return true, an empty string (AccessUrl) or nothing
 * (AccessUrlAsync); many are virtual so a subclass such as LiveDataPlayerImpl can supply real
 * behavior. The zoom-family methods share one pattern: parse duration and easing into a time and
 * animation type, parse the numeric arguments, then send one ZoomCommands value with its payload
 * and animation data to the handler.
 */
using System;
using Signage;
using RENRORIX.Contracts;
using CommonShared;

namespace AlvoNo.Behaviors.Players
{
    public class ContentPlayerImpl : ZalvaTro.Contracts.Players.IContentPlayer
    {
        /// <summary>
        /// The wrapped item may be null; every forwarding method in this class then skips its work
        /// and returns true, or nothing for SetMaxZoom.
        /// </summary>
        protected IContentItem _ContentItem;
        public ContentPlayerImpl(IContentItem contentItem)
        {
            _ContentItem = contentItem;
        }

        #region IContentPlayer implementation
        public string FriendlyName { get; set; }

        /// <summary>
        /// A missing item counts as success and returns true; otherwise the item's own result is
        /// passed back.
        /// </summary>
        public virtual bool SetArgument(string s, string s1)
        {
            bool retVal = true;
            if (null != _ContentItem)
            {
                retVal = _ContentItem.SetArgument(s, s1);
            }
            return retVal;
        }


        /// <summary>
        /// Script printing is accepted and ignored.
        /// </summary>
        public bool PrintFromScript(string[] args)
        {
            return true;
        }

        /// <summary>
        /// Returns true whenever the item cannot seek, the statement or its Args are null, or
        /// SeekScriptHandler cannot build SeekEventArgs from the Args. Only a successful parse
        /// reaches SeekFromScript, and its result is then returned.
        /// </summary>
        public bool Seek(ZalvaTro.Contracts.Players.IScriptStatement statement)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is ISeekableContent
                && null != statement && null != statement.Args)
            {
                var seekableContent = _ContentItem as ISeekableContent;
                SeekEventArgs seekEventArgs = null;
                // A new handler is created for each call, so no parse state carries over between
                // seeks.
                SeekScriptHandler seekScriptHandler = new SeekScriptHandler();
                if (seekScriptHandler.TryCreate(statement.Args, out seekEventArgs))
                {
                    retVal = seekableContent.SeekFromScript(seekEventArgs);
                }
            }
            return retVal;

        }
        #endregion


        #region IContentPlayer implementation



        /// <summary>
        /// URL access has no effect in this class: the synchronous form always returns an empty
        /// string and the asynchronous form does nothing.
        /// </summary>
        public string AccessUrl(object url)
        {
            return String.Empty;
        }

        public void AccessUrlAsync(object url)
        {
        }

        /// <summary>
        /// Virtual so that a subclass holding row data can act; this base class accepts the request
        /// and ignores it.
        /// </summary>
        public virtual bool HighlightRows(string[] args)
        {
            return true;
        }

        /// <summary>
        /// Timecode seeking and the transport and audio controls below report success without
        /// touching the item; only Seek reaches the item, through ISeekableContent.
        /// </summary>
        public bool SeekBy(string timeCode)
        {
            return true;
        }

        public bool SeekTo(string timeCode)
        {
            return true;
        }

        public bool Play()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool Pause()
        {
            return true;
        }

        public bool TogglePlay()
        {
            return true;
        }

        public bool ToggleMute()
        {
            return true;
        }

        public bool SetMute(string val)
        {
            return true;
        }
        public bool SetBalance(string val)
        {
            return true;
        }
        public bool SetVolume(string val)
        {
            return true;
        }

        #region IAudioPlayer Implementation

        /// <summary>
        /// These per-field media controls report success without acting; LiveDataPlayerImpl
        /// overrides each one to send the command to fields in the chosen bands.
        /// </summary>
        public virtual bool FieldSeekTo(string label, string timeCode, string[] bandsArgs)
        {
            return true;
        }

        public virtual bool FieldSeekBy(string label, string timeCode, string[] bands)
        {
            return true;
        }

        public virtual bool FieldPlay(string label, string[] bands)
        {
            return true;
        }

        public virtual bool FieldTogglePlay(string labek, string[] bands)
        {
            return true;
        }

        public virtual bool FieldStop(string label, string[] bands)
        {
            return true;
        }

        public virtual bool FieldPause(string label, string[] bands)
        {
            return true;
        }

        public virtual bool FieldSetMute(string label, string val, string[] bands)
        {
            return true;
        }

        public virtual bool FieldToggleMute(string label, string[] bands)
        {
            return true;
        }

        public virtual bool FieldSetBalance(string label, string val, string[] bands)
        {
            return true;
        }

        public virtual bool FieldSetVolume(string label, string val, string[] bands)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Route and popup commands are virtual and are accepted without effect in this class.
        /// </summary>
        public virtual bool ShowRoute(string[] args)
        {
            return true;
        }

        public virtual bool PauseRoute()
        {
            return true;
        }

        public virtual bool ResumeRoute()
        {
            return true;
        }

        public virtual bool ClearRoute()
        {
            return true;
        }
        public virtual bool ShowPopup(string regionName, string breadcrumbIndex, string x, string y, string alignment, string offsetX, string offsetY)
        {
            return true;
        }
        public virtual bool HidePopup(string regionName)
        {
            return true;
        }
       
        #endregion

        /// <summary>
        /// retVal is set to false once the item is known to handle zoom, so the result then
        /// reflects the handler's answer; an item without IZoomCommandHandler returns true.
        /// Scale-to-fit has no payload, so null is passed as the command data.
        /// </summary>
        public bool ScaleToFit(bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    // Every animated zoom method uses this call to turn the duration and easing
                    // strings into a total time and an animation type.
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    retVal = zoomCommandHandler.HandleNewCommand(ZoomCommands.ScaleToFit, null, new ZoomAnimationData(animated, totalTime, animationType));
                }

            }
            return retVal;
        }
        /// <summary>
        /// Unlike ScaleToFit, this method ignores the handler's return value. It returns true once
        /// x and y both parse as integers and the command is sent. It returns false, and sends
        /// nothing, if either fails to parse.
        /// </summary>
        public bool PanTo(string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    int xLoc, yLoc;
                    int floorLoc = 0;
                    // A floor that is null, empty or not an integer becomes -1 rather than failing
                    // the call; for example floor "2" gives 2 and floor "" gives -1.
                    if (!int.TryParse(floor, out floorLoc))
                    {
                        floorLoc = -1;
                    }
                    if ( int.TryParse(x, out xLoc) && int.TryParse(y, out yLoc))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.PanTo, new PositionAndFloorData(xLoc, yLoc, floorLoc), new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Panning to a breadcrumb is accepted and ignored in this class.
        /// </summary>
        public virtual bool PanToBreadcrumb(string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        /// <summary>
        /// float.TryParse here uses the current culture, so "1.5" parses only where '.' is the
        /// decimal separator. A failed parse returns false and sends nothing.
        /// </summary>
        public bool ZoomBy(string factor, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float factorVal;
                    if (float.TryParse(factor, out factorVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.ZoomBy, factorVal, new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Same flow as ZoomBy, except that the parsed value is sent with ZoomCommands.ZoomTo.
        /// </summary>
        public bool ZoomTo(string scale, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float scaleVal;
                    if (float.TryParse(scale, out scaleVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.ZoomTo, scaleVal, new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Zooming to a breadcrumb is accepted and ignored in this class.
        /// </summary>
        public virtual bool ZoomToBreadcrumb(string scale, string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        /// <summary>
        /// x, y and scale must all parse before the command is sent, and floor falls back to -1 as
        /// in PanTo. Scale, position and floor are bundled into ScaledPositionAndFloorData and sent
        /// as ZoomTowardsPoint.
        /// </summary>
        public bool ZoomAboutPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float scaleVal;                    
                    int xLoc, yLoc;
                    int floorLoc = 0;
                    if (!int.TryParse(floor, out floorLoc))
                    {
                        floorLoc = -1;
                    }
                    if (int.TryParse(x, out xLoc) && int.TryParse(y, out yLoc) &&
                        float.TryParse(scale, out scaleVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.ZoomTowardsPoint, new ScaledPositionAndFloorData(scaleVal, xLoc, yLoc, floorLoc), new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Identical to ZoomAboutPoint except that the command sent is ZoomToPoint, so the two
        /// methods must be kept in step when either changes.
        /// </summary>
        public bool ZoomToPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float scaleVal;
                    int xLoc, yLoc;
                    int floorLoc = 0;
                    if (!int.TryParse(floor, out floorLoc))
                    {
                        floorLoc = -1;
                    }
                    if (int.TryParse(x, out xLoc) && int.TryParse(y, out yLoc) &&
                        float.TryParse(scale, out scaleVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.ZoomToPoint, new ScaledPositionAndFloorData(scaleVal, xLoc, yLoc, floorLoc), new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// All four corner coordinates must parse as integers. The payload receives them as x1, y1,
        /// x2, y2, then floor, and no ordering between the two corners is enforced here.
        /// </summary>
        public bool ZoomToRect(string x1, string y1, string x2, string y2, string floor, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    int x1Loc, x2Loc, y1Loc, y2Loc;
                    int floorLoc = 0;
                    if (!int.TryParse(floor, out floorLoc))
                    {
                        floorLoc = -1;
                    }
                    if (int.TryParse(x1, out x1Loc) && int.TryParse(y1, out y1Loc) &&
                        int.TryParse(x2, out x2Loc) && int.TryParse(y2, out y2Loc))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.ZoomToRect, new RectangleAndFloorData(x1Loc, y1Loc, x2Loc, y2Loc, floorLoc), new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// The amount is parsed as a float and sent as RotateBy; the initial 0 is never sent,
        /// because the command is issued only after a successful parse.
        /// </summary>
        public bool RotateBy(string amount, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float amountVal = 0;
                    if (float.TryParse(amount, out amountVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.RotateBy, amountVal, new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Mirrors RotateBy but sends ZoomCommands.RotateTo.
        /// </summary>
        public bool RotateTo(string amount, bool animated, string duration, string easing)
        {
            bool retVal = true;
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                retVal = false;
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int totalTime;
                    AnimationTypes animationType;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out totalTime, out animationType);
                    float amountVal = 0;
                    if (float.TryParse(amount, out amountVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.RotateTo, amountVal, new ZoomAnimationData(animated, totalTime, animationType));
                        retVal = true;

                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns nothing, so a non-integer max or an item without zoom support is dropped
        /// silently. The integer is sent with null animation data.
        /// </summary>
        public void SetMaxZoom(string max)
        {
            if (null != _ContentItem && _ContentItem is IZoomCommandHandler)
            {
                var zoomCommandHandler = _ContentItem as IZoomCommandHandler;
                if (null != zoomCommandHandler)
                {
                    int maxVal = 0;
                    if (int.TryParse(max, out maxVal))
                    {
                        zoomCommandHandler.HandleNewCommand(ZoomCommands.SetMaxZoom, maxVal, null);
                    }
                }
            }
        }
    }
}
