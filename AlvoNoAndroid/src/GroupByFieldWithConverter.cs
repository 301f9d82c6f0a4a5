using System;

using ContentManager.DataModel;

namespace AlvoNo
{
	/// <summary>
	/// Group by field with converter.
	/// </summary>
    public class GroupByFieldWithConverter
    {
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the converter.
        /// </summary>
        /// <value>The converter.</value>
        public DateTextConverter Converter { get; set; }
    }
}
