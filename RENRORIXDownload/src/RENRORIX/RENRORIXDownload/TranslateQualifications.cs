/*
 * Keeps a deduplicated list of translation qualifications, seeded with a never-valid and an
 * always-valid entry. AddQualification returns the never-valid one when there are no recurrences.
 * Otherwise it returns an existing qualification that IsSame judges equal, or adds and returns the
 * new one, so equal recurrence and condition pairs share one object. Construction also calls
 * TranslationQualification.ResetCounter.
 */
using System.Collections.Generic;
using System.Linq;

namespace RENRORIX.RENRORIXDownload
{
    using ContentManager.DataModel;

    internal class TranslateQualifications
    {
        readonly List<TranslationQualification> _Qualifications = new List<TranslationQualification>();
        readonly TranslationQualification _NeverValid;
        readonly TranslationQualification _AlwaysValid;

        public TranslateQualifications()
        {
            _NeverValid = new TranslationQualification() { Name = "Never Valid" };
	        _AlwaysValid = new TranslationQualification() {Name = "Always Valid", AlwaysValid = true};

            _Qualifications.Add(_NeverValid);
	        _Qualifications.Add(_AlwaysValid);

            TranslationQualification.ResetCounter();
        }

        internal TranslationQualification AddQualification(Recurrence[] recurrences, BooleanValue condition)
        {
            if (recurrences == null || !recurrences.Any())
            {
                return _NeverValid;
            }

            var qualification = new TranslationQualification() {Recurrences = recurrences, Conditions = condition};

            // Linear search over the whole list, including the two seeded entries.
            var existing = _Qualifications.Find(qualification.IsSame);

            if (existing == null)
            {
                existing  = qualification;
                _Qualifications.Add(existing);
            }

            return existing;
        }

        internal TranslationQualification AlwaysQualification()
        {
            return _AlwaysValid;
        }
    }
}
