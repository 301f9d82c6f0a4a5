/*
 * Holds a set of qualifications read from XML and exposes the same elements through the
 * interface-typed Qualifications array. GetQualificationSet wraps a fragment of sibling elements
 * in one root element so it parses as a single document. It returns null on any failure.
 */
using System;
using System.Xml.Serialization;
using CommonShared;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
	public class TranslationQualificationSet : IContentQualificationSet
	{
		private IContentQualification[] _Qualifications;

		private TranslationQualification[] _QualificationsClass;

		[XmlIgnore]
		public IContentQualification[] Qualifications => _Qualifications;

		[XmlArray("QUALIFICATIONS")]
		[XmlArrayItem("Qualification")]
		public TranslationQualification[] QualificationsSet
		{
			get
			{
				return _QualificationsClass;
			}
			set
			{
				_QualificationsClass = value;
				if (value == null)
				{
					_Qualifications = null;
					return;
				}
				// Copies the same references into a new interface-typed array, and setting null
				// clears both arrays.
				_Qualifications = new IContentQualification[value.Length];
				int num = 0;
				foreach (TranslationQualification contentQualification in value)
				{
					_Qualifications[num++] = contentQualification;
				}
			}
		}

		public static IContentQualificationSet GetQualificationSet(string xmlData)
		{
			try
			{
				return ZalvatroXmlAttributeParsingHelper<TranslationQualificationSet>.DeserializeXmlToClass("Qualifications", $"<TranslationQualificationSet>{xmlData}</TranslationQualificationSet>", AssetManager.Log);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
