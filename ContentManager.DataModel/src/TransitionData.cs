/*
 * Stores transition settings as string attributes keyed by name, with typed getters and setters
 * for duration, direction, clipping and acceleration ratios. Setters write through SetAttribute,
 * which also calls MarkChanged. Getters parse with the invariant culture and fall back to a
 * default on bad values, logging a warning, and also log when duration or direction is missing.
 * The dictionary is serialized as an array of key and value pairs, and Equals compares Name and
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[Serializable]
	public class TransitionData : BaseLevel
	{
		public TransitionData()
    {
    }

		/// <summary>
		/// Keys use Event.Comparer, and Assign keeps the same comparer when it copies the
		/// dictionary.
		/// </summary>
		private IDictionary<string, string> _attributes = new Dictionary<string, string>(Event.Comparer);
		[XmlIgnore]
		public virtual IDictionary<string, string> Attributes { get { return _attributes; } set { _attributes = value; } }

		/// <summary>
		/// XmlSerializer cannot handle IDictionary, so the attributes travel as an array of
		/// two-element arrays with the key first.
		/// </summary>
		[XmlArray("Attributes")]
		public virtual string[][] SerializedAttributes
    {
      get
      {
        string[][] results = new string[_attributes.Keys.Count][];
      	int innerCounter = 0;
      	foreach (var key in _attributes.Keys)
      	{
      		string value = _attributes[key];
      		results[innerCounter] = new[] { key, value };

      		innerCounter++;
      	}
      	
        return results;
      }
      
      set
      {
        // Deserializing replaces all current attributes and writes straight into the dictionary,
        // so no MarkChanged is raised; each inner array needs at least two elements.
        _attributes.Clear();
        if (value != null)
        {
          foreach (string[] att in value)
          {
            string name = att[0];
            string val = att[1];
            _attributes[name] = val;
          }
        }
      }
    }

		public virtual bool TryGetAttributeValue(string name, out string value)
		{
			return _attributes.TryGetValue(name, out value);
		}

		/// <summary>
		/// Reads Duration in seconds, so 1.5 gives 1.5 s; a missing, unparseable or negative value
		/// returns defaultDuration with a warning, while 0 is accepted.
		/// </summary>
		public virtual TimeSpan Duration(TimeSpan defaultDuration)
		{
			string valueString;
			if (TryGetAttributeValue("Duration", out valueString))
			{
				double value;
				if (!double.TryParse(valueString, System.Globalization.NumberStyles.Float, I18n.InvariantCulture, out value))
				{
					Logging.Logger.Warn("Couldn't parse transition duration '" + valueString + "'. Using default.");
					return defaultDuration;
				}
				if (value < 0)
				{
					Logging.Logger.Warn("Invalid transition duration '" + valueString + "'. Using default.");
					return defaultDuration;
				}
				return TimeSpan.FromSeconds(value);
			}
			Logging.Logger.Warn("Transition duration not supplied. Using default.");
			return defaultDuration;
		}

		public virtual void SetDuration(TimeSpan value)
		{
			// Stores total seconds in invariant form, so 1.5 s is saved as 1.5, while MarkChanged
			// receives the TimeSpan text 00:00:01.5000000.
			SetAttribute("Duration", value.TotalSeconds.ToString(I18n.InvariantCulture), value.ToString());
		}

		public virtual void SetAttribute(string key, string value)
		{
			SetAttribute(key, value, value);
		}

		/// <summary>
		/// The two-value form lets the stored value differ from the value reported to MarkChanged.
		/// </summary>
		public virtual void SetAttribute(string key, string attValue, string markedValue)
		{
			Attributes[key] = attValue;
			this.MarkChanged(key, markedValue);
		}

		public virtual TransitionDirection Direction(TransitionDirection defaultDirection)
		{
			string asString;
			if (TryGetAttributeValue("Direction", out asString))
			{
				TransitionDirection dir;
				// Direction names match in any case; an unknown name returns the default with a
				// warning.
				if (Enum.TryParse(asString, true, out dir))
				{
					return dir;
				}
				Logging.Logger.Warn("Couldn't parse transition direction '" + asString + "'. Using default.");
				return defaultDirection;
			}
			Logging.Logger.Warn("Transition direction not supplied. Using default.");
			return defaultDirection;
		}

		public virtual void SetDirection(TransitionDirection value)
		{
			SetAttribute("Direction", value.ToString());
		}

		/// <summary>
		/// Gives display labels, with spaces in the diagonal names; any value outside the nine
		/// listed throws ArgumentException.
		/// </summary>
		public static string DirectionToString(TransitionDirection direction)
		{
			switch (direction)
			{
				case TransitionDirection.Random:
					return "Random";
				case TransitionDirection.Left:
					return "Left";
				case TransitionDirection.UpperLeft:
					return "Upper left";
				case TransitionDirection.Up:
					return "Up";
				case TransitionDirection.UpperRight:
					return "Upper right";
				case TransitionDirection.Right:
					return "Right";
				case TransitionDirection.LowerRight:
					return "Lower right";
				case TransitionDirection.Down:
					return "Down";
				case TransitionDirection.LowerLeft:
					return "Lower left";
				default:
					throw new ArgumentException("Unknown transition direction: '" + direction);
			}
		}

		/// <summary>
		/// A missing or unparseable IsClipped attribute means false; only a parse failure is
		/// logged.
		/// </summary>
		public virtual bool IsClipped()
		{
			string asString;

			if (TryGetAttributeValue("IsClipped", out asString))
			{
				bool isClipped;
				if (bool.TryParse(asString, out isClipped))
				{
					return isClipped;
				}
				Logging.Logger.Warn("Couldn't parse IsClipped text '" + asString + "'. Using default.");
				return false;
			}

			return false;
		}

		public virtual void SetIsClipped(bool value)
		{
			SetAttribute("IsClipped", value.ToString());
		}


		/// <summary>
		/// Accepts values from 0 to 1; an unparseable or out-of-range value reads as 0 with a
		/// warning, and a missing attribute reads as 0 silently.
		/// </summary>
		public virtual double AccelerationRatio()
		{
			string asString;
			if (TryGetAttributeValue("AccelerationRatio", out asString))
			{
				double value;
				if (!double.TryParse(asString, System.Globalization.NumberStyles.Float, I18n.InvariantCulture, out value))
				{
					Logging.Logger.Warn("Couldn't parse acceleration ratio '" + asString + "'. Using default.");
					value = 0.0;
					return value;
				}
				if (value < 0 || value > 1)
				{
					Logging.Logger.Warn("Invalid acceleration ratio '" + asString + "'. Using default.");
					value = 0.0;
					return value;
				}
				return value;
			}
			return 0.0;
		}

		/// <summary>
		/// Values are clamped and normalized before they are stored, so the stored pair never sums
		/// to more than 1.
		/// </summary>
		public virtual void SetAccelerationRatios(double acceleration, double deceleration)
		{
			EnsureAccelerationRatiosAreSane(ref acceleration, ref deceleration);
			SetAttribute("AccelerationRatio", acceleration.ToString(I18n.InvariantCulture));
			SetAttribute("DecelerationRatio", deceleration.ToString(I18n.InvariantCulture));
		}

		/// <summary>
		/// Each ratio is read on its own, then the pair is normalized, so 0.8 and 0.6 stored
		/// separately come back as about 0.571 and 0.429.
		/// </summary>
		public virtual void GetAccelerationRatios(out double acceleration, out double deceleration)
		{
			acceleration = AccelerationRatio();
			deceleration = DecelerationRatio();
			EnsureAccelerationRatiosAreSane(ref acceleration, ref deceleration);
		}

		/// <summary>
		/// Clamps each ratio to 0..1, then divides both by their sum when it exceeds 1: 0.8 and 0.6
		/// sum to 1.4 and become about 0.571 and 0.429, keeping their proportion.
		/// </summary>
		public static void EnsureAccelerationRatiosAreSane(ref double acceleration, ref double deceleration)
		{
			if (acceleration < 0)
				acceleration = 0;
			else if (acceleration > 1)
				acceleration = 1;

			if (deceleration < 0)
				deceleration = 0;
			else if (deceleration > 1)
				deceleration = 1;

			double sum = acceleration + deceleration;

			if (sum > 1)
			{
				acceleration /= sum;
				deceleration /= sum;
			}
		}


		/// <summary>
		/// Same rules as AccelerationRatio, applied to the DecelerationRatio attribute.
		/// </summary>
		public virtual double DecelerationRatio()
		{
			string asString;
			if (TryGetAttributeValue("DecelerationRatio", out asString))
			{
				double value;
				if (!double.TryParse(asString, System.Globalization.NumberStyles.Float, I18n.InvariantCulture, out value))
				{
					Logging.Logger.Warn("Couldn't parse deceleration ratio '" + asString + "'. Using default.");
					value = 0.0;
					return value;
				}
				if (value < 0 || value > 1)
				{
					Logging.Logger.Warn("Invalid deceleration ratio '" + asString + "'. Using default.");
					value = 0.0;
					return value;
				}
				return value;
			}
			return 0.0;
		}

        /// <summary>
        /// Equality needs the same Name and equal attribute dictionaries; GetHashCode uses only the
        /// attributes, which keeps it consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
          TransitionData other = obj as TransitionData;
          if (other == null)
            return false;

          if (ReferenceEquals(this, obj))
            return true;

          return
            Name.Equals(other.Name) &&
            EqualsHelpers.DictionaryEquals(Attributes, other.Attributes);
        }

        public override int GetHashCode()
        {
          return 0x1092 ^ EqualsHelpers.DictionaryGetHashCode(Attributes);
        }

		public override void Assign (object source)
		{
			if(this == source)
				return;
				
      // Copies Name and builds a new dictionary, so later attribute edits on either object do not
      // affect the other.
      var source_t = (TransitionData)source;
      Name = source_t.Name;
      Attributes = new Dictionary<string, string>(source_t.Attributes, Event.Comparer);
		}
	}
}
