/*
 * Implements IQualificationFactory by handing the XML text to the static parsers on
 * TranslationQualification and TranslationQualificationSet and returning their results unchanged.
 */
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
    public class QualificationFactory : IQualificationFactory
    {
        public IContentQualification GetQualification(string xmlData)
        {
            return TranslationQualification.GetQualification(xmlData);
        }

        public IContentQualificationSet GetQualificationSet(string xmlData)
        {
            return TranslationQualificationSet.GetQualificationSet(xmlData);
        }

    }
}
