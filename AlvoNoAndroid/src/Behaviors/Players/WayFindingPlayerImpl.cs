/*
 * Forwards wayfinding script commands from a player to the content item it wraps. Route and popup
 * commands cast `_ContentItem` to `WayfindingItem` and return false when the cast fails. Pan and
 * zoom commands instead cast it to `IZoomCommandHandler`, parse their string arguments and send a
 * `ZoomCommands` value with `ZoomAnimationData`.
 */
using System;
using System.Linq;

using RENRORIX.Contracts;

using CommonShared;

using AlvoNo.Wayfinding;

namespace AlvoNo.Behaviors.Players
{
    public class WayFindingPlayerImpl : ContentPlayerImpl
    {
        public WayFindingPlayerImpl(WayfindingItem wayfindingItem) : base( wayfindingItem )
        {
        }

        public override bool ShowRoute(string[] args)
        {
            bool retVal = false;

            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            // Null or empty args skip the call, so the result stays false.
            if(wayfindingItem != null && args != null && args.Any())
            {
                retVal = wayfindingItem.SetWayfindingArgument(args);
            }

            return retVal;
        }

        public override bool PauseRoute()
        {
            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            return (wayfindingItem != null) ? wayfindingItem.PauseRoute() : false;
        }

        public override bool ResumeRoute()
        {
            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            return (wayfindingItem != null) ? wayfindingItem.ResumeRoute() : false;
        }

        public override bool ClearRoute()
        {
            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            return (wayfindingItem != null) ? wayfindingItem.ClearRoute() : false;
        }

        public override bool ShowPopup(string regionName, string x, string y, string breadcrumbIndex, string alignment, string offsetX, string offsetY)
        {
            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            return (wayfindingItem != null) ? wayfindingItem.ShowPopup( regionName, x, y, breadcrumbIndex, alignment, offsetX, offsetY ) : false;
        }

        public override bool HidePopup(string regionName)
        {
            WayfindingItem wayfindingItem = _ContentItem as WayfindingItem;

            return (wayfindingItem != null) ? wayfindingItem.HidePopup( regionName ) : false;
        }
        
        public override bool PanToBreadcrumb(string breadcrumbIndex, bool animated, string duration, string easing)
        {
            // Starts true, so an item that does not take zoom commands still reports success.
            // Inside the branch it drops to false, so only a parsed index turns it back to true.
            bool retVal = true;

            IZoomCommandHandler zoomHandler = _ContentItem as IZoomCommandHandler;

            if(zoomHandler != null)
            {
                retVal = false;

                int aniDuration;
                AnimationTypes aniType;

                // Duration and easing are parsed before the index is checked, whether or not that
                // check later passes.
                MiscUtilityFunctions.ParseZoomDurationAndEasing( duration, easing, out aniDuration, out aniType );

                int bcIndex;
                // For example, "3" pans to breadcrumb 3. A value such as "abc", an empty string or
                // null fails to parse, so no command is sent and the method returns false.
                if(Int32.TryParse( breadcrumbIndex, out bcIndex ))
                {
                    zoomHandler.HandleNewCommand( ZoomCommands.PanToBreadcrumb, bcIndex, new ZoomAnimationData( animated, aniDuration, aniType ) );

                    retVal = true;
                }   
            }

            return retVal;
        }

        public override bool ZoomToBreadcrumb(string scale, string breadcrumbIndex, bool animated, string duration, string easing)
        {
            bool retVal = true;

            IZoomCommandHandler zoomHandler = _ContentItem as IZoomCommandHandler;

            if(zoomHandler != null)
            {
                retVal = false;

                int aniDuration;
                AnimationTypes aniType;

                MiscUtilityFunctions.ParseZoomDurationAndEasing( duration, easing, out aniDuration, out aniType );

                float sVal;
                int bcIndex;

                // Both values must parse. For example, scale "1.5" with index "2" sends a Scale
                // command carrying `ScaledBreadcrumbData(1.5, 2)`. `Single.TryParse` follows the
                // current culture, so the decimal separator depends on the device settings.
                if(Single.TryParse(scale, out sVal) && Int32.TryParse( breadcrumbIndex, out bcIndex ))
                {
                    zoomHandler.HandleNewCommand( ZoomCommands.Scale, new ScaledBreadcrumbData( sVal, bcIndex ), new ZoomAnimationData( animated, aniDuration, aniType ) );

                    retVal = true;
                }   
            }

            return retVal;
        }        
    }
}
