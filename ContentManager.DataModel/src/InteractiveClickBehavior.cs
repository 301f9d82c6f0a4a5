using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Base class for user interactive behaviors with content.
	/// </summary>
	[XmlInclude(typeof(PlayContentClickBehavior))]
	[XmlInclude(typeof(ListClickBehavior))]
	[XmlInclude(typeof(PopupDirectoryListClickBehavior))]
	[XmlInclude(typeof(KeyboardEventBehavior))]
	[XmlInclude(typeof(PlayerCommandBehavior))]
	[XmlInclude(typeof(ExecuteScriptBehavior))]
	[XmlInclude(typeof(RestartClickBehavior))]
	[Serializable]
	public abstract class InteractiveClickBehavior : BaseLevel, ICompanyItem
	{
		#region Private Fields
		private Guid? _companyId;
		private BooleanValue _condition = null;
		private GestureType _gesture;
		private GestureDirection _gestureDirection;
		#endregion Private Fields

		#region Abstract Methods

		public abstract bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist);
		public abstract bool DeleteContent(string contentId);
		public abstract string ToString(IDataLookupHelper dataHelper);
		public abstract string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem);

		#endregion Abstract Methods

		#region Public Methods

		/// <summary>
		/// Initializes a default scheduled content.
		/// </summary>
		/// <param name="schContent">The scheduled content.</param>
		public virtual void InitializeDefault(ScheduledContent schContent)
		{
		}

		///<inheritdoc/>
		[XmlIgnore]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		/// <summary>
		/// CustomCode: used by account export to create adjusted ContentAddress based on sourcePlaylist and sourceAddress
		/// </summary>
		public virtual ContentAddress CreateAdjustedAddress(IDataLookupHelper dataHelper, Playlist sourcePlaylist, ContentAddress sourceAddress)
		{
			return null;
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// The parameters to pass to the content behavior.
		/// </summary>
		/// <example>For example, since we're using a rest service to populate the list of items, we have the link to the REST
		/// service in the <see cref="DynamicContent.DynamicUrl"/>. We then use the parameters to specify 1) <em>templateName=visit</em>, 
		/// which says which DynamicListContentSchema named "visit" to use as a content. And we use 2) <em>filter={0}</em> where
		/// "{0}" will be replaced with the text that user selects in the click on item behavior (for example, "Add New") for filtering.
		/// </example>
		public virtual QueryContainer Arguments
		{
			get { return _arguments; }
			set
			{
				// Null is replaced by an empty container, so Arguments is never null after being
				// set.
				ProcessChange(ref _arguments, value ?? new QueryContainer(), "Parameters");
			}
		}
		private QueryContainer _arguments = new QueryContainer();

		/// <summary>
		/// The condition associated with the click behavior. If set, then behavior will execute only if the condition evaluates to true.
		/// </summary>
		[ExternalProperty("property_condition")]
		public virtual BooleanValue Condition
		{
			get { return _condition; }
			set
			{
				ProcessChange(ref _condition, value, "Condition");
			}
		}

		/// <summary>
		/// Specifies whether the user should make a Touch or Swipe gesture to trigger the behavior 
		/// </summary>
		[XmlIgnore]
		public virtual GestureType Gesture
		{
			get { return _gesture; }
			set
			{
				ProcessChange(ref _gesture, value, "Gesture");
			}
		}

		/// <inheritdoc cref="Gesture" />
		[XmlElement("Gesture")]
		public virtual string SerializableGesture
		{
			get { return _gesture.ToString(); }
			// Writes the field directly, bypassing ProcessChange, so deserialization raises no
			// change notification; unknown or empty names leave the current gesture.
			set { GestureType g; if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out g)) _gesture = g; }
		}

		/// <summary>
		/// If <see cref="Gesture">Gesture</see> is set to Swipe, then this
		/// direction specifies the Horizontality and Verticality directions of the swipe gesture to trigger the behavior
		/// </summary>
		[XmlIgnore]
		public virtual GestureDirection GestureDirection
		{
			get { return _gestureDirection; }
			set
			{
				ProcessChange(ref _gestureDirection, value, "Gesture Direction");
			}
		}

		/// <inheritdoc cref="GestureDirection" />
		[XmlElement("GestureDirection")]
		public virtual string SerializableGestureDirection
		{
			get { return _gestureDirection.ToString(); }
			// Same as SerializableGesture: no change notification, and unparseable text keeps the
			// current direction.
			set { GestureDirection g; if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out g)) _gestureDirection = g; }
		}
		#endregion Public Properties

		/// <summary>
		/// Resolves dynamic properties from context.
		/// </summary>
		/// <param name="context">The context.</param>
		protected internal virtual void ResolveFromVariables(IPlayerContext context)
		{
		}

		#region Public Methods

		///<inheritdoc/>
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var behavior = (InteractiveClickBehavior)source;
				CompanyId = behavior.CompanyId;
				IsCompanyItem = behavior.IsCompanyItem;
				// When cloning, owned sub-objects are deep-copied so the copy does not share
				// Arguments or Condition with the source.
				Arguments = Cloning ? Clone(behavior.Arguments) : behavior.Arguments;
				Condition = Cloning ? Clone(behavior.Condition) : behavior.Condition;
				Gesture = behavior.Gesture;
				GestureDirection = behavior.GestureDirection;
			}
		}

		/// <summary>
		/// Converts GestureType enumeration object to a string
		/// </summary>
		/// <returns>the string representation of the GestureType</returns>
		public static string GestureTypeToString(GestureType g)
		{
			switch (g)
			{
				case GestureType.Touch:
					return "Touch";
				case GestureType.Swipe:
					return "Swipe";
				case GestureType.HorizontalDrag:
					return "HorizontalDrag";
				case GestureType.VerticalDrag:
					return "VerticalDrag";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Converts GestureDirection enumeration object to a string
		/// </summary>
		/// <returns>the string representation of the GestureDirection enumeration object</returns>
		public static string GestureDirectionToString(GestureDirection gd)
		{
			switch (gd)
			{
				case GestureDirection.Any:
					return "Any";
				case GestureDirection.Left:
					return "Left";
				case GestureDirection.Right:
					return "Right";
				case GestureDirection.Up:
					return "Up";
				case GestureDirection.Down:
					return "Down";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// A string containing the gesture type and the direction of swipe directions
		/// e.g. "Touch", "Swipe Up", 
		/// </summary>
		protected virtual string GesturePrefix
		{
			get
			{
				var gStr = GestureTypeToString(Gesture);
				if (Gesture == GestureType.Swipe)
					gStr = string.Concat(gStr, " ", GestureDirectionToString(GestureDirection));
				return string.Concat(gStr, ": ");
			}
		}

		public override bool Equals(object obj)
		{
			// Exact runtime types must match, so a base instance never equals a subclass instance.
			if (!(obj is BaseLevel) ||
				((BaseLevel)obj).GetType() != GetType()) return false;

			var tc = (InteractiveClickBehavior)obj;
			return (Arguments == null ? tc.Arguments == null : Arguments.Equals(tc.Arguments)) &&
				(Condition == null ? tc.Condition == null : Condition.Equals(tc.Condition)) &&
				this.Gesture == tc.Gesture &&
				this.GestureDirection == tc.GestureDirection;
		}

		public override int GetHashCode()
		{
			// Hashes by type only, staying consistent with Equals while Arguments and Condition
			// may change; equal-typed behaviors share a bucket.
			return GetType().GetHashCode();
		}
		#endregion Public Methods
		#region Protected Methods

		/// <inheritdoc />
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Owned Arguments and Condition are persisted together with the behavior.
				var rv = new List<ILevel>(base.DependentPersistentItems);
				if (Arguments != null)
					rv.Add(Arguments);
				if (Condition != null)
					rv.Add(Condition);
				return rv;
			}
		}

		#endregion Protected Methods

		/// <summary>
		/// Tries to resolve the name of a region with the supplied identifier. 
		/// </summary>
		/// <param name="dataHelper">The data helper.</param>
		/// <param name="regionId">The region id.</param>
		/// <returns>The region name if it found one, otherwise <see cref="String.Empty"/></returns>
		protected string FindRegionName(IDataLookupHelper dataHelper, Guid regionId)
		{
			var regionName = string.Empty;
			var region = dataHelper.FindRegion(regionId);
			if (region != null)
			{
				regionName = region.Name;
			}
			return regionName;
		}

		#region ICompanyItem Members
		
		/// <inheritdoc/>
		[XmlIgnore]
		public virtual Guid? CompanyId
		{
			get { return _companyId; }
			set
			{
				_companyId = value;
				// An empty Guid counts as no company, just like null.
				IsCompanyItem = value != null && value != Guid.Empty;
			}
		}

		/// <inheritdoc />
		[XmlIgnore]
		public virtual bool IsCompanyItem { get; set; }

		#endregion ICompanyItem Members
	}
}
