using System.Diagnostics.CodeAnalysis;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Provides information about the format that a JSON Dynamic Content would come in.
	/// </summary>
	[ExternalProperty(105)]
	public class JsonDataFormat : DataFormat
	{
		#region Private Fields

		private JsonDataFormatQueryType _queryType;
		private string _query;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonDataFormat"/> class.
		/// </summary>
		public JsonDataFormat()
		{
		}
		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Specifies the type of query used to interpret the data.
		/// </summary>
		[ExternalProperty("property_queryType")]
		public virtual JsonDataFormatQueryType QueryType
		{
			get { return _queryType; }
			set { _queryType = value; }
		}

		/// <summary>
		/// The query that specifies the data format, for example "empty=false" or "contact/name".
		/// </summary>
		[ExternalProperty("property_query")]
		public virtual string Query
		{
			get { return _query; }
			// Blank or whitespace-only queries are stored as null, so "" and "  " compare equal to
			// null.
			set { _query = string.IsNullOrWhiteSpace(value)
				? null : value; }
		}

		#endregion Public Properties

		#region Object Overrides

		/// <inheritdoc />
		public override string ToString()
		{
			var rv = "JSON";
			if (!string.IsNullOrWhiteSpace(_query))
			{
				// The query type is shown only when a query exists, e.g. "JSON: <type>:
				// contact/name".
				rv += ": " + _queryType + ": " + _query;
			}
			return rv;
		}

		/// <inheritdoc />
		public override bool Equals(object that)
		{
			if (ReferenceEquals(this, that))
				return true;
			bool areEqual = false;
			JsonDataFormat that2 = that as JsonDataFormat;
			// Only the same runtime type compares equal; base-class data is not compared.
			if (that2 != null && that2.GetType() == GetType())
			{
				areEqual = string.Equals(Query, that2.Query) &&
					this.QueryType == that2.QueryType;
			}
			return areEqual;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(Query, QueryType);
		}

		/// <inheritdoc />
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				JsonDataFormat json = (JsonDataFormat)source;
				Query = json.Query;
				QueryType = json.QueryType;
			}
		}
		#endregion Object Overrides
	}
}
