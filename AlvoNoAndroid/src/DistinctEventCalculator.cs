using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace AlvoNo
{
    /// <summary>
    /// Keeps the first event of every distinct combination of values in the given fields, in the
    /// order the events come.
    /// </summary>
    public class DistinctEventCalculator
    {
        private readonly List<string> _FieldNames;

        public DistinctEventCalculator(IEnumerable<string> fieldNames)
        {
            _FieldNames = fieldNames.ToList();
        }

        public List<Event> Calculated(List<Event> events)
        {
            var seen = new HashSet<string>();
            var result = new List<Event>();
            foreach (var ev in events)
            {
                // The key is the field values joined with the unit separator.
                var key = string.Join("\u001F", _FieldNames.Select(name => ev.Value(name) ?? string.Empty));
                if (seen.Add(key))
                {
                    result.Add(ev);
                }
            }
            return result;
        }
    }
}
