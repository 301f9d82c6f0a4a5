/*
 * A URL part resolved from a named variable of the player context. Unlike the base class, Name is
 * serialized (NameSpecified is true), and it is the only state: equality, hashing, copying and
 * ToString all depend on it alone. At runtime Value looks the variable up in the context. Without
 * a context it returns "%Name%" as a placeholder for the creator.
 */
namespace ContentManager.DataModel
{
    using System.Xml.Serialization;
    public class DynamicUrlMachineAttribute : DynamicUrlValue
    {
        public DynamicUrlMachineAttribute()
            : this(string.Empty)
        {
        }

        private string _name = string.Empty;
        public DynamicUrlMachineAttribute(string text)
        {
            this.Name = text;
        }

        /// <summary>
        /// Overrides the base class's false, so XmlSerializer writes Name for this type.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return true; }
        }

        [ExternalProperty("property_name")]
        public override string Name
        {
            get { return _name; }
            set 
            {
                // Null is ignored, so Name stays non-null and GetHashCode can call
                // Name.GetHashCode directly.
                if (value != null)
                {
                    _name = value;
                }
            }
        }

        public override string Value(IPlayerContext context)
        {
            var res = string.Empty;

            if (context != null)
            {
                // Then its runtime.
                context.TryGetVariableValue(Name, out res);
            }
            else
            {
                // Creator.

                // return the variable encapsulated in % delimiters.
                res = string.Format("%{0}%", Name);
            }

            return res;
        }

        public override bool IsStatic
        {
            get { return false; }
        }

        /// <summary>
        /// The source must be a DynamicUrlMachineAttribute, or the cast throws.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                this.Name = ((DynamicUrlMachineAttribute)source).Name;
            }
        }

        public override bool Equals (object obj)
        {
            if (!(obj is DynamicUrlMachineAttribute))
            {
                return false;
            }

            var otherAsLiteral = (DynamicUrlMachineAttribute)obj;

            return (Name == otherAsLiteral.Name);
        }

        public override int GetHashCode ()
        {
            return Name.GetHashCode() ;
        }

        /// <summary>
        /// For example, a variable named "id" prints as "Machine[id]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Machine[{0}]", Name);
        }
    }
}
