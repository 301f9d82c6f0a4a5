using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Clicking runs a player command, named by <see cref="CommandClassName"/> (e.g. UPLOADSTATUS
	/// or SENDLOGS); the player matches the name without regard to case.
	/// </summary>
	public class PlayerCommandBehavior : InteractiveClickBehavior
	{
		private string _commandClassName = string.Empty;

		/// <summary>
		/// The name of the player command to run.
		/// </summary>
		[ExternalProperty("property_commandClassName")]
		public virtual string CommandClassName
		{
			get { return _commandClassName; }
			set { ProcessChange(ref _commandClassName, value, "Command"); }
		}

		/// <inheritdoc />
		public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode,
			Playlist sourcePlaylist, Playlist targetPlaylist)
		{
			// A player command refers to no content.
			return true;
		}

		/// <inheritdoc />
		public override bool DeleteContent(string contentId)
		{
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
			return GesturePrefix + (String.IsNullOrEmpty(CommandClassName) ? "Behavior target invalid." : "Player command " + CommandClassName);
		}

		/// <inheritdoc />
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				CommandClassName = ((PlayerCommandBehavior)source).CommandClassName;
			}
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return base.Equals(obj) && CommandClassName == ((PlayerCommandBehavior)obj).CommandClassName;
		}
	}
}
