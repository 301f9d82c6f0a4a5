/*
 * Shows and hides map popups, each bound to a template region found by friendly name, compared
 * case-insensitively. Popups are created on first request and cached for reuse. ShowPopup places a
 * popup from an explicit point or a floor breadcrumb, converted to pixels through the current
 * floor's coordinate system. When the floor has no content info yet, the request is also queued,
 * and ShowPendingPopups replays the queue. Dispose releases every cached popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Component;
using Common.DataManagement;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using static Logging;
using JetBrains.Annotations;

namespace AlvoNo.Wayfinding.Popups
{
    public class PopupManager : IDisposable
    {
        private readonly List<MapPopup> _Popups = new List<MapPopup>();

        // Popups shown before the floor image has render information; placed again once it has.
        private readonly List<PopupCommandData> _PendingPopups = new List<PopupCommandData>();

        private bool _Disposed;

        public TemplateComponent Template { get; }

        public FloorComponent CurrentFloor { get; set; }

        #region Constructors

        public PopupManager([NotNull] TemplateComponent template, FloorComponent currentFloor)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            Template = template;
            CurrentFloor = currentFloor;
        }

        #endregion

        public bool ShowPopup(PopupCommandData commandData)
        {
            if (commandData == null)
            {
                Logger.Error($"{nameof(PopupManager)}.{nameof(ShowPopup)}: The value of parameter " +
                             $"'{nameof(commandData)}' cannot be null.");
                return false;
            }

            // Either an explicit position or a breadcrumb index is required; when both are set,
            // the position wins below.
            if (!commandData.Position.HasValue && !commandData.BreadcrumbIndex.HasValue)
            {
                Logger.Error($"{nameof(PopupManager)}.{nameof(ShowPopup)}: The values of " +
                             $"'{nameof(commandData.Position)}' and '{nameof(commandData.BreadcrumbIndex)}' " +
                             "are null.  Either an (x,y) position or breadcrumb index must be specified.");
                return false;
            }

            if (CurrentFloor == null)
            {
                Logger.Warn($"{nameof(PopupManager)}.{nameof(ShowPopup)}: Property " +
                            $"'{nameof(CurrentFloor)}' is null.");
                return false;
            }

            var popup = FindOrCreatePopup(commandData.RegionName);
            if (popup == null)
            {
                Logger.Warn($"{nameof(PopupManager)}.{nameof(ShowPopup)}: Failed to find or create a map " +
                            $"popup from region '{commandData.RegionName}'.");
                return false;
            }

            PointD position;
            var alignment = commandData.Alignment;

            if (commandData.Position != null)
            {
                position = commandData.Position.Value;
            }
            else
            {
                // Only breadcrumb placement can override the requested alignment.
                var point = CurrentFloor.GetBreadcrumb(commandData.BreadcrumbIndex.Value);
                if (point == null)
                {
                    Logger.Warn($"{nameof(PopupManager)}.{nameof(ShowPopup)}: Failed to find a breadcrumb " +
                                $"for breadcrumb index '{commandData.BreadcrumbIndex}'.");
                    return false;
                }

                position = point.Point.Location.Position;
                CheckForAlignmentOverride(point, ref alignment);
            }

            var popupPosition = CurrentFloor.CurrentCoordinateSystem.ActualToPixels(position);
            popup.AttachToFloor(CurrentFloor);
            popup.SetPosition(popupPosition, alignment, commandData.Offset);
            popup.Visible = true;
            // The popup is shown now and also queued, so a replay through ShowPendingPopups
            // positions it again; if content info is still missing then, it is queued again.
            if (CurrentFloor.LastKnownContentInfo == null)
            {
                _PendingPopups.Add(commandData);
            }

            return true;
        }

        public bool HidePopup(string regionName)
        {
            if (string.IsNullOrWhiteSpace(regionName))
            {
                Logger.Error($"{nameof(PopupManager)}.{nameof(HidePopup)}: The value of parameter " +
                             $"'{nameof(regionName)}' cannot be null.");
                return false;
            }

            var popup = FindPopup(regionName);
            if (popup == null)
            {
                Logger.Warn($"{nameof(PopupManager)}.{nameof(HidePopup)}: Failed to find an existing map " +
                            $"popup derived from region '{regionName}'.");
                return false;
            }

            // Pending requests for this region are dropped so a later replay does not show it
            // again.
            _PendingPopups.RemoveAll(p => p.RegionName.Equals(regionName, StringComparison.OrdinalIgnoreCase));
            popup.Visible = false;
            return true;
        }

        public void ShowPendingPopups()
        {
            // The queue is copied and cleared first because each replayed ShowPopup may add to it;
            // replays that fail are not queued again.
            var pending = _PendingPopups.ToList();
            _PendingPopups.Clear();
            pending.ForEach(p => ShowPopup(p));
        }

        public void HideAllPopups()
        {
            // Hiding everything also empties the queue, so nothing reappears on the next replay.
            _Popups.ForEach(p => p.Visible = false);
            _PendingPopups.Clear();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Repeated calls return early, and popups are disposed only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }

            if (disposing)
            {
                _Popups.ForEach(p => p.Dispose());
                _Popups.Clear();
            }

            _Disposed = true;
        }

        #endregion

        #region Private methods

        private MapPopup FindOrCreatePopup(string regionName)
        {
            var popup = FindPopup(regionName);
            if (popup != null)
            {
                return popup;
            }

            // Could not find an existing popup, try to create a new one based on the named region

            var region = Template.Components.OfType<RegionComponent>()
                .FirstOrDefault(r => r.FriendlyName.Equals(regionName, StringComparison.OrdinalIgnoreCase));

            if (region == null)
            {
                return null;
            }

            popup = new MapPopup(region);
            _Popups.Add(popup);
            return popup;
        }

        private MapPopup FindPopup(string regionName)
        {
            return _Popups.FirstOrDefault(
                p => p.Region.FriendlyName.Equals(regionName, StringComparison.OrdinalIgnoreCase));
        }

        private void CheckForAlignmentOverride(RoutePointFeatureSet breadcrumb, ref PopupAlignment alignment)
        {
            var overrideAlignment = breadcrumb.ValueI18n("PopupAlignment");
            if (string.IsNullOrWhiteSpace(overrideAlignment))
            {
                return;
            }

            PopupAlignment overrideAlignmentEnumValue;
            // The breadcrumb value must parse as a PopupAlignment name or number. This
            // Enum.TryParse overload is case-sensitive, and an unparsable value keeps the
            // requested alignment.
            if (Enum.TryParse(overrideAlignment, out overrideAlignmentEnumValue))
            {
                alignment = overrideAlignmentEnumValue;
            }
        }

        #endregion
    }
}
