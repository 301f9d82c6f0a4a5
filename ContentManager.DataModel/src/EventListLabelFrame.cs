/*
 * Holds the look of a label frame for event lists, namely background colour, border colour and
 * opacity, and lets callers list the concrete frame kinds. GetTypesInPriorityOrder finds
 * subclasses by reflection and orders them by the priority on their ExternalProperty attribute.
 * Colours are held as Color values for use in code and persisted through their HTML text forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude( typeof(SquareLabelFrame) )]
    [XmlInclude( typeof(CircleLabelFrame) )]
    [XmlInclude( typeof(RectangleLabelFrame) )]
    public class EventListLabelFrame : BaseLevel
    {
        /// <summary>
        /// Scans the assembly that defines this class for subclasses at any depth and sorts them in
        /// ascending order of the OrderPriority on the first ExternalPropertyAttribute found on
        /// each, inherited ones included. A type without one is logged as an error and given
        /// int.MaxValue, so it sorts after the rest. Example: priorities 20, 10 and one missing
        /// give the order 10, 20, missing. List.Sort is not stable, so types with equal priorities
        /// may come back in any order.
        /// </summary>
        public static IList<Type> GetTypesInPriorityOrder()
        {
            var thisType = typeof(EventListLabelFrame);
            var types = (from type in thisType.Assembly.GetTypes()
                         where type.IsSubclassOf( thisType )
                       select type).AsEnumerable();
            var typePriorities = new Dictionary<Type, int>();
            var sortedTypes = new List<Type>();

            foreach (var type in types)
            {
                sortedTypes.Add( type );
                var attributes = type.GetCustomAttributes( true );

                var found = false;
                foreach (var attrib in attributes)
                {
                    var external = attrib as ExternalPropertyAttribute;
                    if (null != external)
                    {
                        typePriorities[type] = external.OrderPriority;
                        found = true;
                        break;
                    }
                }

                if( !found )
                {
                    // Error - the type doesn't have the external property attribute.
                    Logging.Logger.Error( "Internal error. External property attribute missing for type \"" + type + "\"." );
                    typePriorities[type] = int.MaxValue;
                }
            }

            sortedTypes.Sort( (type1, type2) => typePriorities[type1] - typePriorities[type2] );

            return sortedTypes;
        }

        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        private Color _backColor = Color.Transparent;
        private Color _borderColor = Color.Black;
        private int _opacity = 0xFF;

        /// <summary>
        /// BackColor and BorderColor are skipped by XmlSerializer; their values persist through the
        /// Html string properties below.
        /// </summary>
        [XmlIgnore]
        public virtual Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        [XmlIgnore]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        [ExternalProperty("property_backgroundColor")]
        public virtual string BackColorHtml
        {
            get { return Forms.ColorToText( BackColor ); }
            set { BackColor = Forms.ColorFromText( value ); }
        }

        [ExternalProperty("property_borderColor")]
        public virtual string BorderColorHtml
        {
            get { return Forms.ColorToText( BorderColor ); }
            set { BorderColor = Forms.ColorFromText( value ); }
        }

        /// <summary>
        /// Ranges from 0 to 255 and starts at 255; a value outside that range throws
        /// ArgumentException, and Assign goes through this check when copying.
        /// </summary>
        public virtual int Opacity
        {
            get { return _opacity; }
            set 
            { 
                if( value < 0 || value > 0xFF )
                {
                    throw new ArgumentException( "Opacity value must be in the range from 0 through 255." );
                }
                _opacity = value;
            }
        }

        /// <summary>
        /// Equality and the hash cover only the two colours and the opacity; Name is not compared.
        /// </summary>
        public override bool Equals( object obj )
        {
            var frame = obj as EventListLabelFrame;
            if( null == frame )
            {
                return false;
            }

            if( this == obj )
            {
                return true;
            }

            if (!BackColor.Equals( frame.BackColor )) return false;
            if( !BorderColor.Equals( frame.BorderColor ) ) return false;
            if( Opacity != frame.Opacity ) return false;
            
            return true;
        }

        public override int GetHashCode()
        {
            return BackColor.GetHashCode() ^ BorderColor.GetHashCode() ^ Opacity.GetHashCode();
        }

        /// <summary>
        /// Copies the colours and opacity from another frame without calling the base Assign.
        /// Source must be an EventListLabelFrame, because the as-cast yields null for any other
        /// type.
        /// </summary>
        public override void Assign( object source )
        {
            if( this != source )
            {
                var sourceFrame = (source as EventListLabelFrame);
                BackColor = sourceFrame.BackColor;
                BorderColor = sourceFrame.BorderColor;
                Opacity = sourceFrame.Opacity;
            }
        }
    }
}
