/*
 * Implements the content player contracts with no behavior: every bool member returns true,
 * AccessUrl returns an empty string, and the void members do nothing. Script commands sent to it
 * therefore report success without effect. FriendlyName is the only member that keeps a value.
 */
using System;

using ZalvaTro.Contracts.Players;


namespace LocationServices.Behaviors.Players
{
    /// <summary>
    /// This class is a blank implementation of IContentPlayer. The intent is not that
    /// this player be a functional container for content, but rather be used to satisfy dependencies.
    /// (So the service and action can be processed maybe).
    /// </summary>
    public class ContentPlayerImpl : IContentPlayer
    {
        #region IAnyPlayer Implimentation

        /// <summary>
        /// Plain auto-property; nothing in this class reads it.
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Virtual, like HighlightRows, so a subclass can supply real handling while the other
        /// members stay fixed at success.
        /// </summary>
        public virtual bool SetArgument(string s, string s1)
        {
            return true;
        }

        public bool PrintFromScript(string[] args)
        {
            return true;
        }

        /// <summary>
        /// The statement is not inspected, so any seek target is accepted.
        /// </summary>
        public bool Seek(IScriptStatement statement)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string rather than null, so callers can use the result without a null
        /// check.
        /// </summary>
        public string AccessUrl(object url)
        {
            return string.Empty;
        }

        /// <summary>
        /// Asynchronous counterpart that does no work and has no completion signal of its own.
        /// </summary>
        public void AccessUrlAsync(Object url)
        {

        }

        public virtual bool HighlightRows(string[] args)
        {              
            return true;
        }

        public bool SeekBy(string timeCode)
        {
            return true;
        }

        public bool SeekTo(string timeCode)
        {
            return true;
        }

        /// <summary>
        /// Play, Stop, Resume and Pause keep no playback state, so their order does not matter and
        /// each call succeeds.
        /// </summary>
        public bool Play()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool Resume()
        {
            return true;
        }

        public bool Pause()
        {
            return true;
        }

        /// <summary>
        /// The field variants take a label and band arguments, which are ignored the same way as in
        /// the plain transport calls.
        /// </summary>
        public bool FieldSeekTo(string label, string timeCode, string[] bandsArgs)
        {
            return true;
        }

        public bool TogglePlay()
        {
            return true;
        }

        

        /// <summary>
        /// Audio settings take their value as a string and never parse it, so malformed input such
        /// as "abc" still returns true.
        /// </summary>
        public bool SetMute(string val)
        {
            return true;
        }

        public bool ToggleMute()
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
        #endregion

        #region IScriptEnabledPlayer Implimentation

        /// <summary>
        /// ShowRoute accepts any args array, including null, since it is never touched.
        /// </summary>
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

        #region IRegionExtensionPlayer Implimentation

        /// <summary>
        /// Coordinates, offsets and alignment arrive as strings and are never parsed or
        /// range-checked.
        /// </summary>
        public bool ShowPopup(string regionName, string breadcrumbIndex, string x, string y,
            string alignment, string offsetX, string offsetY)
        {
            return true;
        }

        public bool HidePopup(string regionName)
        {
            return true;
        }

        #endregion

        #region IZoomPanPlayer Implimentation

        /// <summary>
        /// Zoom, pan and rotate calls ignore the animated flag, duration and easing, so nothing is
        /// scheduled and each returns true at once.
        /// </summary>
        public bool ScaleToFit(bool animated, string duration, string easing)
        {
            return true;
        }

        public bool PanTo(string x, string y, string floor, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool PanToBreadcrumb(string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomBy(string factor, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomTo(string scale, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomToBreadcrumb(string scale, string breadcrumbIndex, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomAboutPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomToPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool ZoomToRect(string x1, string y1, string x2, string y2, string floor, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool RotateTo(string angle, bool animated, string duration, string easing)
        {
            return true;
        }

        public bool RotateBy(string angle, bool animated, string duration, string easing)
        {
            return true;
        }

        /// <summary>
        /// Unlike the other zoom members, this one is void and gives the caller no result to check.
        /// </summary>
        public void SetMaxZoom(string zoom)
        {
        }

        #endregion
    }
}
