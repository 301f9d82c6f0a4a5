/*
 * A fixed piece of URL text. Value returns Text whether or not a context is given, which is why
 * IsStatic is true. Text is kept non-null: it starts empty and its setter ignores null, so the
 * string constructor called with null also leaves it empty. This lets Equals and GetHashCode use
 * Text without null checks.
 */
namespace ContentManager.DataModel
{
    public class DynamicUrlLiteral : DynamicUrlValue
    {
        public DynamicUrlLiteral()
            : this(string.Empty)
        {
        }

        private string _text = string.Empty;
        public DynamicUrlLiteral(string text)
        {
            this.Text = text;
        }

        [ExternalProperty("property_literalValue")]
        public virtual string Text
        {
            get { return _text; }
            set 
            {
                // Assigning null is silently ignored, and the previous text is kept.
                if (value != null)
                {
                    _text = value;
                }
            }
        }

        public override string Value(IPlayerContext context)
        {
            return Text;
        }

        public override bool IsStatic
        {
            get { return true; }
        }

        /// <summary>
        /// The source must be a DynamicUrlLiteral, or the cast throws.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                this.Text = ((DynamicUrlLiteral)source).Text;
            }
        }

        public override bool Equals (object obj)
        {
            if (!(obj is DynamicUrlLiteral))
            {
                return false;
            }

            var otherAsLiteral = (DynamicUrlLiteral)obj;

            return (Text == otherAsLiteral.Text);
        }

        public override int GetHashCode ()
        {
            return Text.GetHashCode() ;
        }
    }
}
