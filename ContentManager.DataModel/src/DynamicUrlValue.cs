/*
 * Abstract base for the parts of a dynamic URL. The XmlInclude attributes name the three
 * subclasses, so XmlSerializer can read and write them through base-typed references. By default,
 * SerializableValue and ToString evaluate Value against a single shared dummy context.
 */
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [System.Serializable]
    [XmlInclude(typeof(DynamicUrlMachineAttribute))]
    [XmlInclude(typeof(DynamicUrlLiteral))]
    [XmlInclude(typeof(DynamicUrlDateTime))]
    public abstract class DynamicUrlValue : BaseLevel
    {
        public abstract string Value(IPlayerContext context);

        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        public abstract bool IsStatic
        {
            get;
        }

        /// <summary>
        /// Subclasses whose Value depends on a real context override this to give a stable
        /// serialized form.
        /// </summary>
        public virtual string SerializableValue()
        {
            return this.Value(DummyContext);
        }

        public override string ToString()
        {
            return SerializableValue();
        }

        protected DynamicUrlValue()
        {
        }

        /// <summary>
        /// Created once and shared by all subclasses. It is built from a new Machine and a null
        /// second argument.
        /// </summary>
        protected static readonly IPlayerContext DummyContext = new BasicContext(new Machine(), null);
    }
}
