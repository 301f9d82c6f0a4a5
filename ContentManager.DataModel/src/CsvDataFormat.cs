/*
 * Describes a separated-text data format by six settings: separator, qualifier and escape
 * characters, the use-qualifier and use-escape switches, and a header-row flag, defaulting to
 * comma, double quote, double quote and true for all three switches. Equals, GetHashCode and
 * Assign all cover exactly these six.
 */
namespace ContentManager.DataModel
{
    [ExternalProperty(150)]
    public class CsvDataFormat : DataFormat
    {
        private char _separator = ',';
        [ExternalProperty("property_separator")]
        public virtual char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }

        private char _qualifier = '"';
        [ExternalProperty("property_qualifier")]
        public virtual char Qualifier
        {
            get { return _qualifier; }
            set { _qualifier = value; }
        }

        private bool _useQualifier = true;
        [ExternalProperty("property_useQualifier")]
        public virtual bool UseQualifier
        {
            get { return _useQualifier; }
            set { _useQualifier = value; }
        }

        private bool _useEscape = true;
        [ExternalProperty("property_useEscape")]
        public virtual bool UseEscape
        {
            get { return _useEscape; }
            set { _useEscape = value; }
        }

        private char _escape = '"';
        [ExternalProperty("property_escape")]
        public virtual char Escape
        {
            get { return _escape; }
            set { _escape = value; }
        }

        private bool _hasHeaderRow = true;
        [ExternalProperty("property_hasHeaderRow")]
        public virtual bool HasHeaderRow
        {
            get { return _hasHeaderRow; }
            set { _hasHeaderRow = value; }
        }

        public override string ToString()
        {
            return "Separated text";
        }

        /// <summary>
        /// Only a CsvDataFormat or a subclass can be equal; null and other formats give false, and
        /// state held by the base class is not compared.
        /// </summary>
        public override bool Equals(object that)
        {
            bool areEqual = false;
            CsvDataFormat thatFS = that as CsvDataFormat;

            if (thatFS != null)
            {
                areEqual = (Escape == thatFS.Escape
                    && UseEscape == thatFS.UseEscape
                    && Separator == thatFS.Separator
                    && Qualifier == thatFS.Qualifier
                    && UseQualifier == thatFS.UseQualifier
                    && HasHeaderRow == thatFS.HasHeaderRow);
            }

            return areEqual;
        }

        public override int GetHashCode()
        {
            // XOR of the six field hashes stays consistent with Equals, since equal settings hash
            // alike; equal values in two fields cancel, so with defaults the qualifier and escape
            // hashes (both '"') drop out, as do the two true switches.
            return Separator.GetHashCode() ^
                    Qualifier.GetHashCode() ^
                    UseQualifier.GetHashCode() ^
                    HasHeaderRow.GetHashCode() ^
                    UseEscape.GetHashCode() ^
                    Escape.GetHashCode();
        }

        /// <summary>
        /// The source must be a CsvDataFormat or the cast throws, after base.Assign has already
        /// run; a self-assignment does nothing.
        /// </summary>
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);

                CsvDataFormat csvDataFormatSource = (CsvDataFormat)source;

                Escape = csvDataFormatSource.Escape;
                UseEscape = csvDataFormatSource.UseEscape;
                Separator = csvDataFormatSource.Separator;
                Qualifier = csvDataFormatSource.Qualifier;
                UseQualifier = csvDataFormatSource.UseQualifier;
                HasHeaderRow = csvDataFormatSource.HasHeaderRow;
            }
        }
    }
}
