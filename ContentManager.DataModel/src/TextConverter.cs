/*
 * Base for converters that rewrite a text string for display, with three subclasses registered for
 * XmlSerializer. ConvertedText applies converters as a chain, the IsSimple checks detect a chain
 * of exactly one converter of a given kind, and GetTypesInPriorityOrder finds the subclasses by
 * reflection and orders them by the priority in their ExternalPropertyAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	[Serializable]
	[XmlInclude(typeof(DateTextConverter))]
	[XmlInclude(typeof(HtmlTextConverter))]
	[XmlInclude(typeof(ImageTextConverter))]	
	public abstract class TextConverter : BaseLevel
	{
		protected TextConverter()
		{
		}
		
		[XmlIgnore]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}
		
		/// <summary>
		/// Returning false tells XmlSerializer, through its Specified pattern, not to write Name.
		/// </summary>
		[XmlIgnore]
		public override bool NameSpecified
		{
			get
			{
				return false;
			}	
		}
		
		public abstract string Converted(string text, IPlayerContext context);

		public static IList<Type> GetTypesInPriorityOrder() {

			Type textConverterType = typeof(TextConverter);
			// Takes every type in this assembly that derives from TextConverter, directly or
			// indirectly, abstract ones included.
			IEnumerable<Type> types = from type in textConverterType.Assembly.GetTypes() where type.IsSubclassOf(textConverterType) select type;

			IDictionary<Type, int> priorities = new Dictionary<Type, int>();
			List<Type> orderedTypes = new List<Type>();

			foreach (Type type in types) {
				orderedTypes.Add(type);

				var o = type.GetCustomAttributes(true);

				bool found = false;
				// Only the first ExternalPropertyAttribute found on a type supplies its
				// OrderPriority; a type with none is logged as an error and given int.MaxValue.
				foreach (var c in o) {
					ExternalPropertyAttribute ca = c as ExternalPropertyAttribute;
					if (ca != null) {
						priorities[type] = ca.OrderPriority;
						found = true;
						break;
					}

				}

				if (found)
					continue;
				Logging.Logger.Error("Internal error. External property attribute missing for type \"" + type + "\".");
				priorities[type] = int.MaxValue;
			}

			// The comparison subtracts priorities, so a converter with priority 10 sorts before
			// one with 20.
			orderedTypes.Sort(
				delegate(Type type1, Type type2) {
						return
									priorities[type1] - priorities[type2];
					}
				);

			return orderedTypes;
		}

		public static string ConvertedText(string text, IEnumerable<TextConverter> converters, IPlayerContext context)
		{
			string result = text;

			if(converters != null)
			{
				// Each converter receives the previous converter's output; with null converters
				// the input text comes back unchanged.
				foreach(var converter in converters)
				{
					result = converter.Converted(result, context);
				}
			}

			return result;
		}

		public static bool IsSimpleDateConverter(IEnumerable<TextConverter> converters)
		{
			// True only for a sequence holding exactly one converter of that type or a subclass of
			// it; null, empty or longer sequences give false.
			return converters != null
				&& converters.Count() == 1
				&& converters.First() as DateTextConverter != null;
		}

		public static bool IsSimpleImageConverter(IEnumerable<TextConverter> converters)
		{
			return converters != null
				&& converters.Count() == 1
				&& converters.First() as ImageTextConverter != null;
		}

		public static bool IsSimpleHtmlConverter(IEnumerable<TextConverter> converters)
		{
			return converters != null
				&& converters.Count() == 1
				&& converters.First() as HtmlTextConverter != null;
		}

	}
}
