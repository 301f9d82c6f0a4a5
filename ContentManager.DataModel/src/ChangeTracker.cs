using System.Collections.Generic;

using ContentManager.DataModel;

namespace ContentManager.DataModel 
{
	public class ChangeTracker 
	{
		public static string  Changed = "(changed)";

		private bool _isDirty;

		public bool IsNew { get; set;}
		
		private IDictionary<string, string> _changeLog = new Dictionary<string, string>();
		public IDictionary<string, string> ChangeLog { get { return _changeLog; } }

		public bool Enabled { get; set; }

		public bool IsDirty 
		{ 
			get 
			{ 
				// The tracker counts as dirty when flagged, new, or holding any logged change.
				return _isDirty || IsNew || ChangeLog.Count > 0;
			} 
			set 
			{ 
				_isDirty = value; 
				// Clearing dirty also clears IsNew and the log, so IsDirty then reads false.
				if (!value)
				{
					IsNew = false;
					ChangeLog.Clear();
				}
			} 
		}

		public void AddChange(string propertyName, string propertyValue)
		{
			// When disabled, changes are dropped and nothing is recorded.
			if ( !Enabled ) return;
			if (!string.IsNullOrEmpty(propertyName)) 
			{
				// Each property keeps only its latest value; repeated edits overwrite earlier
				// entries.
				ChangeLog[propertyName] = propertyValue;
			} 
			else 
			{
				// With no property name, nothing can be logged, so only the dirty flag is set.
				_isDirty = true;
			}
		}

		public virtual void AddIdReference(ChangeTracker target, string instanceType, string instanceName, BaseLevel owner)
		{
			// Both trackers must be enabled, or nothing is logged and RowToken stays as it was.
			if (!target.Enabled || !Enabled) return;
			string logName = string.Empty;
			logName = string.Format("{0} - {1}", instanceType, instanceName);
			target.AddChange("Added reference from", logName);
			// RowToken is bumped on the owner, not on the target that logged the reference.
			owner.RowToken++;
		}

		public virtual void DeleteIdReference(ChangeTracker target, string instanceType, string instanceName, BaseLevel owner)
		{
			if (!target.Enabled || !Enabled) return;
			string logName = string.Empty;
			logName = string.Format("{0} - {1}", instanceType, instanceName);
			target.AddChange("Deleted reference from", logName);
			owner.RowToken++;
		}

		public void ProcessAssociationChange<T>(ref T myAssociation, T theirAssociation, string propName, BaseLevel owner) where T : BaseLevel
		{
			// Nothing is assigned here when disabled, so myAssociation keeps its old value.
			if (!Enabled ) return; // materializing content rather than storing deltas

			bool ownersWereUpdated = false;
			if (myAssociation == null)
			{
				if (theirAssociation != null)
				{ // I was null but now I'm not
					myAssociation = theirAssociation;
					ownersWereUpdated = true;
				}
			}
			else
			{
				if (theirAssociation == null)
				{ // I wasn't null before but now I am
					myAssociation = null;
					ownersWereUpdated = true;
				}
				else if (!ReferenceEquals(myAssociation, theirAssociation))
				{ // both non-null but pointing to different things
					// With the same runtime type the existing object is updated in place, keeping
					// its identity; otherwise the reference is swapped.
					if (myAssociation.GetType() == theirAssociation.GetType())
						myAssociation.Assign(theirAssociation);
					else myAssociation = theirAssociation;
					ownersWereUpdated = true;
				}
			}
			if (ownersWereUpdated)
			{ 
				AddChange(propName, ChangeTracker.Changed);
				owner.RowToken++;
			}
		}

		/// <summary>
		/// Used in cases where we should perform a deep assign if we're assigning a BaseLevel object to a BaseLevel object
		/// of the same type.  If we are copying a BaseLevel object into a non-BaseLevel object or member variable, then
		/// we should just copy the reference.
		/// </summary>
		public void ProcessChange<T>(ref T memberVar, T newVal, string propName, string propValue, BaseLevel owner) 
		{
			// When disabled, memberVar is not updated either, so callers' fields stay as they
			// were.
			if (!Enabled)
				return;

			var currentAsBaseLevel = memberVar as BaseLevel;
			var newValAsBaseLevel = newVal as BaseLevel;
			
			if (IsChanged(memberVar, newVal))
			{
				// The type check uses newValAsBaseLevel; it is non-null here only because
				// memberVar is a BaseLevel of the same type.
				if (currentAsBaseLevel!= null && newVal != null &&
					currentAsBaseLevel.GetType() == newValAsBaseLevel.GetType())

				{ // In this case we assigned the values of the two BaseLevel variables
					currentAsBaseLevel.Assign(newVal);
					// RowToken is bumped only for an in-place assign, not for a plain reference
					// swap.
					owner.RowToken++;
				}
				else
				{
					memberVar = newVal;
				}
				// propValue overrides the logged text; a null new value is always logged as an
				// empty string.
				if (string.IsNullOrEmpty(propValue))
					AddChange(propName, newVal == null ? string.Empty : newVal.ToString());
				else 
					AddChange(propName, newVal == null ? string.Empty : propValue);
			}
		}

		/// <summary>
		/// A little gadget to make move deltas prettier.
		/// </summary>
		public void MarkCollectionItemChangedForMove(BaseLevel collectionItem)
		{
			if ( !Enabled ) return;
			AddChange("Parent", ChangeTracker.Changed);
			collectionItem.RowToken++;
		}

		private static bool IsChanged<T>(T memberVar, T newVal)
		{
			return !EqualsHelpers.ObjectEquals(memberVar, newVal);
		}
	}
}
