using System;
using System.Text;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents an event that's triggered by a user.
	/// </summary>
	public class InteractiveTriggerEvent : TriggerEvent
	{
		#region Private Fields

		private GestureType _gesture;
		private GestureDirection _gestureDirection;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// Gets or sets the gesture.
		/// </summary>
		/// <value>The gesture.</value>
		public virtual GestureType Gesture
		{
			get { return _gesture; }
			set { ProcessChange(ref _gesture, value, "Gesture"); }
		}

		/// <summary>
		/// Gets or sets the trigger's gesture direction.
		/// </summary>
		public virtual GestureDirection GestureDirection
		{
			get { return _gestureDirection; }
			set { ProcessChange(ref _gestureDirection, value, "GestureDirection"); }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveTriggerEvent"/> class.
		/// </summary>
		public InteractiveTriggerEvent()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveTriggerEvent"/> class.
		/// </summary>
		/// <param name="behavior">The behavior.</param>
		public InteractiveTriggerEvent(InteractiveClickBehavior behavior)
			: this(behavior.Gesture, behavior.GestureDirection)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveTriggerEvent"/> class.
		/// </summary>
		/// <param name="gesture">The gesture.</param>
		public InteractiveTriggerEvent(GestureType gesture, GestureDirection gestureDirection)
		{
			Gesture = gesture;
			GestureDirection = gestureDirection;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var q = obj as InteractiveTriggerEvent;
			if (q == null)
				return false;
			if (Gesture != q.Gesture)
				return false;
			// Direction matters only for Swipe; two Touch triggers with different directions are
			// equal, which is why the hash uses Gesture alone.
			return Gesture != GestureType.Swipe || GestureDirection == q.GestureDirection;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return Gesture.GetHashCode();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Gesture);
			if(Gesture == GestureType.Swipe)
			{
				sb.Append(" ");
				// Any is shown as "any direction", e.g. "Swipe any direction"; otherwise
				// lower-case, e.g. "Swipe left".
				sb.Append(GestureDirection == GestureDirection.Any ? "any direction" : GestureDirection.ToString().ToLowerInvariant());
			}
			return sb.ToString();
		}
		
		///<inheritdoc/>
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var trigger = (InteractiveTriggerEvent)source;
				Gesture = trigger.Gesture;
				GestureDirection = trigger.GestureDirection;
			}
		}

		#endregion Public Methods
	}
}
