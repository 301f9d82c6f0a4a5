/*
 * Defines one filter condition for an event list: it points at an event field, a built-in datum or
 * a markup item, applies an operator and compares the result against a value object. The instance
 * members hold and persist that configuration and build equality, hashing, copying and display on
 * it. The static Result method does the actual test by routing the operator to a numeric, date or
 * text comparison. Each of these works on plain strings and returns false for any operator outside
 * its own family. Date comparisons need the player context to parse their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using static global::Logging;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Its persistable children are BuiltinData, MarkupData and Value, which
    /// DependentPersistentItems reports alongside the base items.
    /// </summary>
    [Serializable]
    public class EventListFilterRule : BooleanValue
    {
        /// <summary>
        /// Each filter rule can reference any public property of the <see cref="EventFields"/> class.
        /// This property and <see cref="MarkupData"/> are mutually exclusive.
        /// If <see cref="FieldName"/> is null or empty, this filter rule is ignored.
        /// </summary>
        [ExternalProperty("property_fieldName")]
        public virtual string FieldName
        {
            get { return _fieldName; }
            set
            {
                // Null is ignored, so the field keeps its previous text and never becomes null; an
                // empty string is still accepted.
                if (value != null)
                {
                    _fieldName = value;
                }
            }
        }

        /// <summary>
        /// Optionally can reference any public property of the <see cref="EventFields"/> class.
        /// This property and <see cref="FieldName"/> are mutually exclusive.
        /// If <see cref="BuiltinData"/> is null, this filter rule is ignored.
        /// </summary>
        [ExternalProperty("property_builtInData")]
        public virtual FreeFormBuiltinData BuiltinData
        {
            get { return _builtinData; }
            set { ProcessChange( ref _builtinData, value ); }
        }

        /// <summary>
        /// Optionally can reference any markup from the free-form data.
        /// This property and <see cref="FieldName"/> are mutually exclusive.
        /// If <see cref="MarkupData"/> is null, this filter rule is ignored.
        /// </summary>
        [ExternalProperty("property_markupData")]
        public virtual FreeFormMarkupData MarkupData
        {
            get { return _markupData; }
            set { ProcessChange( ref _markupData, value ); }
        }

        /// <summary>
        /// The operator to use in applying filter rules.
        /// </summary>
        [ExternalProperty("property_filterOperator")]
        public virtual EventListFilterOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        /// <summary>
        /// Internal-use property for the <see cref="Operator"/>.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string SerializableOperator
        {
            // Round-trips the operator by enum name; Enum.Parse here is case-sensitive and throws
            // ArgumentException for a name that is not an EventListFilterOperator member.
            get { return Operator.ToString(); }
            set { Operator = (EventListFilterOperator)Enum.Parse( typeof(EventListFilterOperator), value ); }
        }

        /// <summary>
        /// The value to compare against.
        /// If <see cref="Operator"/> is <see cref="EventListFilterOperator.ExactlyMatches"/>,
        /// this property is used only for a text comparison.
        /// </summary>
        [ExternalProperty("property_filterValue")]
        public virtual FilterRuleValue Value
        {
            get { return _value; }
            set
            {
                // Null is dropped, so once the constructor has set a literal, the rule keeps a
                // non-null Value.
                if (value != null)
                {
                    ProcessChange(ref _value, value);
                }
            }
        }

        /// <summary>
        /// Seeds a literal value with the text "Value", so the rule has an operand to compare
        /// against before it is configured.
        /// </summary>
        public EventListFilterRule()
        {
            var filterRuleValue = new FilterRuleLiteralValue();
            filterRuleValue.LiteralValue = "Value";
            Value = filterRuleValue;
        }

        /// <summary>
        /// The operator, both data sources and the field name must match. The value is then
        /// compared with ObjectEquals, except under ExactlyMatches, where the two values' ToString
        /// texts are compared ignoring case, the same way PassesText treats that operator. Example:
        /// under ExactlyMatches, values whose ToString gives "Open" and "OPEN" make two rules
        /// equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            var rule = obj as EventListFilterRule;
            if( null == rule )
            {
                return false;
            }

            if( this == obj )
            {
                return true;
            }

            var results = Operator.Equals( rule.Operator )
                       && BuiltinData.ObjectEquals( rule.BuiltinData )
                       && MarkupData.ObjectEquals( rule.MarkupData )
                       && FieldName.ObjectEquals( rule.FieldName );

            if( results )
            {
                if( EventListFilterOperator.ExactlyMatches != Operator )
                {
                    results = Value.ObjectEquals( rule.Value );
                }
                else
                {
                    results = string.Compare( Value.ToString(), rule.Value.ToString(), true ) == 0;
                }
            }

            return results;
        }

        public override int GetHashCode()
        {
            return Operator.GetHashCode()
                 ^ BuiltinData.ObjectGetHashCode()
                 ^ MarkupData.ObjectGetHashCode()
                 ^ Value.ObjectGetHashCode()
                 ^ FieldName.ObjectGetHashCode();
        }

        /// <summary>
        /// Base members are copied first for any source; the rule's own members are copied only
        /// when source is a different EventListFilterRule. With Cloning set, the data sources and
        /// the value are deep-copied; otherwise both rules share those objects.
        /// </summary>
        public override void Assign( object source )
        {
            base.Assign( source );

            if( null != source && this != source && source is EventListFilterRule )
            {
                var rule = (EventListFilterRule)source;

                BuiltinData = (Cloning ? Clone( rule.BuiltinData ) : rule.BuiltinData);
                MarkupData = (Cloning ? Clone( rule.MarkupData ) : rule.MarkupData);
                Value = (Cloning ? Clone( rule.Value ) : rule.Value);
                FieldName = rule.FieldName;
                Operator = rule.Operator;
            }
        }

        /// <summary>
        /// Display text uses the markup item first, then the built-in datum, and falls back to the
        /// field name, which may be empty.
        /// </summary>
        public override string ToString()
        {
            if( null != MarkupData )
            {
                return MarkupData.ToString();
            }
            else if( null != BuiltinData )
            {
                return BuiltinData.ToString();
            }

            return FieldName;
        }

        /// <summary>
        /// Integers are tried first, so whole numbers compare exactly; if either side is not an
        /// int, both sides are tried as doubles, parsed with the current culture. Example: "3"
        /// against "2.5" fails the int parse of "2.5" and compares 3.0 &gt; 2.5. Text that parses
        /// as neither, or an operator not listed, gives false, so even NotEqualTo is false for
        /// non-numeric input.
        /// </summary>
        protected static bool PassesNumeric( string fieldValue, EventListFilterOperator op, string value )
        {
            int int1, int2;
            double double1, double2;

            if( int.TryParse( fieldValue, out int1 ) && int.TryParse( value, out int2 ) )
            {
                switch( op )
                {
                    case EventListFilterOperator.LessThan:
                        return int1 < int2;
                    case EventListFilterOperator.LessThanOrEqualTo:
                        return int1 <= int2;
                    case EventListFilterOperator.Equals:
                        return int1 == int2;
                    case EventListFilterOperator.GreaterThanOrEqualTo:
                        return int1 >= int2;
                    case EventListFilterOperator.GreaterThan:
                        return int1 > int2;
                    case EventListFilterOperator.NotEqualTo:
                        return !(int1 == int2);
                }
            }
            else if( double.TryParse( fieldValue, out double1 ) && double.TryParse( value, out double2 ) )
            {
                switch( op )
                {
                    case EventListFilterOperator.LessThan:
                        return double1 < double2;
                    case EventListFilterOperator.LessThanOrEqualTo:
                        return double1 <= double2;
                    case EventListFilterOperator.Equals:
                        return double1 == double2;
                    case EventListFilterOperator.GreaterThanOrEqualTo:
                        return double1 >= double2;
                    case EventListFilterOperator.GreaterThan:
                        return double1 > double2;
                    case EventListFilterOperator.NotEqualTo:
                        return !(double1 == double2);
                }
            }
            return false;
        }

        /// <summary>
        /// Both texts go through DateTextConverter with the player context; if either fails, a
        /// warning is logged and the result is false. OnSameDayAs ignores time of day,
        /// OnSameDayOfWeekAs compares only the weekday, and BeforeOrAfter is true for any two
        /// different instants.
        /// </summary>
        protected static bool PassesDate( string fieldValue, EventListFilterOperator op, string value, IPlayerContext playerContext )
        {
            DateTime date1, date2;
            if( DateTextConverter.TryParse( fieldValue, true, playerContext, out date1 ) &&
                DateTextConverter.TryParse( value, true, playerContext, out date2 ) )
            {
                switch( op )
                {
                    case EventListFilterOperator.OnSameDayAs:
                        return date1.Date == date2.Date;
                    case EventListFilterOperator.Before:
                        return date1 < date2;
                    case EventListFilterOperator.OnOrBefore:
                        return date1 <= date2;
                    case EventListFilterOperator.After:
                        return date1 > date2;
                    case EventListFilterOperator.OnOrAfter:
                        return date1 >= date2;
                    case EventListFilterOperator.OnSameDayOfWeekAs:
                        return date1.DayOfWeek == date2.DayOfWeek;
                    case EventListFilterOperator.BeforeOrAfter:
                        return date1 != date2;
                }
            }
            else
            {
                Logger.Warn("Unable to parse the text \""+fieldValue+"\" as a date.");
            }
            return false;
        }

        /// <summary>
        /// ExactlyMatches ignores case, while Contains, StartsWith and EndsWith are case-sensitive
        /// and return false for a null field. DoesNotMatch is a plain case-sensitive inequality, so
        /// "Open" and "open" count as not matching.
        /// </summary>
        protected static bool PassesText( string fieldValue, EventListFilterOperator op, string value )
        {
            switch( op )
            {
                case EventListFilterOperator.ExactlyMatches:
                    return string.Compare( fieldValue, value, true ) == 0;
                case EventListFilterOperator.Contains:
                    return null != fieldValue && fieldValue.Contains( value );
                case EventListFilterOperator.StartsWith:
                    return null != fieldValue && fieldValue.StartsWith( value );
                case EventListFilterOperator.EndsWith:
                    return null != fieldValue && fieldValue.EndsWith( value );
                case EventListFilterOperator.DoesNotMatch:
                    return fieldValue != value;
            }
            return false;
        }

        /// <summary>
        /// The operator alone decides whether the two strings are compared as numbers, dates or
        /// text. Example: GreaterThan with "10" and "9" compares the integers 10 &gt; 9 and gives
        /// true. Any operator not listed returns false.
        /// </summary>
        public static bool Result( string fieldValue, EventListFilterOperator op, string value, IPlayerContext playerContext )
        {
            switch( op )
            {
                case EventListFilterOperator.LessThan:
                case EventListFilterOperator.LessThanOrEqualTo:
                case EventListFilterOperator.Equals:
                case EventListFilterOperator.GreaterThanOrEqualTo:
                case EventListFilterOperator.GreaterThan:
                case EventListFilterOperator.NotEqualTo:
                    return PassesNumeric( fieldValue, op, value );

                case EventListFilterOperator.OnSameDayAs:
                case EventListFilterOperator.Before:
                case EventListFilterOperator.OnOrBefore:
                case EventListFilterOperator.After:
                case EventListFilterOperator.OnOrAfter:
                case EventListFilterOperator.OnSameDayOfWeekAs:
                case EventListFilterOperator.BeforeOrAfter:
                    return PassesDate( fieldValue, op, value, playerContext );

                case EventListFilterOperator.ExactlyMatches:
                case EventListFilterOperator.Contains:
                case EventListFilterOperator.StartsWith:
                case EventListFilterOperator.EndsWith:
                case EventListFilterOperator.DoesNotMatch:
                    return PassesText( fieldValue, op, value );
            }
            return false;
        }

        /// <summary>
        /// FieldName starts empty rather than null and the operator defaults to ExactlyMatches,
        /// while both data sources start null.
        /// </summary>
        private string _fieldName = string.Empty;
        private EventListFilterOperator _operator = EventListFilterOperator.ExactlyMatches;
        private FreeFormBuiltinData _builtinData;
        private FreeFormMarkupData _markupData;
        private FilterRuleValue _value;

        /// <summary>
        /// Returns a new list of the base dependents plus whichever data sources and value are set.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var dependents = new List<ILevel>( base.DependentPersistentItems );
                if( null != BuiltinData )
                {
                    dependents.Add( BuiltinData );
                }
                if( null != MarkupData )
                {
                    dependents.Add( MarkupData );
                }
                if( null != Value )
                {
                    dependents.Add( Value );
                }
                return dependents;
            }
        }
    }
}
