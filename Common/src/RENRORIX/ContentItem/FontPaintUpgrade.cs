/*
 * Holds pending font changes for a paint: each setter stores a height or typeface and raises its
 * matching flag, and the getters return the stored value. ResetData clears every flag and value
 * together, and DelayPaintUpdate is a separate flag that only reset touches.
 */
namespace RENRORIX.ContentItem
{
    class FontPaintUpgrade
    {
        bool TempDelayPaintUpdate;
        public bool DelayPaintUpdate
        {
            get
            {
                return TempDelayPaintUpdate;
            }
            set
            {
                TempDelayPaintUpdate = value;
            }
        }

        public bool ChangesToFontHeight{get;protected set;}
        float _fontHeight;
        public void SetFontHeight(float height)
        {
            _fontHeight = height;
            // Because the setter is protected, outside code can raise this flag only through this
            // method and can lower it only through ResetData.
            ChangesToFontHeight = true;
        }
        public float GetFontHeight()
        {
            return _fontHeight;
        }

        public bool ChangesToFont { get; protected set; }
        Android.Graphics.Typeface _FontTypeface;
        public void SetFontFace(Android.Graphics.Typeface newTypeface)
        {
            _FontTypeface = newTypeface;
            ChangesToFont = true;
        }
        public Android.Graphics.Typeface GetFontFace()
        {
            return _FontTypeface;
        }

        public void ResetData()
        {
            DelayPaintUpdate = false;
            ChangesToFontHeight = false;
            // After a reset GetFontHeight returns -1, while before any set or reset it returns 0.
            _fontHeight = -1;
            ChangesToFont = false;
            _FontTypeface = null;            
        }

    }

}
