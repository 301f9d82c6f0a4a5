using System.Collections.Generic;

using ContentManager.DataModel;

namespace AlvoNo
{
	/// <summary>
	/// Rules.
	/// </summary>
    public class Rules
    {
		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>The filter.</value>
        public BooleanValue Filter { get; set; }

		/// <summary>
		/// Gets or sets the sort rules.
		/// </summary>
		/// <value>The sort rules.</value>
        public IEnumerable<EventListSortRule> SortRules { get; set; }

		/// <summary>
		/// Gets or sets the distinct fields.
		/// </summary>
		/// <value>The distinct fields.</value>
        public IEnumerable<string> DistinctFields { get; set; }
    }
}
