using System;
using System.Collections.Generic;
using System.Linq;
using Common.DataManagement;
using Common.Engine;
using ZalvaTro.Wayfinding;
using RENRORIX.Contracts;

namespace AlvoNo.WayFinding.Areas
{

	/// <summary>
	/// Reads GPS markup attributes of a polygon into its PolygonData and, for values with variable
	/// syntax, re-resolves them whenever those variables change.
	/// </summary>
	public class AreaPolygonVariableResolver : VariableResolver<PolygonData>
    {
		public const string ATTR_GPSENTER = "GPSENTER";
		public const string ATTR_GPSEXIT = "GPSEXIT";
		public const string ATTR_GPSDWELL = "GPSDWELL";
		public const string ATTR_GPSDWELLTIME = "GPSDWELLTIME";
		public const string ATTR_GPSMAXTRIGGERCOUNT = "GPSMAXTRIGGERCOUNT";
		public const string ATTR_GPSTRIGGERSLEEP = "GPSTRIGGERSLEEP";
		public const string ATTR_GPSDISABLED = "GPSDISABLED";

		//just used so we don't have multiple places to specify these attributes
		public static readonly List<string> GpsAttributes = new List<string>
		{
			ATTR_GPSENTER, ATTR_GPSEXIT, ATTR_GPSDWELL, ATTR_GPSDWELLTIME,
			ATTR_GPSMAXTRIGGERCOUNT, ATTR_GPSTRIGGERSLEEP, ATTR_GPSDISABLED,
		};

		private Dictionary<string, int> _GpsAttributeOrder;

		//do we only have the GPS attributes?
		public bool ContainsMarkupAttributes { get; private set; }

		private Dictionary<string, Func<string, IMCPSystemEventCollection>> _AttributeVariableResolver = new Dictionary<string, Func<string, IMCPSystemEventCollection>>();


		public AreaPolygonVariableResolver(PolygonData visitor, IEnumerable<string> attributeNames, IVariableContainer variableContainer, EventCollectionHelper eventCollectionHelper) : base(visitor, variableContainer, eventCollectionHelper)
		{

			if (visitor != null && visitor.OriginalPolygon != null && visitor.OriginalPolygon.AttributeValues != null && visitor.OriginalPolygon.AttributeValues.Any())
			{
				// Maps each GPS attribute name (upper-cased) to its column index among all
				// attribute names.
				_GpsAttributeOrder = GetGPSAttributesIndices(attributeNames);

				//you CANNOT have MORE attributes than values, but you CAN have MORE values than attributes.  The value are seemingly appended to the end of the markup file and I have no idea how we would associate an extra value with a meaningful attribute name.
				//I know it's odd, but we see these so far, we WILL see attributes without values and vice versa
				if (_GpsAttributeOrder != null && _GpsAttributeOrder.Any() && _GpsAttributeOrder.Count() <= visitor.OriginalPolygon.AttributeValues.Count())
				{
					for (int i = 0; i < _GpsAttributeOrder.Count; ++i)
					{
						var value = visitor.OriginalPolygon.AttributeValueAt(_GpsAttributeOrder.ElementAt(i).Value);
						RegisterAreaAttributeVariable(_GpsAttributeOrder.ElementAt(i).Key, value);
					}

					ContainsMarkupAttributes = true;
				}

			}

		}


		private string GetOriginalAttributeValue(string attribute)
		{
			var value = string.Empty;

			// Returns the raw markup value for one GPS attribute, or empty when the attribute is
			// unknown or not present in this polygon.
			if (!string.IsNullOrEmpty(attribute) && _GpsAttributeOrder != null && _GpsAttributeOrder.Any() && GpsAttributes.Contains(attribute) && Visitor != null && Visitor.OriginalPolygon != null)
			{
				value = Visitor.OriginalPolygon.AttributeValueAt(_GpsAttributeOrder[attribute]);

				//new paranoid check on user input... do not want to mess with the LDT (Live Data File) variable formats
				//you can buy me a beer if you can crash it with the automatic insertion of a ':' in the time check, (10am:10 GPS possible exploit) 
				if (!string.IsNullOrEmpty(value))
				{
					if (value.Contains('{') || value.Contains('}'))
					{
						// Braces are turned into % so the value is expanded with the % variable
						// form, e.g. "{x}" becomes "%x%".
						value = value.Replace('{', '%').Replace('}', '%');
					}
				}
			}

			return value;
		}


