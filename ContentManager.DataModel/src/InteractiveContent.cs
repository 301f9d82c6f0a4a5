using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CommonShared;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Base class for interactive content.
	/// </summary>
	[Serializable]
	public abstract class InteractiveContent : Content
	{
		/// <summary>
		/// "idleTimerDuration" property of an InteractiveContent object
		/// </summary>
		protected TimeSpan _idleTimerDuration = TimeSpan.Zero;

		/// <summary>
		/// Constructor with no arguments.
		/// </summary>
		public InteractiveContent()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveContent"/> class.
		/// </summary>
		/// <param name="defaultBehavior">The default behavior.</param>
		public InteractiveContent(DeploymentBehavior defaultBehavior) : base(defaultBehavior)
		{
		}

		/// <summary>
		/// The time-length of the idle timer used in the interactive presentation associated with this media content
		/// item.  When the idle timer expires it triggers a transition to an IdleScreen.  The default value (i.e.,
		/// not spcified explicitly) causes the runtime to use the value in the Player Settings in the
		/// database.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_idleTimerDuration", true)]
		public virtual TimeSpan IdleTimerDuration
		{
			get { return _idleTimerDuration; }
			set
			{
				// Assigning the current value is a no-op, so no warning is logged and no change is
				// recorded.
				if (value != IdleTimerDuration)
				{
					//if new timer duration value is not zero (there's no timer) - check to see if it is less than min. allowed value
					if (value != TimeSpan.Zero && value.TotalSeconds < Channel.MinimumIdleTimerDuration.TotalSeconds)
					{
						Logging.Logger.Warn("Invalid value for idle timer duration: \"" + value + "\". It must be at least " + Channel.MinimumIdleTimerDuration.TotalSeconds + " seconds.");
						value = Channel.MinimumIdleTimerDuration;
					}
					ProcessChange(ref _idleTimerDuration, value, "Idle timer duration");
				}
			}
		}

		/// <inheritdoc cref="IdleTimerDuration" />
		public virtual long IdleTimerDurationTicks
		{
			get { return _idleTimerDuration.Ticks; }
			// Bypasses the minimum check and change tracking, so persisted ticks are loaded as
			// stored.
			set { _idleTimerDuration = new TimeSpan(value); }
		}

		/// <summary>
		/// Gets or sets the legacy id.
		/// </summary>
		/// <value>The legacy id.</value>
		[XmlIgnore]
		public override int LegacyId
		{
			get { return base.LegacyId; }
			set { base.LegacyId = value; }
		}

		///<inheritdoc/>
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var item = (InteractiveContent)source;
				IdleTimerDuration = item.IdleTimerDuration;
			}
		}
	}
}
