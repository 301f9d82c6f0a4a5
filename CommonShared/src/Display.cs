/*
 * Plain record of one display's index, size, aspect, rotation and input and fullscreen flags; the
 * constructor gives unassigned defaults and SetDisplay fills every field in one call.
 */
using System.Xml.Serialization;

namespace CommonShared
{
    public class Display
    {
        #region Member Variables

        public ushort DisplayIndex;

        public ushort Width;
        public ushort Height;
        public ushort HorizontalAspect;
        public ushort VerticalAspect;
        
        public ushort Rotation;
        public bool InputDisabled;
        public bool FullScreen;

        public bool ConstrainProportions;
        public bool LockRotation;
        #endregion

        #region Constructors

        public Display()
        {
            // ushort.MaxValue (65535) is above any index DisplayConfig assigns, since that class
            // caps its array at 16 entries.
            DisplayIndex = ushort.MaxValue;

            Width = 0;
            Height = 0;
            HorizontalAspect = 0;
            VerticalAspect = 0;
            Rotation = 0;
            InputDisabled = false;
            FullScreen = true;

            LockRotation = false;
        }

        #endregion

        #region Managment Methods
        /// <summary>
        /// Always returns true. It also resets InputDisabled and LockRotation to false and sets
        /// ConstrainProportions, which the constructor leaves false, to true.
        /// </summary>
        public bool SetDisplay(ushort idx, ushort width, ushort height, ushort horizaspect, ushort vertaspect, ushort rotation, bool fullscreen)
        {
            DisplayIndex = idx;
            Width = width;
            Height = height;
            HorizontalAspect = horizaspect;
            VerticalAspect = vertaspect;
            Rotation = rotation;
            InputDisabled = false;
            FullScreen = fullscreen;
            ConstrainProportions = true;
            LockRotation = false;
            return true;
        }
        #endregion
    }
}
