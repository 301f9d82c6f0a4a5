using System.Xml.Serialization;

namespace CommonShared
{
    /// <summary>
    /// One access PIN. Stored as a "Pins" element with ID, Number and Category attributes. The
    /// category is a KeypadPinCategory value; a higher value grants more rights.
    /// </summary>
    public class PinEntry
    {
        [XmlAttribute("ID")]
        public string PINID = string.Empty;

        [XmlAttribute("Number")]
        public string PINNumber = string.Empty;

        [XmlAttribute("Category")]
        public int PINCategory = (int)KeypadPinCategory.NotAuthorized;

        public PinEntry() { }

        public PinEntry(string pinId, string pinNumber, int pinCategory)
        {
            PINID = pinId;
            PINNumber = pinNumber;
            PINCategory = pinCategory;
        }
    }
}
