/*
 * Forwards script commands for one content item to whichever optional capabilities that item
 * implements: seeking from a script statement, media playback control, or zoom commands. The
 * capability is tested by type at every call, so one class serves any kind of item. Script
 * arguments arrive as strings and are parsed here into time spans, booleans, numbers and
 * coordinates before being forwarded. Media methods report false when the item lacks media control
 * or an argument fails to parse. Zoom methods report true when the item has no zoom handler, and
 * false only when a handler exists but the call fails. Many commands are stubs that report success
 * without acting.
 */
namespace RENRORIX.Behaviors.Players
{
    using ZalvaTro.Contracts.Players;
    using RENRORIX.Contracts;
    using Signage;
    using Microsoft.Xna.Framework;
    using CommonShared;
    using System;

    public class ContentPlayerImpl : IContentPlayer, IAnyPlayer
    {
        #region Properties

        /// <summary>
        /// The wrapped item, fixed at construction and possibly null. Each method that uses it
        /// either checks for null or uses an "is" test, which is false for null, so a null item
        /// sends a method to its default result instead of throwing.
        /// </summary>
        protected IContentItem _ContentItem;

        public IRegionScriptHandler HostRegionPlayer { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// The item is stored as given, with no null check; each command method deals with a null
        /// item itself.
        /// </summary>
        public ContentPlayerImpl(IContentItem contentItem)
        {
            _ContentItem = contentItem;
        }

        #endregion
        #region And Methods

        public string FriendlyName { get; set; }

        /// <summary>
        /// With no item this reports success (true) so a script does not treat the missing item as
        /// an error; otherwise the item's own result is returned.
        /// </summary>
        public virtual bool SetArgument(string s, string s1)
        {
            bool outRes = true;
            if (_ContentItem != null) {
                outRes = _ContentItem.SetArgument(s, s1);
            }
            return outRes;
        }

        /// <summary>
        /// Stub: ignores its arguments and always reports success.
        /// </summary>
        public bool PrintFromScript(string[] args)
        {
            return true;
        }

        /// <summary>
        /// Starts at true and changes only when the item is seekable, the statement has arguments
        /// and they convert to seek arguments. A statement that cannot be converted therefore still
        /// reports success, unlike SeekBy and SeekTo, which report false on a bad argument.
        /// </summary>
        public bool Seek(IScriptStatement statement)
        {
            bool outRes = true;

            if (_ContentItem != null && _ContentItem is ISeekableContent) {
                if (statement != null && statement.Args != null) {
                    ISeekableContent content = _ContentItem as ISeekableContent;
                    SeekEventArgs args;
                    SeekScriptHandler seekEvent = new SeekScriptHandler();
                    // TryCreate builds the seek arguments from the raw statement arguments; when
                    // it fails no seek happens and the default true is returned.
                    if (seekEvent.TryCreate(statement.Args, out args)) {
                        // The result comes from the content's own seek, so it can be false even
                        // when the arguments were valid.
                        outRes = content.SeekFromScript(args);
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Stub: always returns an empty string whatever the url.
        /// </summary>
        public string AccessUrl(object url)
        {
            return string.Empty;
        }

        public void AccessUrlAsync(object url)
        {
            // Does nothing on Android for now.
        }

        /// <summary>
        /// Stub: always reports success without acting.
        /// </summary>
        public bool HighlightRows(string[] args)
        {
            return true;
        }

        /// <summary>
        /// Moves playback by a relative amount parsed as a TimeSpan using the current culture. For
        /// example "00:00:10" gives 10 seconds, while a bare "10" parses as 10 days. A null, empty
        /// or unparseable code returns false and nothing is sent.
        /// </summary>
        public bool SeekBy(string timeCode)
        {
            bool outRes = false;
            TimeSpan seekAmount;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                if (!String.IsNullOrEmpty(timeCode) && TimeSpan.TryParse(timeCode, out seekAmount)) {
                    IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                    if (media != null) {
                        // The result is set before the call and only records that the request was
                        // forwarded; SeekBy's own outcome is not observed.
                        outRes = true;
                        media.SeekBy(seekAmount);
                    }
                }
            }
            return outRes;
        }

        /// <summary>
        /// Same parsing and result rules as SeekBy, but the parsed TimeSpan is an absolute position
        /// rather than an offset, so "00:01:30" asks for the point 90 seconds in.
        /// </summary>
        public bool SeekTo(string timeCode)
        {
            bool outRes = false;
            TimeSpan seekPosition;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                if (!String.IsNullOrEmpty(timeCode) && TimeSpan.TryParse(timeCode, out seekPosition)) {
                    IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                    if (media != null) {
                        outRes = true;
                        media.SeekTo(seekPosition);
                    }
                }
            }
            return outRes;
        }

        /// <summary>
        /// Play, Stop, Pause, TogglePlay and ToggleMute share one pattern: true means the item has
        /// media control and the call was made. No outcome is read back, and false means only that
        /// the item lacks media control or is null.
        /// </summary>
        public bool Play()
        {
            bool outRes = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                if (media != null) {
                    outRes = true;
                    media.Play();
                }
            }
            return outRes;
        }

        public bool Stop()
        {
            bool outRes = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                if (media != null) {
                    outRes = true;
                    media.Stop();
                }
            }
            return outRes;
        }

        public bool Pause()
        {
            bool outRes = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                if (media != null) {
                    outRes = true;
                    media.Pause();
                }
            }
            return outRes;
        }

