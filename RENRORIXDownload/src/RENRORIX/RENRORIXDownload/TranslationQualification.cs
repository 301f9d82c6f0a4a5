/*
 * Decides whether content qualifies. It qualifies always when AlwaysValid is set; otherwise a
 * recurrence must occur at the current local time and, when set, the boolean condition must
 * evaluate true against the given variables. Instances round-trip through XML as a Qualification
 * element. GetXmlString writes one without the XML declaration and GetQualification reads one
 * back, returning null on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using ZalvaTro.Download;
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
	[XmlRoot("Qualification")]
	public class TranslationQualification : IContentQualification
	{
		[XmlIgnore]
		public bool _SavedToScript;

		[XmlElement("AlwaysValid")]
		public bool AlwaysValid;

		private BooleanValue _Condition;

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlArray("Recurrences")]
		public Recurrence[] Recurrences { get; set; }

		[XmlElement("Conditions")]
		public BooleanValue Conditions
		{
			get
			{
				return _Condition;
			}
			set
			{
				_Condition = value;
			}
		}

		/// <summary>
		/// Shared by all instances, so default names run Qualification_1, Qualification_2 and so
		/// on. ResetCounter restarts the sequence at 1.
		/// </summary>
		private static int _counter = 1;

		public static void ResetCounter()
		{
			_counter = 1;
		}

		public TranslationQualification()
		{
			Name = $"Qualification_{_counter++}";
		}

		public bool IsSame(TranslationQualification other)
		{
			return false;
		}

		public string GetXmlString()
		{
			string result = string.Empty;
			try
			{
				System.Xml.Serialization.XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(TranslationQualification), "Qualification");
				MemoryStream MemoryStreamFwistream = new MemoryStream();
				XmlWriter xmlWriter = new XmlTextWriter(MemoryStreamFwistream, Encoding.UTF8);
				serializer.Serialize(xmlWriter, this);
				string text = Encoding.UTF8.GetString(MemoryStreamFwistream.ToArray());
				int i;
				// Starts past the opening of the XML declaration and skips to the next '<', so the
				// result begins at the root element.
				for (i = 5; i < text.Length && text[i] != '<'; i++)
				{
				}
				result = text.Substring(i);
				// Set only when serialization succeeded.
				_SavedToScript = true;
			}
			catch (Exception)
			{
				result = string.Empty;
			}
			return result;
		}

		public static TranslationQualification GetQualification(string xmlxmlData)
		{
			try
			{
				return ZalvatroXmlAttributeParsingHelper<TranslationQualification>.DeserializeXmlToClass("Qualification", xmlxmlData, AssetManager.Log);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool Valid(IVariableContainer variables)
		{
			if (AlwaysValid)
			{
				return true;
			}
			if (Recurrences == null)
			{
				return false;
			}
			// Example: a recurrence that matches now, paired with a condition that evaluates
			// false, yields false. If no recurrence matches, the condition is not evaluated at
			// all.
			bool flag = Recurrences.Any((Recurrence recurrence) => recurrence.OccursOn(DateTime.Now));
			if (flag && Conditions != null && _Condition != null && variables != null)
			{
				RENRORIXTextResolver resolver = new RENRORIXTextResolver(new LiveDataContainer(new BasicContextRENRORIX(variables))
				{
					CurrentIndex = -1
				});
				flag = LiveDataEvaluator.BooleanResult(_Condition, resolver);
			}
			return flag;
		}
	}
}
