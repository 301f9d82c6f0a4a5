/*
 * Field-data value holding one dynamic URL, which starts as an empty DynamicUrl or one built from
 * a given string; equality, hashing and the description all derive from that URL.
 */
namespace ContentManager.DataModel
{
    public class UrlBuiltin:FieldDataBuiltin
    {
        private DynamicUrl _location; 


        public UrlBuiltin()
        {
            _location = new DynamicUrl();
        }

        public UrlBuiltin(string url)
        {
            _location = new DynamicUrl(url);
        }

        [ExternalPropertyAttribute("property_location")]
        public DynamicUrl Location
        {
            get { return _location; }
            set { _location=value; }
        }



        /// <summary>
        /// A null argument or one that is not a UrlBuiltin fails the cast and returns false before
        /// the reference check.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as UrlBuiltin;
            if (null == o)
                return false;
            if (ReferenceEquals(this, obj))
                return true; //same object check
            return EqualsHelpers.ObjectEquals(_location, o.Location);
        }

        #region Object
        public override int GetHashCode()
        {
            return EqualsHelpers.ObjectGetHashCode(Location);
        }        
        #endregion
        public override string Description
        {
            // A null location concatenates as an empty string, giving "URL[]".
            get { return "URL[" + Location + "]"; }
        }
    }
}