        /// <summary>
        /// The toggle is delegated entirely to the item; no state is read or kept here.
        /// </summary>
        public bool TogglePlay()
        {
            bool outRes = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                if (media != null) {
                    outRes = true;
                    media.TogglePlay();
                }
            }
            return outRes;
        }

        public bool ToggleMute()
        {
            bool outRes = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                if (media != null) {
                    outRes = true;
                    media.ToggleMute();
                }
            }
            return outRes;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, ignoring surrounding
        /// whitespace. Values such as "1", "yes" or null fail, return false and leave the mute
        /// state unchanged.
        /// </summary>
        public bool SetMute(string val)
        {
            bool outRes = false;
            bool newMuteVal = false;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                if (bool.TryParse(val, out newMuteVal)) {
                    IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                    if (media != null) {
                        outRes = true;
                        media.Mute = newMuteVal;
                    }
                }
            }
            return outRes;
        }

        /// <summary>
        /// The balance is parsed with the current culture's number format and passed on without
        /// range checks. A value that does not parse returns false and sends nothing.
        /// </summary>
        public bool SetBalance(string val)
        {
            bool outRes = false;
            float balance = 0f;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                if (float.TryParse(val, out balance)) {
                    IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                    if (media != null) {
                        outRes = true;
                        media.SetBalance(balance);
                    }
                }
            }
            return outRes;
        }

        /// <summary>
        /// uint.TryParse rejects negative numbers, decimals such as "50.5", and anything above
        /// 4294967295. Accepted values are assigned to the item's volume unchanged, with no
        /// clamping here.
        /// </summary>
        public bool SetVolume(string val)
        {
            bool outRes = false;
            uint volume = 0;
            if (_ContentItem != null && _ContentItem is IMediaControlledContent) {
                if (uint.TryParse(val, out volume)) {
                    IMediaControlledContent media = _ContentItem as IMediaControlledContent;
                    if (media != null) {
                        outRes = true;
                        media.Volume = volume;
                    }
                }
            }
            return outRes;
        }

        #endregion

        #region Bands And Methods

        /// <summary>
        /// Stub: this and every following Field method, the route methods and the popup methods
        /// ignore their arguments and always report success.
        /// </summary>
        public bool FieldSeekTo(string label, string timeCode, string[] bandsArgs)
        {
            return true;
        }

        public bool FieldSeekBy(string label, string timeCode, string[] bands)
        {
            return true;
        }

        public bool FieldPlay(string label, string[] bands)
        {
            return true;
        }

        public bool FieldTogglePlay(string labek, string[] bands)
        {
            return true;
        }

        public bool FieldStop(string label, string[] bands)
        {
            return true;
        }

        public bool FieldPause(string label, string[] bands)
        {
            return true;
        }

        public bool FieldSetMute(string label, string val, string[] bands)
        {
            return true;
        }

        public bool FieldToggleMute(string label, string[] bands)
        {
            return true;
        }

        public bool FieldSetBalance(string label, string val, string[] bands)
        {
            return true;
        }

        public bool FieldSetVolume(string label, string val, string[] bands)
        {
            return true;
        }

        public bool ShowRoute(string[] args)
        {
            return true;
        }

        public bool PauseRoute()
        {
            return true;
        }

        public bool ResumeRoute()
        {
            return true;
        }

        public bool ClearRoute()
        {
            return true;
        }

        #endregion

        #region Panel Management methods

        public bool ShowPopup(string regionName, string breadcrumbIndex, string x, string y, string alignment, string offsetX, string offsetY)
        {
            return true;
        }

        public bool HidePopup(string regionName)
        {
            return true;
        }

        /// <summary>
        /// Returns true when the item has no zoom handler, so an unsupported command is not
        /// reported as a failure. When a handler exists, the result becomes the handler's own
        /// answer to the scale-to-fit command, which carries no payload.
        /// </summary>
        public bool ScaleToFit(bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    // Converts the duration and easing strings into the values the animation data
                    // needs. The call has no failure result, so whatever it produces is used in
                    // the zoom command.
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    outRes = viewer.HandleNewCommand(ZoomCommands.ScaleToFit, null, new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                }
            }

            return outRes;
        }

        /// <summary>
        /// The floor falls back to -1 when missing or unparseable, but x and y must both be
        /// integers. For x "120", y "40" and an empty floor, the command gets position 120,40 on
        /// floor -1. With x "12.5", int parsing fails, false is returned and nothing is sent.
        /// </summary>
        public bool PanTo(string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    int outValueX, outValueY;
                    int outValueFloor = 0;
                    // int.TryParse leaves 0 on failure, so -1 is set explicitly; without it a bad
                    // floor would look like a valid floor "0".
                    if (!int.TryParse(floor, out outValueFloor)) {
                        outValueFloor = -1;
                    }
                    if (int.TryParse(x, out outValueX) && int.TryParse(y, out outValueY)) {
                        viewer.HandleNewCommand(ZoomCommands.PanTo, new PositionAndFloorData(outValueX, outValueY, outValueFloor), new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        // Success here means the command was sent, not that the handler accepted
                        // it; the handler's return value is discarded, unlike ScaleToFit.
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Stub: always reports success without acting.
        /// </summary>
        public bool PanToBreadcrumb(string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        /// <summary>
        /// The factor must parse as a float. It is passed as a boxed value with the zoom command,
        /// and the handler's result is discarded; a bad factor returns false.
        /// </summary>
        public bool ZoomBy(string factor, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outValue;
                    if (float.TryParse(factor, out outValue)) {
                        viewer.HandleNewCommand(ZoomCommands.ZoomBy, outValue, new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Same parsing and result rules as ZoomBy; only the command sent differs.
        /// </summary>
        public bool ZoomTo(string scale, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outValue;
                    if (float.TryParse(scale, out outValue)) {
                        viewer.HandleNewCommand(ZoomCommands.ZoomTo, outValue, new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Stub: always reports success without acting.
        /// </summary>
        public bool ZoomToBreadcrumb(string scale, string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        /// <summary>
        /// The scale, x and y must all parse, while a bad floor falls back to -1. For scale "2", x
        /// "300", y "150" and floor "1", the payload is scale 2.0 at 300,150 on floor 1. If any
        /// required value fails, false is returned and nothing is sent.
        /// </summary>
        public bool ZoomAboutPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outValueScale;
                    int outValueX, outValueY;
                    int outValueFloor = 0;
                    if (!int.TryParse(floor, out outValueFloor)) {
                        outValueFloor = -1;
                    }
                    if (int.TryParse(x, out outValueX) && int.TryParse(y, out outValueY) && float.TryParse(scale, out outValueScale)) {
                        viewer.HandleNewCommand(ZoomCommands.ZoomAboutPoint, new ScaledPositionAndFloorData(outValueScale, outValueX, outValueY, outValueFloor), new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Parsing and fallback match ZoomAboutPoint exactly; only the command sent with the same
        /// kind of payload differs.
        /// </summary>
        public bool ZoomToPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outValueScale;
                    int outValueX, outValueY;
                    int outValueFloor = 0;
                    if (!int.TryParse(floor, out outValueFloor)) {
                        outValueFloor = -1;
                    }
                    if (int.TryParse(x, out outValueX) && int.TryParse(y, out outValueY) && float.TryParse(scale, out outValueScale)) {
                        viewer.HandleNewCommand(ZoomCommands.ZoomToPoint, new ScaledPositionAndFloorData(outValueScale, outValueX, outValueY, outValueFloor), new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// All four corner coordinates must parse as integers, or false is returned. They are
        /// passed in the order given, with no check that the first corner lies above and left of
        /// the second. A bad floor falls back to -1.
        /// </summary>
        public bool ZoomToRect(string x1, string y1, string x2, string y2, string floor, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    int outValueX1, outValueY1, outValueX2, outValueY2;
                    int outValueFloor = 0;
                    if (!int.TryParse(floor, out outValueFloor)) {
                        outValueFloor = -1;
                    }
                    if (int.TryParse(x1, out outValueX1) && int.TryParse(y1, out outValueY1) && int.TryParse(x2, out outValueX2) && int.TryParse(y2, out outValueY2)) {
                        viewer.HandleNewCommand(ZoomCommands.ZoomToRect, new RectangleAndFloorData(outValueX1, outValueY1, outValueX2, outValueY2, outValueFloor), new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// The amount is parsed as a float and sent as is; this method applies no unit or range. A
        /// bad amount returns false.
        /// </summary>
        public bool RotateBy(string amount, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outAngle = 0f;
                    if (float.TryParse(amount, out outAngle)) {
                        viewer.HandleNewCommand(ZoomCommands.RotateBy, outAngle, new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Same parsing and result rules as RotateBy; only the command sent differs.
        /// </summary>
        public bool RotateTo(string amount, bool animated, string duration, string easing)
        {
            bool outRes = true;

            if (_ContentItem is IZoomCommandHandler) {
                outRes = false;
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int zoomDuration;
                    AnimationTypes zoomEasing;
                    MiscUtilityFunctions.ParseZoomDurationAndEasing(duration, easing, out zoomDuration, out zoomEasing);
                    float outAngle = 0f;
                    if (float.TryParse(amount, out outAngle)) {
                        viewer.HandleNewCommand(ZoomCommands.RotateTo, outAngle, new ZoomAnimationData(animated, zoomDuration, zoomEasing));
                        outRes = true;
                    }
                }
            }

            return outRes;
        }

        /// <summary>
        /// Returns nothing, so a missing zoom handler or an unparseable value goes unreported. Only
        /// whole numbers are accepted: "2.5" is ignored. The command is sent with no animation
        /// data.
        /// </summary>
        public void SetMaxZoom(string max)
        {
            if (_ContentItem is IZoomCommandHandler) {
                IZoomCommandHandler viewer = _ContentItem as IZoomCommandHandler;
                if (viewer != null) {
                    int maxZoom = 0;
                    if (int.TryParse(max, out maxZoom)) {
                        viewer.HandleNewCommand(ZoomCommands.SetMaxZoom, maxZoom, null);
                    }
                }
            }
        }

        #endregion
    }
}
