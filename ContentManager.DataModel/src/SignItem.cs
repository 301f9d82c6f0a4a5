/*
 * Abstract base for items shown on a sign, holding duration, description, URL, condition, bar
 * codes, a logging flag and per-item variables. Most setters go through the inherited
 * ProcessChange family, while parallel "Serializable" and "DbSerializable" properties expose the
 * same bar codes and variables as XML-friendly values or JSON text. Variable lookup runs upward:
 * CollectAllVariables gathers ancestors first and then overlays this item's own entries.
 * ResolveFromVariables and the protected TryParse helpers let a player context override values
 * such as the duration by variable name. Assign copies everything from another item and uses clone
 * helpers for reference parts only while Cloning is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using ContentManager.Util;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude( typeof( Content ) )]
    [XmlInclude( typeof( SignApp ) )]
    public abstract class SignItem : ExternallyReferencedLevel
    {
        /// <summary>
        /// Calls the virtual DefaultDuration, so a subclass override decides the starting duration
        /// even before the subclass constructor body runs. With this constructor DynamicUrl stays
        /// null.
        /// </summary>
        public SignItem()
        {
            _duration = DefaultDuration;
        }

        /// <summary>
        /// Chains to the parameterless constructor for the duration, then creates a DynamicUrl from
        /// the given deployment behavior.
        /// </summary>
        public SignItem( DeploymentBehavior defaultBehavior )
            : this()
        {
            _dynamicUrl = new DynamicUrl( defaultBehavior );
        }

        [XmlIgnore]
        public virtual TimeSpan DefaultDuration
        {
            get
            {
                // The base default is 30 seconds, and subclasses may override it.
                return TimeSpan.FromSeconds( 30 );
            }
        }

        [ExternalProperty( "property_description", 3 )]
        public virtual string Description
        {
            get
            {
                return _description;
            }
            set
            {
                ProcessChange( ref _description, value, "Description" );
            }
        }

        [ExternalProperty( "property_location", false, true, 1, "", false )]
        public virtual DynamicUrl DynamicUrl
        {
            get
            {
                return _dynamicUrl;
            }
            set
            {
                ProcessChange( ref _dynamicUrl, value, "URL", Changed );
            }
        }

        /// <summary>
        /// Base items report false; subclasses override this when they need a duration.
        /// </summary>
        public virtual bool RequiresDuration()
        {
            return false;
        }

        [ExternalProperty( "property_duration", false, false, 100, "duration", false )]
        [XmlIgnore]
        public virtual TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Negative spans throw ArgumentException, but TimeSpan.Zero passes, so a zero
                // duration is accepted.
                if ( value < TimeSpan.Zero )
                {
                    throw new ArgumentException( "Duration value must be greater than zero, not " + value.ToString() );
                }
                ProcessChange( ref _duration, value, "Duration" );
            }
        }

        [ExternalProperty( "property_durationVariable", false, false, 120, "duration", false )]
        public virtual string DurationVariableName
        {
            get
            {
                return _durationVariableName;
            }
            set
            {
                ProcessChange( ref _durationVariableName, value, "Duration variable name" );
            }
        }

        /// <summary>
        /// Because Duration is XmlIgnore, XML carries the duration as this tick count. The setter
        /// writes the field directly without ProcessChange; for example 300000000 ticks becomes 30
        /// seconds.
        /// </summary>
        [Browsable( false )]
        public virtual long DurationTicks
        {
            get
            {
                return _duration.Ticks;
            }
            set
            {
                _duration = TimeSpan.FromTicks( value );
            }
        }

        public virtual DataModel.BooleanValue Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                ProcessChange( ref _condition, value, "Condition" );
            }
        }

        /// <summary>
        /// Not written to XML directly: SerializableBarCodes and DbSerializableBarCodes carry the
        /// same list. The setter passes the existing list instance and the new values to
        /// ProcessListChange instead of replacing the field.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<string> BarCodes
        {
            get
            {
                return _barCodes;
            }
            set
            {
                ProcessListChange( _barCodes, value, "Bar codes" );
            }
        }

        [ExternalProperty( "property_isBarCodeRegularExpression", true, 110, "barCode" )]
        public virtual bool IsBarCodeRegularExpression
        {
            get
            {
                return _isBarCodeRegularExpression;
            }
            set
            {
                ProcessChange( ref _isBarCodeRegularExpression, value, "Bar code is regular expression" );
            }
        }

        /// <summary>
        /// Holds the bar codes as one JSON string for database use. The setter deserializes into
        /// the existing list instance and bypasses ProcessListChange.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableBarCodes
        {
            get
            {
                return JsonListSerializer.Serialize( _barCodes );
            }
            set
            {
                JsonListSerializer.Deserialize( value, _barCodes );
            }
        }

        /// <summary>
        /// XML form of BarCodes, written under the element BarCodes. The getter returns a fresh
        /// array copy. The setter goes through BarCodes, so a null array makes the List constructor
        /// throw ArgumentNullException.
        /// </summary>
        [XmlArray( "BarCodes" )]
        public virtual string[] SerializableBarCodes
        {
            get
            {
                return new List<string>( BarCodes ).ToArray();
            }
            set
            {
                BarCodes = new List<string>( value );
            }
        }

        [XmlIgnore]
        [ExternalProperty( "property_barCodes", true, 100, "barCode" )]
        public virtual string BarCodesText
        {
            // Joins the codes with semicolons, so codes A and B read as "A;B".
            get
            {
                return String.Join( BarCodeSeparator, BarCodes );
            }
            // Splits on semicolons, trims each piece and drops blanks, so " A ; ;B " yields A and
            // B. A null value throws NullReferenceException at Split.
            set
            {
                List<string> barCodes = new List<string>();

                foreach ( string code in value.Split( new string[] { BarCodeSeparator }, StringSplitOptions.RemoveEmptyEntries ) )
                {
                    string trimmedCode = code.Trim();
                    if ( !string.IsNullOrEmpty( trimmedCode ) )
                    {
                        barCodes.Add( trimmedCode );
                    }
                }

                BarCodes = barCodes;
            }
        }

        [ExternalProperty( "property_isLogged", true, 110, "advertising" )]
        public virtual bool IsLogged
        {
            get
            {
                return _isLogged;
            }
            set
            {
                ProcessChange( ref _isLogged, value, "Log plays" );
            }
        }

        [XmlIgnore]
        [ExternalProperty( "property_variables" )]
        public virtual IDictionary<string, string> Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                ProcessDictionaryChange<string>( _variables, value, "Variables" );
            }
        }

        /// <summary>
        /// JSON string form of Variables for database storage. The setter deserializes into the
        /// existing dictionary, which keeps its comparer, and bypasses ProcessDictionaryChange.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            get
            {
                return JsonDictionarySerializer.Serialize( _variables );
            }
            set
            {
                JsonDictionarySerializer.Deserialize( value, _variables );
            }
        }

        /// <summary>
        /// XML form of Variables. The setter clears the dictionary first, so a null value leaves it
        /// empty, and Add throws ArgumentException if two keys collide under the dictionary's
        /// comparer.
        /// </summary>
        public virtual SerializableDictionary<string, string> SerializableVariables
        {
            get
            {
                return new SerializableDictionary<string, string>( Variables );
            }
            set
            {
                _variables.Clear();
                if ( value != null )
                {
                    foreach ( KeyValuePair<string, string> pair in value )
                    {
                        _variables.Add( pair.Key, pair.Value );
                    }
                }
            }
        }

        /// <summary>
        /// With a parent, the parent must be a Content (otherwise the cast throws), and its
        /// CollectAllVariables supplies the entries from above. At the top of the tree, the
        /// database settings' variables are entered with settings recorded as their source. With no
        /// parent and null settings, nothing is added.
        /// </summary>
        public virtual void CollectAncestorVariables( IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings )
        {
            if ( Parent != null )
            {
                ( ( Content )Parent ).CollectAllVariables( dict, settings );
            }
            else if ( Parent == null && settings != null )
            {
                foreach ( KeyValuePair<string, string> pair in settings.Variables )
                {
                    dict[pair.Key] = new Tuple<ILevel, string>( settings, pair.Value );
                }
            }
        }

        /// <summary>
        /// Ancestors are collected first and this item's entries are then written with the indexer,
        /// so its own values override inherited ones. For example, if ancestors supplied X=1 and
        /// this item has X=3, dict ends with X mapped to (this, "3").
        /// </summary>
        public virtual void CollectAllVariables( IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings )
        {
            CollectAncestorVariables( dict, settings );
            foreach ( KeyValuePair<string, string> pair in _variables )
            {
                dict[pair.Key] = new Tuple<ILevel, string>( this, pair.Value );
            }
        }

        /// <summary>
        /// Replaces Duration only when the named variable exists and parses; otherwise the current
        /// duration is kept.
        /// </summary>
        public virtual void ResolveFromVariables( IPlayerContext context )
        {
            TimeSpan timeSpan;
            if ( TryParseDurationVariable( context, DurationVariableName, out timeSpan ) )
            {
                Duration = timeSpan;
            }
        }

        public override void Assign( object source )
        {
            if ( this != source )
            {
                // The base part is copied before the cast below, so a source that is not a
                // SignItem fails only after the base fields have been overwritten.
                base.Assign( source );

                SignItem item = ( SignItem )source;
                // While Cloning is set, bar codes, condition and URL go through the clone helpers
                // instead of taking source's instances; otherwise the same instances are assigned.
                // Variables are always passed through the Variables setter.
                BarCodes = Cloning ? CloneEnumerable( item.BarCodes ) : item.BarCodes;
                Condition = Cloning ? Clone( item.Condition ) : item.Condition;
                Description = item.Description;
                Duration = item.Duration;
                DurationVariableName = item.DurationVariableName;
                DynamicUrl = Cloning ? Clone( item.DynamicUrl ) : item.DynamicUrl;
                IsBarCodeRegularExpression = item.IsBarCodeRegularExpression;
                IsLogged = item.IsLogged;
                Variables = item.Variables;
            }
        }

        /// <summary>
        /// Adds Condition and DynamicUrl to the base list when they are set and skips them when
        /// null, so code walking dependent items also reaches these nested levels.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> tr = new List<ILevel>( base.DependentPersistentItems );
                if ( Condition != null )
                {
                    tr.Add( Condition );
                }
                if ( DynamicUrl != null )
                {
                    tr.Add( DynamicUrl );
                }
                return tr;
            }
        }

        /// <summary>
        /// Succeeds only for a non-blank name, a non-null context and an existing variable whose
        /// value parses with the invariant culture; for example "00:00:45" gives 45 seconds. A
        /// value that does not parse logs a warning and returns false, leaving timeSpan at zero.
        /// </summary>
        protected static bool TryParseDurationVariable( IPlayerContext context, string durationVariableName, out TimeSpan timeSpan )
        {
            bool success = false;
            timeSpan = default( TimeSpan );

            string variableValue;
            if ( !String.IsNullOrWhiteSpace( durationVariableName ) && context != null && context.TryGetVariableValue( durationVariableName, out variableValue ) )
            {
                TimeSpan result;
                if ( TimeSpan.TryParse( variableValue, I18n.InvariantCulture, out result ) )
                {
                    timeSpan = result;
                    success = true;
                }
                else
                {
                    Logging.Logger.WarnFormat( "Failure parsing duration variable: name={0}, value={1}", durationVariableName, variableValue );
                }
            }

            return success;
        }

        /// <summary>
        /// Works like TryParseDurationVariable but needs no parsing. A present but empty value
        /// counts as failure, logs nothing and leaves stringProperty null.
        /// </summary>
        protected static bool TryParseStringVariable( IPlayerContext context, string variableName, out string stringProperty )
        {
            bool success = false;
            stringProperty = null;

            string variableValue;
            if ( !String.IsNullOrWhiteSpace( variableName ) && context != null && context.TryGetVariableValue( variableName, out variableValue ) )
            {
                if ( !String.IsNullOrEmpty( variableValue ) )
                {
                    stringProperty = variableValue;
                    success = true;
                }
            }

            return success;
        }

        private string _description = String.Empty;
        private DynamicUrl _dynamicUrl;
        private TimeSpan _duration;
        /// <summary>
        /// Null means no duration variable is named, so TryParseDurationVariable returns false and
        /// the duration is left as it is.
        /// </summary>
        private string _durationVariableName = null;
        private DataModel.BooleanValue _condition;
        /// <summary>
        /// Never reassigned in this class: the setters and JSON deserialization work on this one
        /// instance.
        /// </summary>
        private IList<string> _barCodes = new List<string>();
        private bool _isBarCodeRegularExpression;
        private const string BarCodeSeparator = ";";
        private bool _isLogged;
        /// <summary>
        /// Keys compare with Event.Comparer. The field is never reassigned here, so that comparer
        /// stays in force through clears and reloads.
        /// </summary>
        private IDictionary<string, string> _variables = new Dictionary<string, string>( Event.Comparer );
    }
}
