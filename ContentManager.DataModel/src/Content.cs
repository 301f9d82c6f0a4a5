/*
 * Holds the settings for one playable item: its URL, duration, size, colors, bar codes, variables,
 * advertiser, and a map from role keys to the ids of other content. Most setters pass the new
 * value through the base class's ProcessChange, ProcessListChange, ProcessDictionaryChange or
 * MarkChanged, so each edit is recorded under a display name. Many values have three forms: a
 * typed property for code, an XML form such as arrays, tick counts or SerializableDictionary, and
 * a DbSerializable text or Guid form; several of these write fields directly without change
 * recording. Assign copies every setting from another Content and clones reference-typed parts
 * when Cloning is set. Variable collection walks up the Parent chain, so ancestor entries are
 * written first and nearer levels overwrite them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using ContentManager.Util;
using ZalvaTro.Contracts.Contents;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Specifies a URL and the processing behavior of that URL at runtime.
	/// </summary>
	/// <remarks>
	/// This item is not placed directly on a portal, nor is it inserted in
	/// a schedule.  It is, however, needed to apply particular rendering behavior
	/// to a URL target.
	/// </remarks>
	[Serializable, 
	XmlInclude(typeof(DocumentContent)), 
	XmlInclude(typeof(Apps.SignApp)), 
	XmlInclude(typeof(SlotTopperContent)), 
	XmlInclude(typeof(Wayfinding.MapContent)), 
	XmlInclude(typeof(VideoContent)), 
	XmlInclude(typeof(TextContent)),
	XmlInclude(typeof(ContentCategory)),
	XmlInclude(typeof(ClockContent)),
	XmlInclude(typeof(ImageContent)),
	XmlInclude(typeof(HtmlContent)),
	XmlInclude(typeof(FormatTemplate)),
	XmlInclude(typeof(EventListContent)),
	XmlInclude(typeof(ExcelContent)),
	XmlInclude(typeof(SystemContent)),
	XmlInclude(typeof(PdfContent)),
	XmlInclude(typeof(FlashContent)),
	XmlInclude(typeof(DetailEventListContent))]
	public class Content : ExternallyReferencedLevel, IContent, System.IComparable<Content>
	{
		private DateTime? _creationTime;

		/// <summary>
		/// Both defaults come from virtual members, so a subclass override of DefaultUpdateInterval
		/// or DefaultDuration takes effect here, before the subclass constructor body runs.
		/// </summary>
		public Content()
		{
			_updateInterval = DefaultUpdateInterval();
			_duration = DefaultDuration;
		}

		/// <summary>
		/// Only this constructor creates a DynamicUrl; the others leave it null until the URL,
		/// FileName or Url setter supplies one.
		/// </summary>
		public Content(DeploymentBehavior defaultBehavior)
			: this()
		{
			_dynamicUrl = new DynamicUrl(defaultBehavior);
		}

		protected Content(Color backColor)
			: this()
		{
			// Stores the color in text form, replacing the black default set by the field
			// initializer.
			_backColorHtml = Forms.ColorToText(backColor);
		}

		/// <summary>
		/// The setter assigns the field directly, so changing the creation time records no change.
		/// </summary>
		public virtual DateTime? CreationTime
		{
			get { return _creationTime; }
			set { _creationTime = value; }
		}

		public virtual int Opacity
		{
			get { return _opacity; }
			set
			{
				// Accepts 0 through 255 inclusive; for example, 256 throws before ProcessChange
				// runs, so the stored value stays unchanged.
				if (value < 0 || value > 255)
				{
					throw new ArgumentException("Opacity value must be between 0 and 255, not " + value);
				}
				ProcessChange(ref _opacity, value, "Opacity");
			}
		}
		private int _opacity = 255;
		
		[XmlIgnore]
		public virtual Color TransparencyKey
		{
			// Only the text form is stored and serialized; this color view is rebuilt from
			// TransparencyKeyHtml on every read.
			get { return Forms.ColorFromText(TransparencyKeyHtml); }
			set { TransparencyKeyHtml = Forms.ColorToText(value); }
		}

		public virtual string TransparencyKeyHtml
		{
			get { return _transparencyKeyHtml; }
			set { ProcessChange(ref _transparencyKeyHtml, value, "Transparency key"); }
		}
		private string _transparencyKeyHtml = Forms.ColorToText(Color.Black);

		[XmlIgnore]
		public virtual Size Size
		{
			// The size is not stored; the setter writes Width and then Height through their own
			// setters, so one assignment records two changes.
			get { return new Size(Width, Height); }
			set
			{
				Width = value.Width;
				Height = value.Height;
			}
		}

		[ExternalPropertyAttribute("property_useExactDuration", false, false, 110, "duration", false)]
		public virtual bool UseExactDuration
		{
			get { return _useExactDuration; }
			set { ProcessChange(ref _useExactDuration, value, "Use exact duration"); }
		}
		private bool _useExactDuration;

		protected virtual TimeSpan DefaultUpdateInterval()
		{
			return TimeSpan.FromHours(1);
		}

		[ExternalPropertyAttribute("property_isBarCodeRegularExpression", true, 110, "barCode")]
		public virtual bool IsBarCodeRegularExpression
		{
			get { return _isBarCodeRegularExpression; }
			set { ProcessChange(ref _isBarCodeRegularExpression, value, "Bar code is regular expression"); }
		}
		private bool _isBarCodeRegularExpression;

		[XmlIgnore, ExternalProperty("property_additionalResources", true)]
		public virtual IEnumerable<DynamicUrl> AdditionalResources
		{
			// The list is created on first read and kept, so later reads return the same instance.
			get { return _additionalResources ?? (_additionalResources = new List<DynamicUrl>()); }
			set
			{
				// Reading the property first makes sure the backing list exists before
				// ProcessListChange receives the field.
				var ensureInitialized = this.AdditionalResources;
				ProcessListChange(_additionalResources, value, "Additional resources");
			}
		}
		private IList<DynamicUrl> _additionalResources;

		[XmlArray("AdditionalResources")]
		public virtual DynamicUrl[] SerializableAdditionalResources
		{
			get
			{
				var ensureInitialized = this.AdditionalResources;
				// Returns a new array, so changes made to it do not reach the stored list.
				return this.AdditionalResources.ToArray();
			}
			// Replaces the list with a copy of the array without recording a change.
			set { _additionalResources = new List<DynamicUrl>(value); }
		}

		public virtual UserInput PrePlayUserInput
		{
			get { return _prePlayUserInput; }
			set { ProcessChange(ref _prePlayUserInput, value, "Pre-play user input"); }
		}
		private UserInput _prePlayUserInput;

		[XmlIgnore]
		public virtual TimeSpan UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				// Negative intervals throw, while zero is accepted, which matches
				// MinimumUpdateInterval.
				if (value < TimeSpan.Zero)
				{
					throw new ArgumentException("Invalid update interval: " + value);
				}
				ProcessChange(ref _updateInterval, value, "Update interval");
			}
		}
		private TimeSpan _updateInterval;
		public static readonly TimeSpan MinimumUpdateInterval = TimeSpan.Zero;

		public virtual long UpdateIntervalTicks
		{
			get { return UpdateInterval.Ticks; }
			// Writes the field directly, so neither the negative check nor change recording
			// applies to values set by ticks.
			set { _updateInterval = new TimeSpan(value); }
		}

		[ExternalProperty("property_advertiser", true, 100, "advertising")]
		public virtual Guid Advertiser
		{
			get { return _advertiserId; }
			set
			{
				// Acts only when the id differs. Clearing the cached advertiser object stops it
				// from pointing at the previous advertiser until UpdateReferences or
				// FullAdvertiser sets it again.
				if (_advertiserId != value)
				{
					_advertiserId = value; 
					// No need to reset if value was empty because if it WAS
					// empty then _fullAdvertiser will have also been empty
					_fullAdvertiser = null;
					// Only the id is known here, so the change is shown with a fixed text instead
					// of the advertiser's name.
					const string displayValue = "(changed)";
					MarkChanged("Advertiser", displayValue);
				}
			}
		}
		private Guid _advertiserId;

		public virtual void ClearAdvertiser()
		{
			// Goes through FullAdvertiser, so the id is also reset to Guid.Empty and the change is
			// recorded as "(none)".
			FullAdvertiser = null;
		}

		[XmlIgnore]
		public virtual Advertiser FullAdvertiser
		{
			get { return _fullAdvertiser; }
			set
			{
				if (_fullAdvertiser != value)
				{
					// SetAdvertiser updates the id first and then the object; after that, a second
					// change entry with the advertiser's text is recorded.
					SetAdvertiser(value);
					string displayValue = value == null ? "(none)" : value.ToString();
					MarkChanged("Advertiser", displayValue);
					if (value != null)
					{
						// Registers the new advertiser as referenced by this item's Name; clearing
						// the advertiser registers nothing.
						AddIdReference(value, "Advertiser", Name);
					}
				}
			}
		}
		private Advertiser _fullAdvertiser;

		[XmlIgnore]
		public virtual Guid DbSerializableAdvertiser
		{
			get { return _advertiserId; }
			// Writes the id without clearing the cached advertiser object and without recording a
			// change.
			set { _advertiserId = value; }
		}

		public virtual BooleanValue Condition
		{
			get { return _condition; }
			set { ProcessChange(ref _condition, value, "Condition"); }
		}
		private BooleanValue _condition;

		[XmlIgnore, ExternalProperty("property_variables")]
		public virtual IDictionary<string, string> Variables
		{
			get { return _variables; }
			set { ProcessDictionaryChange(_variables, value, "Variables"); }
		}
		/// <summary>
		/// Keys are compared with Event.Comparer, which also applies to the DB and XML forms, since
		/// those fill this same instance.
		/// </summary>
		private IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);

		[XmlIgnore]
		public virtual string DbSerializableVariables
		{
			get { return JsonDictionarySerializer.Serialize(_variables); }
			// Fills the existing dictionary from JSON text, so the comparer stays in place.
			set { JsonDictionarySerializer.Deserialize(value, _variables); }
		}

		public virtual SerializableDictionary<string, string> SerializableVariables
		{
			// Returns a copy; changing it does not alter the stored variables.
			get { return new SerializableDictionary<string, string>(Variables); }
			set
			{
				// The setter replaces all entries, and a null value leaves the dictionary empty;
				// because Dictionary.Add is used, a key that repeats under the comparer throws.
				_variables.Clear();
				if (value != null)
				{
					foreach (var kv in value)
					{
						_variables.Add(kv.Key, kv.Value);
					}
				}
			}
		}

		protected override string DefaultName()
		{
			// With no explicit name, the item is named after the file name taken from its URL.
			return DynamicUrl.ToFileName(DynamicUrl);
		}

		public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
		{
			base.UpdateReferences(data, clearDirty);
			// After the base references are updated, the stored advertiser id is resolved to an
			// object; if the lookup yields null, SetAdvertiser resets the id to Guid.Empty.
			SetAdvertiser(data.FindAdvertiser(Advertiser));
		}

		private const string BarCodeSeparator = ";";

		[XmlIgnore, ExternalProperty("property_barCodes", true, 100, "barCode")]
		public virtual string BarCodesText
		{
			get { return string.Join(BarCodeSeparator, BarCodes); }
			set
			{
				var list = new List<string>();
				// Example: " A; ;B;" splits into " A", " " and "B"; after trimming, the blank
				// entry is skipped, so the list becomes A and B.
				foreach (var s in value.Split(new[] { BarCodeSeparator }, StringSplitOptions.RemoveEmptyEntries))
				{
					var barCode = s.Trim();
					if (!string.IsNullOrEmpty(barCode))
					{
						list.Add(barCode);
					}
				}
				BarCodes = list;
			}
		}

		[XmlIgnore]
		public virtual IEnumerable<string> BarCodes
		{
			get { return _barCodes; }
			// ProcessListChange receives the existing list, so the field instance is never
			// replaced.
			set { ProcessListChange(_barCodes, value, "Bar codes"); }
		}

		[XmlIgnore]
		public virtual string DbSerializableBarCodes
		{
			get { return JsonListSerializer.Serialize(_barCodes); }
			// Fills the existing list from JSON text without recording a change.
			set { JsonListSerializer.Deserialize(value, _barCodes); }
		}

		[XmlArray("BarCodes")]
		public virtual string[] SerializableBarCodes
		{
			get
			{
				var list = new List<string>(BarCodes);
				return list.ToArray();
			}
			// Unlike SerializableAdditionalResources, this setter goes through BarCodes, so the
			// change is recorded.
			set { BarCodes = new List<string>(value); }
		}
		private IList<string> _barCodes = new List<string>();
		
		[XmlIgnore]
		public virtual IDictionary<string, Guid> Contents
		{
			get
			{
				// On the first read, the map is cleared and marked initialized; later reads return
				// it as is.
				if (!_contentsInitialized)
				{
					InitializeContentsMap();
				}
				return _contents;
			}
			set
			{
				ProcessDictionaryChange(_contents, value, "Content Ids");
				// Without this flag, the next read would run InitializeContentsMap and erase the
				// entries just assigned.
				_contentsInitialized = true; // if we set it statically, then we must declare it "done"
			}
		}
		/// <summary>
		/// A ConcurrentDictionary allows entries to be removed while other code enumerates it.
		/// </summary>
		private IDictionary<string, Guid> _contents = new ConcurrentDictionary<string, Guid>();
		private bool _contentsInitialized;

		[XmlElement("Contents")]
		public virtual SerializableDictionary<string, string> SerializableContents
		{
			get
			{
				var d = new SerializableDictionary<string, string>();
				foreach (var kv in Contents)
				{
					// Ids are written as Guid strings so the map can be serialized as string
					// pairs.
					d.Add(kv.Key, kv.Value.ToString());
				}
				return d;
			}
			set
			{
				// force the a-priori initialization... we want contents and don't want this other source to be ignored
				_contents = Contents;
				_contents.Clear();
				if (value != null)
				{
					foreach (var kv in value)
					{
						// An empty string becomes Guid.Empty; any other text must be a valid Guid
						// string, otherwise the Guid constructor throws.
						_contents.Add(kv.Key, string.IsNullOrEmpty(kv.Value) ? Guid.Empty : new Guid(kv.Value));
					}
				}
				_contentsInitialized = true; // if we set it statically, then we must declare it "done"
			}
		}

		protected void SetContent(string key, Guid contentId, string contentChangeValue)
		{
			// Records the change under the role key itself.
			SetContent(key, contentId, key, contentChangeValue);
		}

		protected void SetContent(string key, Guid contentId, string contentChangeKey, string contentChangeValue)
		{
			var d = Contents;
			// A Guid.Empty id removes the role instead of storing an empty id; for example,
			// SetContent("viewer", Guid.Empty, ...) deletes the "viewer" entry.
			if (Guid.Empty == contentId)
			{
				d.Remove(key);
			}
			else
			{
				d[key] = contentId;
			}
			// If no display text is given, the change shows the id itself.
			var displayValue = string.IsNullOrEmpty(contentChangeValue) ? contentId.ToString() : contentChangeValue;
			MarkChanged(contentChangeKey, displayValue);
		}

		/// <summary>
		/// Resets all URL independent contents, such as viewer or reader, to be Empty
		/// </summary>
		public virtual bool RemoveContentReferences(Content sourceContent)
		{
			var rval = false;
			if (sourceContent != null)
			{
				var contents = Contents;
				if (contents != null)
				{
					var sourceContentId = sourceContent.UniqueId;
					// Copies the matching pairs into a list before removing any, so the removals
					// do not run while the same dictionary is being enumerated.
					var removeList = contents.Where(kv => kv.Value == sourceContentId).ToList();
					// Returns true when at least one role pointed at the source content.
					rval = removeList.Any();
					foreach (var cPair in removeList)
					{
						MarkChanged(cPair.Key, "Removed reference.");
						// Removes the pair only if both key and value still match.
						contents.Remove(cPair);
					}
				}
			}
			return rval;
		}

		/// <summary>
		/// Returns the first content substituted for the given role
		/// </summary>
		protected Guid FindContent(string key)
		{
			var contentId = Guid.Empty;
			var contents = Contents;
			if (contents != null)
			{
				// For a missing key, TryGetValue sets the id to Guid.Empty, so callers get
				// Guid.Empty whenever no content fills the role.
				contents.TryGetValue(key, out contentId);
			}
			return contentId;
		}

		[XmlIgnore]
		public virtual TimeSpan DefaultDuration { get { return TimeSpan.FromSeconds(30); } }

		[ExternalProperty("property_description", 3)]
		public virtual string Description
		{
			get { return _description; }
			set { ProcessChange(ref _description, value, "Description"); }
		}
		private string _description = string.Empty;

		[ExternalProperty("property_label")]
		public virtual string Label
		{
			get { return _label; }
			set { ProcessChange(ref _label, value, "Label"); }
		}
		private string _label;

		[ExternalProperty("property_duration", false, false, 100, "duration", false)]
		[XmlIgnore]
		public virtual TimeSpan Duration
		{
			get { return _duration; }
			set
			{
				// Negative durations throw, while zero is accepted.
				if (value < TimeSpan.Zero)
				{
					throw new ArgumentException("Duration value must be greater than zero, not " + value);
				}
				ProcessChange(ref _duration, value, "Duration");
			}
		}
		private TimeSpan _duration;

		[ExternalProperty("property_durationVariable", false, false, 120, "duration", false)]
		public virtual string DurationVariableName
		{
			get { return _durationVariableName; }
			// Names a player variable that ResolveFromVariables reads to replace Duration at play
			// time.
			set { ProcessChange(ref _durationVariableName, value, "Duration variable name"); }
		}
		private string _durationVariableName;

		[Browsable(false)]
		public virtual long DurationTicks
		{
			get { return _duration.Ticks; }
			// Writes the field directly, so neither the negative check nor change recording
			// applies.
			set { _duration = TimeSpan.FromTicks(value); }
		}

		[ExternalProperty("property_location", false, true, 1, "", false)]
		public virtual DynamicUrl DynamicUrl
		{
			get { return _dynamicUrl; }
			set { ProcessChange(ref _dynamicUrl, value, "URL", Changed); }
		}
		private DynamicUrl _dynamicUrl;

		public virtual string FileName
		{
			// Reading always yields null, so the value is never serialized back. Writing creates a
			// DynamicUrl only if none exists yet, so the first non-empty FileName or Url wins.
			get { return null; }
			set { if (!string.IsNullOrEmpty(value) && DynamicUrl == null) { DynamicUrl = new DynamicUrl(value); } }
		}
		public virtual string Url
		{
			get { return null; }
			set { if (!string.IsNullOrEmpty(value) && DynamicUrl == null) { DynamicUrl = new DynamicUrl(value); } }
		}

		[ExternalProperty("property_isLogged", true, 110, "advertising")]
		public virtual bool IsLogged
		{
			get { return _isLogged; }
			set { ProcessChange(ref _isLogged, value, "Log plays"); }
		}
		private bool _isLogged;

		/// <summary>
		/// Height (per original aspect ratio)
		/// </summary>
		public virtual int Height
		{
			get { return _height; }
			set { ProcessChange(ref _height, value, "Height"); }
		}
		private int _height;

		/// <summary>
		/// Width (per original aspect ratio)
		/// </summary>
		public virtual int Width
		{
			get { return _width; }
			set { ProcessChange(ref _width, value, "Width"); }
		}
		private int _width;

		[ExternalProperty("property_suggestedRecurrence")]
		public virtual Recurrence SuggestedRecurrence
		{
			get { return _suggestedRecurrence; }
			set { ProcessChange(ref _suggestedRecurrence, value, "Suggested recurrence", Changed); }
		}
		private Recurrence _suggestedRecurrence;

		/// <summary>
		/// The capability checks below return these base defaults; subclasses override them to
		/// describe their kind of content.
		/// </summary>
		public virtual bool RequiresDuration()
		{
			return false;
		}

		public virtual bool IsFileBased()
		{
			return false;
		}

		public virtual bool IsUrlBased()
		{
			return false;
		}

		public virtual bool CanUrlReferenceFile()
		{
			return true;
		}

		public virtual bool CanUrlBeEmpty()
		{
			return false;
		}

		[XmlIgnore]
		public virtual Color BackColor
		{
			get
			{
				// If the stored text cannot be parsed, a warning is logged and Transparent is
				// returned instead of throwing.
				var color = Color.Transparent;
				try
				{
					color = Forms.ColorFromText(BackColorHtml);
				}
				catch
				{
					Logging.Logger.WarnFormat("Failure parsing color from '{0}'", BackColorHtml);
				}
				return color;
			}
			set { BackColorHtml = Forms.ColorToText(value); }
		}

		public virtual string BackColorHtml
		{
			get { return _backColorHtml; }
			set 
			{
				// Null is stored as an empty string, so the field never becomes null through this
				// setter.
				var newValue = string.IsNullOrEmpty(value) ? "" : value;
				ProcessChange(ref _backColorHtml, newValue, "Background color"); 
			}
		}
		private string _backColorHtml = Forms.ColorToText(Color.Black);

		/// <summary>
		/// Adds any variable mappings present in this item's ancestors to the given dictionary.
		/// Used by <see cref="Route.CalculateCachingCandidates"/>. If the <see cref="Parent"/> is <see langword="null"/> then we see
		/// if we were given <see cref="DatabaseSettings"/> to get variables from.
		/// </summary>
		/// <param name="dict">Dictionary to set/override items in.</param>
		/// <param name="settings">Database settings from which to seed variable values.</param>
		public virtual void CollectAncestorVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
		{
			// Override to provide additional seeding of variable content
			var parentContent = Parent as Content;
			// Settings are used only at the top of the chain, when the Parent is not a Content.
			// Example: settings X=1, parent X=2 and this item X=3 end with X=3, attributed to this
			// item.
			if (parentContent != null)
			{
				// CollectAllVariables on the parent recurses further up before adding the parent's
				// own entries.
				parentContent.CollectAllVariables(dict, settings);
			}
			else if (settings != null)
			{
				foreach (var kv in settings.Variables)
				{
					dict[kv.Key] = new Tuple<ILevel, string>(settings, kv.Value);
				}
			}
		}

		/// <summary>
		/// Gathers all variables defined by ancestors and this item.
		/// Used by <see cref="Route.CalculateCachingCandidates"/>.
		/// </summary>
		/// <param name="dict">Current active list.</param>
		/// <param name="settings">Database settings from which to seed variable values.</param>
		public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
		{
			CollectAncestorVariables(dict, settings);
			foreach (var kv in _variables)
			{
				// This item's entries are written last, so they overwrite any entry with the same
				// key from an ancestor or the settings.
				dict[kv.Key] = new Tuple<ILevel, string>(this, kv.Value);
			}
		}

		/// <summary>
		/// Given the <see cref="IPlayerContext"/> instance that is about to play this content, 
		/// look-up any applicable variables and update the instance accordingly.  Override this
		/// member to allow for execution-time interpretation.  The implementation may be agnostic to
		/// the accessor's type and rely on duck-typing or other mechanisms to determine what variables
		/// exist and what their purpose is.
		/// </summary>
		/// <param name="context">Variable provider. </param>
		public virtual void ResolveFromVariables(IPlayerContext context)
		{
			// The number format of numeric pre-play input is resolved first; input of any other
			// type is left alone.
			var userInput = PrePlayUserInput as NumericUserInput;
			if (userInput != null && userInput.NumberFormat != null)
			{
				userInput.NumberFormat.ResolveFromVariables(context);
			}

			TimeSpan duration;
			if (TryParseDurationVariable(context, DurationVariableName, out duration))
			{
				// Duration is replaced only when the variable parses; because the setter is used,
				// a parsed negative value such as "-00:00:05" throws.
				Duration = duration;
			}
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Collects the base items plus each non-null part owned by this item and every
				// additional resource.
				var items = new List<ILevel>(base.DependentPersistentItems);
				if (PrePlayUserInput != null)
				{
					items.Add(PrePlayUserInput);
				}
				if (SuggestedRecurrence != null)
				{
					items.Add(SuggestedRecurrence);
				}
				if (DynamicUrl != null)
				{
					items.Add(DynamicUrl);
				}
				if (Condition != null)
				{
					items.Add(Condition);
				}
				items.AddRange(AdditionalResources);
				return items;
			}
		}

		public override void Assign(object source)
		{
			// Assigning an item to itself changes nothing; any other source must be a Content, or
			// the cast throws.
			if (this != source)
			{
				base.Assign(source);
				var content = (Content)source;
				CreationTime = content.CreationTime;
				// When Cloning is false, reference-typed parts such as the URL, recurrence, input
				// and condition are shared with the source rather than copied.
				Contents = Cloning ? CloneStringToGuidDictionary(content.Contents) : content.Contents;
				DynamicUrl = Cloning ? Clone(content.DynamicUrl) : content.DynamicUrl;
				Description = content.Description;
				UpdateInterval = content.UpdateInterval;
				Advertiser = content.Advertiser;
				IsLogged = content.IsLogged;
				Duration = content.Duration;
				DurationVariableName = content.DurationVariableName;
				SuggestedRecurrence = Cloning ? Clone(content.SuggestedRecurrence) : content.SuggestedRecurrence;
				var ensureInitialized = content.AdditionalResources;
				AdditionalResources = Cloning ? CloneEnumerable(content.AdditionalResources) : content.AdditionalResources;
				BarCodes = Cloning ? CloneEnumerable(content.BarCodes) : content.BarCodes;
				UseExactDuration = content.UseExactDuration;
				// The color is copied through BackColor rather than BackColorHtml, so unparseable
				// source text arrives as Transparent's text form.
				BackColor = content.BackColor;
				Width = content.Width;
				Height = content.Height;
				Opacity = content.Opacity;
				LegacyId = content.LegacyId;
				PrePlayUserInput = Cloning ? Clone(content.PrePlayUserInput) : content.PrePlayUserInput;
				IsBarCodeRegularExpression = content.IsBarCodeRegularExpression;
				Variables = Cloning ? CloneDictionary(content.Variables) : content.Variables;
				Condition = Cloning ? Clone(content.Condition) : content.Condition;
				IsOriginalItem = content.IsOriginalItem;
				RelatedItemId = content.RelatedItemId;
				Label = content.Label;
			}
		}

		/// <summary>
		/// ID equivalent of the persisted primary key
		/// </summary>
		[XmlElement("Id")]
		public virtual int LegacyId
		{
			get { return _legacyId; }
			set { _legacyId = value; }
		}
		/// <summary>
		/// -1 serves as the default until a persisted id is set.
		/// </summary>
		private int _legacyId = -1;

		public virtual int CompareTo(Content content)
		{
			// Orders items by Name using string.CompareTo.
			return Name.CompareTo(content.Name);
		}

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				var urls = base.Urls;
				if (DynamicUrl != null)
				{
					// Adds this item's own URL to the collection returned by the base class.
					urls.Add(DynamicUrl);
				}
				return urls;
			}
		}

		public virtual bool IsContainerForScheduledItems { get { return false; } }

		public virtual void SetDirty(string propertyName)
		{
			// Records the change and then marks the item dirty.
			MarkChanged(propertyName);
			IsDirty = true;
		}

		public virtual bool IsOriginalItem
		{
			get { return _isOriginalItem; }
			set { ProcessChange(ref _isOriginalItem, value, "IsOriginalItem"); }
		}
		private bool _isOriginalItem = true;

		public virtual Guid RelatedItemId
		{
			get { return _relatedItemId; }
			set { ProcessChange(ref _relatedItemId, value, "RelatedItemId"); }
		}
		private Guid _relatedItemId = Guid.Empty;

		/// <summary>
		/// These flags and IsApproved always return true in this class.
		/// </summary>
		public virtual bool WorkflowStatusSpecified
		{
			get { return true;}
		}

		public virtual bool IsOriginalItemSpecified
		{
			get { return true; }
		}

		public virtual bool RelatedItemIdSpecified
		{
			get { return true; }
		}

		public virtual bool WorkflowInfoSpecified
		{
			get { return true; }
		}

		public virtual bool IsApproved
		{
			get { return true; }
		}

		private void InitializeContentsMap()
		{
			// Empties the map on first access and sets the flag that prevents it from being
			// cleared again.
			_contents.Clear();
			_contentsInitialized = true;
		}

		private void SetAdvertiser(Advertiser advertiser)
		{
			// The id must be set before the object: the Advertiser setter clears _fullAdvertiser
			// whenever the id changes, which would otherwise discard the object just stored.
			Advertiser = advertiser == null ? Guid.Empty : advertiser.UniqueId;
			_fullAdvertiser = advertiser;
		}

		protected static bool TryParseDurationVariable(IPlayerContext context, string durationVariableName, out TimeSpan timeSpan)
		{
			bool result = false;
			// On failure, the output is a zero TimeSpan and the result is false.
			timeSpan = new TimeSpan();
			string stringValue;
			if (!string.IsNullOrWhiteSpace(durationVariableName) && context != null &&
				context.TryGetVariableValue(durationVariableName, out stringValue))
			{
				TimeSpan timeValue;
				// Parses with the invariant culture; for example, "00:00:45" yields 45 seconds.
				if (TimeSpan.TryParse(stringValue, I18n.InvariantCulture, out timeValue))
				{
					timeSpan = timeValue;
					result = true;
				}
				else
				{
					// A value that cannot be parsed is logged and ignored, so the current Duration
					// is kept.
					Logging.Logger.WarnFormat("Failure parsing duration variable: name={0}, value={1}", durationVariableName, stringValue);
				}
			}
			return result;
		}

		protected static bool TryParseStringVariable(IPlayerContext context, string variableName, out string stringProperty)
		{
			bool result = false;
			stringProperty = null;
			string stringValue;
			// A missing or empty value counts as not found, while whitespace-only text is returned
			// as is.
			if (!string.IsNullOrWhiteSpace(variableName) && context != null && 
				context.TryGetVariableValue(variableName, out stringValue) && 
				!string.IsNullOrEmpty(stringValue))
			{
				stringProperty = stringValue;
				result = true;
			}
			return result;
		}

		protected void MakeMineLikeTheirs<T>(IList<T> myItems, IEnumerable<T> theirItems, string propName)
			where T : BaseLevel
		{
			// Makes myItems match theirItems: a null source clears the list, and a change is
			// recorded only if the list had entries.
			if (theirItems == null)
			{
				// clear-out my list if the other list was set to null
				if (myItems.Count > 0)
				{
					MarkChanged(propName);
					myItems.Clear();
				}
			}
			else
			{
				// remove items from my list that aren't in the other list
				IList<T> remove = new List<T>();
				// Items are matched with Equals through Contains; every item absent from theirs is
				// collected first and removed afterwards.
				foreach (var item in myItems)
				{
					if (!theirItems.Contains(item))
					{
						remove.Add(item);
					}
				}
				foreach (var item in remove)
				{
					myItems.Remove(item);
				}
				if (remove.Count > 0)
				{
					MarkChanged(propName);
				}

				// copy items from the other list which aren't in mine
				foreach (var item in theirItems)
				{
					// A matching item takes the other item's values through Assign, applied to
					// every equal entry in my list; an item without a match is appended at the end
					// through Add.
					var mine = myItems.Contains(item);
					if (mine)
					{
						// update the one's we've got, no matter what
						foreach (var ex in myItems)
						{
							if (ex.Equals(item))
							{
								ex.Assign(item);
							}
						}
					}
					else if (!mine)
					{
						// add the ones we don't have
						Add(myItems.Count, item, myItems, propName);
					}
				}
			}
		}
	}
}
