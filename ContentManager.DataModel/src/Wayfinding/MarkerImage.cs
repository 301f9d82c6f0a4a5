using System;
using System.Collections.Generic;
using ContentManager.Util;
using JetBrains.Annotations;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Marker image with a maximum size and pixel offset connecting
    /// marker location to image.
    /// </summary>
    [Serializable]
    public class MarkerImage : BaseLevel, ICloneable
    {
        #region Fields needed to serialize to app data

        double _maxWidth;
        double _maxHeight;
        double _offsetX;
        double _offsetY;
        /// <summary>
        /// A new image starts with a URL object whose deployment behaviour is CopySource, not with
        /// a null URL.
        /// </summary>
        DynamicUrl _imageUrl = new DynamicUrl(DeploymentBehavior.CopySource);

        #endregion

        /// <summary>
        /// Construct a marker image.
        /// </summary>
        public MarkerImage() { }

        /// <summary>
        /// Gets or sets the marker image source asset.
        /// </summary>
        /// <value>
        /// The image source asset URL.
        /// </value>
        [UsedImplicitly]
        public virtual DynamicUrl ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                // Goes through ProcessChange, unlike the plain numeric setters, so URL changes are
                // handled by the base class's change processing.
                ProcessChange(ref _imageUrl, value, "Image URL");
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the image.
        /// </summary>
        /// <value>
        /// Maximum width.
        /// </value>
        public virtual double MaxWidth
        {
            get { return _maxWidth; }
            set { _maxWidth = value; }
        }

        /// <summary>
        /// Gets or sets the maximum height of the marker image.
        /// </summary>
        /// <value>
        /// Maximum height.
        /// </value>
        public virtual double MaxHeight
        {
            get { return _maxHeight; }
            set { _maxHeight = value; }
        }

        /// <summary>
        /// Gets or sets painting offset along the X axis.
        /// </summary>
        /// <value>
        /// X axis pixelwise offset.
        /// </value>
        public virtual double OffsetX
        {
            get { return _offsetX; }
            set { _offsetX = value; }
        }

        /// <summary>
        /// Gets or sets painting offset along the Y axis.
        /// </summary>
        /// <value>
        /// Y axis pixelwise offset.
        /// </value>
        public virtual double OffsetY
        {
            get { return _offsetY; }
            set { _offsetY = value; }
        }

        /// <summary>
        /// Tests this MarkerImage instance for equivalence with another.
        /// </summary>
        /// <param name="obj"> The other object being compared with this instance. </param>
        /// <returns>
        /// <c>True</c> if the other instance is equivalent to this one.
        /// <c>False</c> if the other instance is does not equal this one.
        /// </returns>
        public override bool Equals(object obj)
        {
            var that = obj as MarkerImage;
            if (that == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The doubles are compared with exact equality, so values that differ only by rounding
            // make the images unequal.
            return EqualsHelpers.ObjectEquals(ImageUrl, that.ImageUrl)
                   && (MaxWidth == that.MaxWidth)
                   && (MaxHeight == that.MaxHeight)
                   && (OffsetX == that.OffsetX)
                   && (OffsetY == that.OffsetY);
        }

        /// <summary>
        /// Computes a hash code for this instance.
        /// </summary>
        /// <returns>
        /// The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(ImageUrl,
                                          MaxWidth,
                                          MaxHeight,
                                          OffsetX,
                                          OffsetY);
        }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;

            base.Assign(source);

            var that = (MarkerImage) source;
            ImageUrl = Cloning ? Clone(that.ImageUrl) : that.ImageUrl;
            MaxWidth = that.MaxWidth;
            MaxHeight = that.MaxHeight;
            OffsetX = that.OffsetX;
            OffsetY = that.OffsetY;
        }

        /// <summary>
        /// Gets dependent items that need to be persisted during serialization.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var deps = new List<ILevel>(base.DependentPersistentItems);
                var imageUrl = ImageUrl;
                // The URL is persisted as a dependency only when it is set.
                if (imageUrl != null)
                {
                    deps.Add(imageUrl);
                }
                return deps;
            }
        }
    }
}