		/// <summary>
		/// Runs the registered resolver for one attribute; with addWatcher, it re-runs on variable
		/// change, and the re-run does not add another watcher.
		/// </summary>
		protected virtual void ResolveVariable(string varName, bool addWatcher = false)
		{
			if (string.IsNullOrWhiteSpace(varName))
			{
				return;
			}

			IMCPSystemEventCollection varEventCollection = null;

			if (_AttributeVariableResolver.TryGetValue(varName, out var variableRegisterAction))
			{
				//We got back a valid variable event collection, execute the callback to allow the real values to be associated
				varEventCollection = variableRegisterAction(varName);
			}

			if (addWatcher && varEventCollection != null)
			{
				EventCollectionHelper.Add(varName, varEventCollection,
					(events) => { ResolveVariable(varName); });
			}

		}


		/// <summary>
		/// Applies the literal value right away, then registers a resolver only when the value
		/// contains variable syntax; a numeric value that is itself a variable fails to parse here
		/// and keeps its default until resolved.
		/// </summary>
		private void RegisterAreaAttributeVariable(string attributeName, string attributeValue)
		{
			if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
			{
				//do any of the vars actually have variables to watch?  They should always be spelled correctly
				var attributeValueHasVariables = attributeValue.Contains('{') && attributeValue.Contains('}') || attributeValue.Contains('%');

				//what attribute did we find?
				switch (attributeName)
				{
					case ATTR_GPSENTER:
						Visitor.OnGpsEnterScript = attributeValue;

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveGPSEnterVariable);
						break;

					case ATTR_GPSEXIT:
						Visitor.OnGpsExitScript = attributeValue;

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveGPSExitVariable);
						break;

					case ATTR_GPSDWELL:
						Visitor.OnGpsDwellScript = attributeValue;

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveGPSDwellVariable);
						break;

					case ATTR_GPSDWELLTIME:
						if (int.TryParse(attributeValue, out var dwellTime))
						{
							Visitor.GpsDwellTimeMS = dwellTime;
						}

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveGPSDwellTimeVariable);

						break;

