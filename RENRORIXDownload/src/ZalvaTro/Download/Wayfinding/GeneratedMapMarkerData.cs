#region Using

using System;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;
using ZalvaTro.Base;
using EqualsHelpers = ZalvaTro.Base.EqualsHelpers;

#endregion

namespace ZalvaTro.Download.Wayfinding
{
	/// <summary>
	/// Map marker data generated from an event.
	/// </summary>
	public class GeneratedMapMarkerData : MapMarkerData
	{
		#region Properties

		/// <summary>
		/// The event that generated this data.
		/// </summary>
		public Event Source
		{
			get;
			set;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/>
		/// is equal to the current <see cref="GeneratedMapMarkerData"/>.
		/// </summary>
		/// <param name="obj">
		/// The <see cref="object"/> to compare with the current <see cref="GeneratedMapMarkerData"/>.
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="GeneratedMapMarkerData"/>; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			var def = obj as GeneratedMapMarkerData;
			if (def == null)
			{
				return false;
			}

			if (!base.Equals(obj))
			{
				return false;
			}

			// Sources compare by Equals; two null sources are equal, one null is not.
			return 
			    (Source == null && def.Source == null) ||
			    (Source != null && def.Source != null && Source.Equals(def.Source))
			    ;
		}

		public override int GetHashCode()
        {
            // XOR with the source hash keeps equal objects at equal hashes, since Equals also
            // checks the source.
            return base.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(this.Source);
        }

		/// <summary>
		/// Assigns the specified source object to this object.
		/// </summary>
		/// <param name="source">
		/// The source object.
		/// </param>
		public override void Assign(object source)
		{
			// Assigning to itself is skipped; a source that is not a GeneratedMapMarkerData makes
			// the cast throw.
			if (this != source)
			{
				base.Assign(source);

				var def = (GeneratedMapMarkerData)source;
				// The source event is cloned only when Cloning is set; otherwise both objects
				// share the same event.
				Source = Cloning ? Clone(def.Source) : def.Source;
			}
		}

        #endregion
    }
}
