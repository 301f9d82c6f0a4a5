using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CommonShared;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents a keyboard <em>keydown</em> event.
	/// </summary>
	public class KeyboardEventBehavior : InteractiveClickBehavior
	{
		#region Abstract Method Implementation

		/// <inheritdoc />
		public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode,
			Playlist sourcePlaylist, Playlist targetPlaylist)
		{
			// Keyboard behaviors hold no content references, so there is nothing to adjust and it
			// always succeeds.
			return true;
		}

		#endregion Abstract Method Implementation

		#region Nested Types

		/// <summary>
		/// The types of keys that the player can respond to.
		/// </summary>
		public enum KeyType
		{
			/// <summary>
			/// A custom key, which is some arbitrary string.
			/// </summary>
			CUSTOM,
			/// <summary>
			/// Shift key when pressed by itself
			/// </summary>
			SHIFT,
			/// <summary>
			/// Control key when pressed by itself;
			/// </summary>
			CTRL,
			/// <summary>
			/// Alt key when pressed by itself
			/// </summary>
			ALT
		};

		#endregion Nested Types

		#region Private Fields

		private string _eventKey = string.Empty;
		private KeyType _typeOfKey = KeyType.CUSTOM;
		
		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// The type of key that should trigger this behavior.
		/// </summary>
		[ExternalProperty("property_keyType")]
		public virtual KeyType TypeOfKey
		{
			get { return _typeOfKey; }
			set { ProcessChange(ref _typeOfKey, value, "Key type"); }
		}

		/// <summary>
		/// The event key that the player uses to decide which interactive item(s) to respond to.
		/// </summary>
		/// <example><em>"A" key</em>: an event key of "A" means that the player will respond to a typing of capital "A", 
		/// but not to "a" or "B".</example>
		[ExternalProperty("property_eventKey")]
		public virtual string EventKey
		{
			get { return _eventKey; }
			// Matching is exact and case-sensitive, e.g. "A" does not match "a".
			set { ProcessChange(ref _eventKey, value, "Event key"); }
		}

		#endregion Public Properties

		#region Public Methods

		///<inheritdoc/>
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var keyboard = (KeyboardEventBehavior)source;
				EventKey = keyboard.EventKey;
				TypeOfKey = keyboard.TypeOfKey;
			}
		}

		/// <inheritdoc />
		public override bool DeleteContent(string contentId)
		{
			// No content is referenced, so removal always reports success.
			return true;
		}

		/// <inheritdoc />
		public override string ToString(IDataLookupHelper dataHelper)
		{
			return ToString();
		}

		/// <inheritdoc />
		public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
		{
			return ToString();
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// The key is not included in the text, e.g. "Touch: Keyboard event."
			return GesturePrefix + "Keyboard event.";
		}
		#endregion Public Methods

		#region Object Overrides

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (!base.Equals(obj)) return false;
			// Safe cast: base.Equals has already confirmed that both objects have the same exact
			// type.
			var other = (KeyboardEventBehavior)obj;
			return TypeOfKey == other.TypeOfKey
				&& EventKey == other.EventKey;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Type-only hash matches the base class and stays stable while key settings change.
			return GetType().GetHashCode();
		}
		#endregion Object Overrides
	}
}