					case ATTR_GPSMAXTRIGGERCOUNT:
						if (int.TryParse(attributeValue, out var maxTrigCount))
						{
							Visitor.GpsMaxTriggerCount = maxTrigCount;
						}

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveMaxTriggerCountVariable);
						break;

					case ATTR_GPSTRIGGERSLEEP:
						if (int.TryParse(attributeValue, out var trigSleep))
						{
							Visitor.GpsTriggerSleepMS = trigSleep;
						}

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveTriggerSleepVariable);
						break;

					case ATTR_GPSDISABLED:
						if (bool.TryParse(attributeValue, out var gpsDisabled))
						{
							// The markup attribute says disabled, the property says enabled, so
							// the parsed value is inverted.
							Visitor.GpsEnabled = !gpsDisabled;  //important flip here, or you will get this all backwards.
						}

						//add new resolver function delegate
						if (attributeValueHasVariables)
							_AttributeVariableResolver.Add(attributeName, ResolveGpsDisabledVariable); //not a typo, we are resolving the same as we would if it were reverser... this attribute's name is very confusing
						break;
				}

			}

		}


		/// <summary>
		/// Name matching ignores case; indices are positions in the full attribute name list, so
		/// non-GPS names shift them.
		/// </summary>
		public static Dictionary<string, int> GetGPSAttributesIndices(IEnumerable<string> attributeNames)
		{
			Dictionary<string, int> gpsAttributes = new Dictionary<string, int>();

			if (attributeNames != null && attributeNames.Count() > 0)
			{
				for (int i = 0; i < attributeNames.Count(); ++i)
				{
					//any markup that has one of these, at this point, it contains GPS markup, possibly MORE than just GPS markup... but say it does, for now
					if (GpsAttributes.Any((a) => a.Equals(attributeNames.ElementAt(i), StringComparison.InvariantCultureIgnoreCase)))
					{
						// Add throws if the same GPS attribute appears twice, even in different
						// case.
						gpsAttributes.Add(attributeNames.ElementAt(i).ToUpper(), i);
					}
				}
			}

			return gpsAttributes;
		}





		private IMCPSystemEventCollection ResolveGPSEnterVariable(string attributeName)	//the attrib name
		{
			// The parameter is overwritten, so each resolver always reads its own attribute
			// regardless of the key passed.
			attributeName = ATTR_GPSENTER;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);
			Visitor.OnGpsEnterScript = parsedText;

			return eventCollection;

		}




		private IMCPSystemEventCollection ResolveGPSExitVariable(string attributeName)
		{
			attributeName = ATTR_GPSEXIT;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);
			Visitor.OnGpsExitScript = parsedText;

			return eventCollection;
		}



		private IMCPSystemEventCollection ResolveGPSDwellVariable(string attributeName)
		{
			attributeName = ATTR_GPSDWELL;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);
			Visitor.OnGpsDwellScript = parsedText;

			return eventCollection;
		}



		private IMCPSystemEventCollection ResolveGPSDwellTimeVariable(string attributeName)
		{
			attributeName = ATTR_GPSDWELLTIME;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);


			if (!string.IsNullOrEmpty(parsedText) && int.TryParse(parsedText, out var dwellTime))
			{
				Visitor.GpsDwellTimeMS = dwellTime;
			}
			else
			{
				// A variable that expands to empty or non-numeric text resets dwell time to the
				// minimum rather than keeping the old value.
				Visitor.GpsDwellTimeMS = PolygonData.MIN_GPSDWELLTIMEMS;
			}

			return eventCollection;
		}



		private IMCPSystemEventCollection ResolveMaxTriggerCountVariable(string attributeName)
		{
			attributeName = ATTR_GPSMAXTRIGGERCOUNT;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);


			if (!string.IsNullOrEmpty(parsedText) && int.TryParse(parsedText, out var maxTriggers))
			{
				Visitor.GpsMaxTriggerCount = maxTriggers;
			}
			else
			{
				// Unparsable text resets to unlimited triggers.
				Visitor.GpsMaxTriggerCount = PolygonData.DEFAULT_MAX_TRIGGER_COUNT;
			}

			return eventCollection;
		}
		


		private IMCPSystemEventCollection ResolveTriggerSleepVariable(string attributeName)
		{
			attributeName = ATTR_GPSTRIGGERSLEEP;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);


			if (!string.IsNullOrEmpty(parsedText) && int.TryParse(parsedText, out var triggerSleep))
			{
				Visitor.GpsTriggerSleepMS = triggerSleep;
			}
			else
			{
				Visitor.GpsTriggerSleepMS = PolygonData.DEFAULT_GPS_TRIGGER_SLEEP_MS;
			}

			return eventCollection;
		}



		private IMCPSystemEventCollection ResolveGpsDisabledVariable(string attributeName)
		{
			attributeName = ATTR_GPSDISABLED;
			IMCPSystemEventCollection eventCollection;
			var attributeText = GetOriginalAttributeValue(attributeName);
			var parsedText = VariableContainer.ExpandedValue(attributeText, out eventCollection);


			if (!string.IsNullOrEmpty(parsedText) && bool.TryParse(parsedText, out var gpsDisabled))
			{
				Visitor.GpsEnabled = !gpsDisabled;
			}
			else
			{
				// Unparsable text leaves GPS enabled.
				Visitor.GpsEnabled = true;
			}

			return eventCollection;
		}



		/// <summary>
		/// Re-resolves every variable-bearing attribute and attaches change watchers.
		/// </summary>
		public override void ResolveVariables()
		{
			foreach (var key in _AttributeVariableResolver.Keys)
			{
				ResolveVariable(key, true);
			}
		}


		public override void Dispose()
		{
			if (_AttributeVariableResolver != null && EventCollectionHelper != null)
			{
				foreach (var key in _AttributeVariableResolver.Keys)
				{
					EventCollectionHelper.Remove(key);
				}

				// Nulled after removing watchers; calling ResolveVariables afterwards would throw.
				_AttributeVariableResolver = null;
			}

			base.Dispose();
		}
	}
}
