using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Base class for joining REST data with SOAP and vice versa.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof (OuterJoin))]
	[XmlInclude(typeof (LookupJoin))]
	public class Join : BaseLevel
	{
		#region Private Fields

		IList<FieldMapping> _fieldMappings = new List<FieldMapping>();

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// The field mappings between two DynamicContents in the join.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_fieldMappings")]
		public virtual IEnumerable<FieldMapping> FieldMappings
		{
			get { return _fieldMappings; }
			set
			{
				// Contents are copied into the owned list instead of replacing the list reference.
				ReplaceMineWithTheirs(_fieldMappings, value);
			}
		}

		/// <inheritdoc cref="FieldMappings" />
		[XmlArray("FieldMappings")]
		public virtual FieldMapping[] SerializableFieldMappings
		{
			get { return new List<FieldMapping>(FieldMappings).ToArray(); }
			set { FieldMappings = new List<FieldMapping>(value); }
		}
		#endregion Public Methods

		#region Object Overrides

		///<inheritdoc/>
		public override string ToString()
		{
			return "Inner join: " + String.Join(" ; ", FieldMappings);
		}

		///<inheritdoc/>
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var join = (Join)source;
				FieldMappings = (Cloning) ? CloneEnumerable(join.FieldMappings) : join.FieldMappings;
			}
		}

		///<inheritdoc/>
		public override bool Equals(object obj)
		{
			var obj2 = obj as Join;
			if (obj2 == null)
			{
				return false;
			}

			// Exact type check keeps subclasses (OuterJoin, LookupJoin) from equaling a plain
			// Join.
			if (obj2.GetType() != typeof (Join))
				return false;
			return EqualsJoin(obj2);
		}

		/// <summary>
		/// Helper method to check if Join is equal to <paramref name="join"/> taking possibility of a null object ..
		/// </summary>
		/// <param name="join">Join that is checked for equality</param>
		/// <returns></returns>
		protected bool EqualsJoin(Join join)
		{
			var equal = false;
			var fm1 = _fieldMappings;
			var fm2 = join._fieldMappings;
			if (fm1 == null)
				equal = (fm2 == null);
			else if (fm2 != null)
			{
				equal = true;
				foreach (var fm in fm1)
				{
					// Set-style comparison: order and duplicate counts are ignored, so [a, a, b]
					// equals [b, a].
					equal &= fm2.Contains(fm);
				}
				if (equal)
				{
					foreach (var fm in fm2)
					{
						equal &= fm1.Contains(fm);
					}
				}
			}

			return equal;
		}

		///<inheritdoc/>
		public override int GetHashCode()
		{
			int hashcode = 4242;
			var fm = FieldMappings;
			if (fm != null)
			{
				foreach (var field in fm)
				{
					// XOR keeps the hash order-independent to match EqualsJoin; a pair of equal
					// mappings cancels out.
					hashcode ^= field.GetHashCode();
				}
			}

			return hashcode;
		}
		#endregion Object Overrides

		#region Protected Methods

		/// <inheritdoc />
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var rv = new List<ILevel>(base.DependentPersistentItems);
				// Field mappings are persisted along with the join.
				rv.AddRange(FieldMappings);
				return rv;
			}
		}

		#endregion Protected Methods
	}
}
