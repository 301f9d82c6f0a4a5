/*
 * Holds the parsed arguments of a popup command: the region to show, where to place it, how to
 * align it and an extra offset. Create turns raw string arguments into an instance. It logs an
 * error and returns null, instead of throwing, when the region name is blank or no location
 * parses.
 */
using System;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;

namespace AlvoNo.Wayfinding.Popups
{
    public class PopupCommandData
    {
        #region Constructors

        public PopupCommandData(string regionName)
        {
            // Whitespace-only names are rejected as well, with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(regionName))
            {
                throw new ArgumentNullException(nameof(regionName));
            }

            RegionName = regionName;
        }

        #endregion Constructors
        #region Properties

        public string RegionName { get; }
        public PointD? Position { get; set; }
        public int? BreadcrumbIndex { get; set; }
        public PopupAlignment Alignment { get; set; }
        public PointD Offset { get; set; }

        #endregion Properties

        #region Methods

        public static PopupCommandData Create(string regionName, string x, string y,
            string breadcrumbIndex, string alignment, string offsetX, string offsetY)
        {
            if (string.IsNullOrWhiteSpace(regionName))
            {
                Logging.Logger.Error(
                    $"Failed to create '{nameof(PopupCommandData)}' instance.  Parameter '{nameof(regionName)}' cannot be null.");
                return null;
            }

            PopupCommandData commandData = new PopupCommandData(regionName);

            double xResult;
            double yResult;
            // A position is set only when both coordinates parse.
            if (double.TryParse(x, out xResult) && double.TryParse(y, out yResult))
            {
                commandData.Position = new PointD(xResult, yResult);
            }

            int intResult;
            // The breadcrumb index is used only when there is no position: x "1", y "2" and index
            // "3" give Position (1,2) and no index.
            if (!commandData.Position.HasValue && int.TryParse(breadcrumbIndex, out intResult))
            {
                commandData.BreadcrumbIndex = intResult;
            }

            if (!commandData.Position.HasValue)
            {
                if (!commandData.BreadcrumbIndex.HasValue)
                {
                    Logging.Logger.Error(
                        $"Failed to create '{nameof(PopupCommandData)}' instance.  Either '{nameof(x)}' and " +
                        $"'{nameof(y)}' parameter values must be specified or a '{nameof(breadcrumbIndex)}' parameter value must be specified.");
                    return null;
                }
            }

            PopupAlignment popupAlignment;
            // Matched ignoring case; a value that does not parse leaves Alignment at its default.
            if (Enum.TryParse(alignment, true, out popupAlignment))
            {
                commandData.Alignment = popupAlignment;
            }

            double xOffset;
            // Each offset falls back to 0 on its own: offsetX "5" with an empty offsetY gives (5,
            // 0).
            if (!double.TryParse(offsetX, out xOffset))
            {
                xOffset = 0;
            }

            double yOffset;
            if (!double.TryParse(offsetY, out yOffset))
            {
                yOffset = 0;
            }

            commandData.Offset = new PointD(xOffset, yOffset);

            return commandData;
        }

        #endregion Methods
    }
}
