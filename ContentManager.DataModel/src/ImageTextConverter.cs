/*
 * Holds the display settings for content loaded as images: scale mode, caching, update interval,
 * initial media state and mute. Converted returns its input text unchanged. The scale mode reaches
 * XML as text through SerializableScaleMode, and the update interval reaches it as ticks through
 * UpdateIntervalTicks; both go through the typed setters. Equals, GetHashCode and Assign all work
 * on these same five settings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Used to represent a converter that loads resources as images.
	/// </summary>
	[ExternalProperty(110)]
	public class ImageTextConverter : TextConverter
	{
		#region Public Methods

		/// <inheritdoc/>
		public override string Converted(string text, IPlayerContext context)
		{
			//not implemented
			return text;
		}

		#endregion

		#region Public Properties

		/// <inheritdoc cref="ImageScaleMode" />
		[XmlIgnore]
		[ExternalProperty("property_scaleMode")]
		public virtual ImageScaleMode ScaleMode
		{
			get { return _scaleMode; }
			set { _scaleMode = value; }
		}
		/// <summary>
		/// Defaults to Center, but unreadable serialized text falls back to FillNonProportionate
		/// instead.
		/// </summary>
		private ImageScaleMode _scaleMode = ImageScaleMode.Center;

		/// <inheritdoc cref="ScaleMode" />
		[XmlElement("ScaleMode")]
		public virtual string SerializableScaleMode
		{
			get { return ScaleMode.ToString(); }
			set
			{
				try
				{
					// Enum.Parse is case-sensitive here, so "Center" parses but "center" throws.
					// Null, empty or unknown names all throw, and the catch below turns them into
					// FillNonProportionate.
					ScaleMode = (ImageScaleMode)Enum.Parse(typeof(ImageScaleMode), value);
				}
				catch (Exception)
				{
					ScaleMode = ImageScaleMode.FillNonProportionate;
				}
			}
		}

		private bool _isCached;

		/// <summary>
		/// Whether or not the image should be cached, or always read from the remote resource.
		/// </summary>
		[ExternalProperty("property_isCached")]
		public virtual bool IsCached
		{
			get { return _isCached; }
			set { _isCached = value; }
		}

		/// <summary>
		/// Defaults to one hour; the setter below keeps it at one second or more.
		/// </summary>
		private TimeSpan _updateInterval = TimeSpan.FromHours(1);

		/// <summary>
		/// The interval in which player gets an updated data (image, video ..) from a resource.
		/// </summary>
		[ExternalProperty("property_updateInterval")]
		[XmlIgnore]
		public virtual TimeSpan UpdateInterval
		{
			// A value under one second is ignored rather than clamped, so setting 500 ms leaves
			// the previous interval, for example one hour, in place.
			get { return _updateInterval; }
			set
			{
				//Minimum update interval
				if (value >= TimeSpan.FromSeconds(1))
					_updateInterval = value;
			}
		}

		/// <inheritdoc cref="UpdateInterval" />
		public virtual long UpdateIntervalTicks
		{
			get { return UpdateInterval.Ticks; }
			// Goes through the UpdateInterval setter, so a tick count under 10,000,000 (one
			// second) is dropped.
			set { UpdateInterval = new TimeSpan(value); }
		}

		private MediaState _initialMediaState = MediaState.Play;

		/// <summary>
		/// The initial movie state.
		/// </summary>
		[ExternalProperty("property_initialMediaState")]
		public virtual MediaState InitialMediaState
		{
			get { return _initialMediaState; }
			set { _initialMediaState = value; }
		}

		/// <inheritdoc cref="InitialMediaState" />
		[XmlIgnore]
		public virtual MediaState? DbSerializableInitialMediaState
		{
			get { return _initialMediaState; }
			set
			{ 
				// A null write is ignored and keeps the current state, which is Play until set.
				if (value != null)
					_initialMediaState = value.Value;
			}
		}

		private bool _isMuted;
		/// <inheritdoc />
		[ExternalProperty("property_audioMuted")]
		public virtual bool IsMuted
		{
			get
			{
				return _isMuted;
			}
			set
			{
				_isMuted = value;
			}
		}
		#endregion Public Properties

		#region Public Methods

		///<inheritdoc/>
		public override bool Equals(object obj)
		{
			var converter = obj as ImageTextConverter;

			if (converter == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Compares only the five settings declared here, not inherited state; GetHashCode
			// hashes the same five, so equal objects hash alike.
			return (ScaleMode.Equals(converter.ScaleMode)) &&
				(IsCached == converter.IsCached) &&
				(UpdateInterval == converter.UpdateInterval) &&
				(InitialMediaState == converter.InitialMediaState) &&
				(IsMuted == converter.IsMuted);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(ScaleMode, IsCached, UpdateInterval, InitialMediaState, IsMuted);
		}

		/// <inheritdoc />
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				// Runs after base.Assign; a source that is not an ImageTextConverter throws
				// InvalidCastException from this cast.
				var converter = (ImageTextConverter)source;
				ScaleMode = converter.ScaleMode;
				IsCached = converter.IsCached;
				// The copied value passes the one-second floor again in the setter.
				UpdateInterval = converter.UpdateInterval;
				InitialMediaState = converter.InitialMediaState;
				IsMuted = converter.IsMuted;
			}
		}
		#endregion Public Methods
	}
}
