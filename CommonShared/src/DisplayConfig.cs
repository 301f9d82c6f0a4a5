using System.Xml.Serialization;


namespace CommonShared
{
    /// <summary>
    /// Screen list, serialized as repeated Display elements under DisplayConfig.
    /// </summary>
    [XmlRoot("DisplayConfig")]
    public class DisplayConfig
    {
        public const ushort MAX_DISPLAYS = 16;

        #region Member Variables

        [XmlElement("Display")]
        public Display[] Displays;

        // Convenience property for getting the display count
        public ushort DisplayCount
        {
            // This throws if Displays is null. The parameterless constructor leaves it null until
            // XML fills it.
            get { return (ushort)Displays.Length; }
        }

        #region Binary Serialize specific methods

        /// <summary>
        /// On a miss it returns false and hands back a fresh Display whose DisplayIndex is
        /// ushort.MaxValue, not null.
        /// </summary>
        public bool GetDisplay(ushort idx, out Display display)
        {
            if (idx < DisplayCount)
            {
                display = Displays[idx];
                return true;
            }
            display = new Display();
            return false;
        }
        
        /// <summary>
        /// This only shrinks the array. A larger count leaves the array unchanged.
        /// </summary>
        private void SetDisplayCount(ushort displaycount) 
        {
		    if(displaycount < DisplayCount) {
			    // Shrinking the array
			    Display[] dispCopy= new Display[displaycount];
			    for(ushort i = 0; i < displaycount; i++) {
				    dispCopy[i] = Displays[i];
			    }
			    Displays = dispCopy;
		    }
	    }
	
	    #endregion	
        #endregion

        #region Constructors

        /// <summary>
        /// Caps the count at 16 and gives each slot its array position as DisplayIndex.
        /// </summary>
        public DisplayConfig(ushort displaycount)
        {
		    /* set max number of displays*/
            if (displaycount > MAX_DISPLAYS)
            {
                displaycount = MAX_DISPLAYS;
            }
            Displays = new Display[displaycount];
            for (ushort i = 0; i < displaycount; i++)
            {
                Displays[i] = new Display();
                Displays[i].DisplayIndex = i;
            }
        }

        /// <summary>
        /// Used by XML deserialization. Displays stays null until it is filled.
        /// </summary>
        protected DisplayConfig() { }
        
        #endregion

        #region Managment Methods

        public bool SetDisplay(ushort idx, ushort width, ushort height, ushort horizaspect, ushort vertaspect, ushort rotation, bool fullscreen)
        {
            // An out-of-range idx returns false without touching any display.
            return (idx < DisplayCount && Displays[idx].SetDisplay(idx, width, height, horizaspect, vertaspect, rotation, fullscreen));
        }

        /// <summary>
        /// since the Graphics Device Adapter Count can vary and the display configs can get out of sync between
        /// different monitors o different devices we need to be able to determine which adapter should we use
        /// we look for the first unused adapter
        /// </summary>
        public int GetNextOpenDisplayAdapterIndex(int adapterCount)
        {
            // Returns the lowest adapter number in 0..adapterCount-1 that no display claims, or
            // -1. For example, with indexes {0, 1} and 3 adapters, it returns 2.
            int adapterIndex = -1;
            for (int i = 0; i < adapterCount; i++)
            {
                bool isFound = true;
                for (int j = 0; j < DisplayCount; j++)
                {
                    if (Displays[j].DisplayIndex == i)
                    {
                        isFound = false;
                        break; 
                    }
                }
                if (isFound == true)
                {
                    adapterIndex = i;
                    break;
                }
            }
            return adapterIndex;
        }

        #endregion
    }
}
