using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;
using static global::Logging;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents a collection of <see cref="Content"/> that are played together in the specified order.
	/// </summary>
	/// <remarks>
	/// <para style="font-weight:bold;">Versioning and change history</para>
	/// <para>
	/// This object currently has no versioned attributes. It did once support the version
	/// historically identifable by <see cref="DataModelVersion"/> as 1.17.4, but that support
	/// was removed in subsequent versions.
	/// </para>
	/// </remarks>
	[Serializable()]
	[XmlInclude(typeof(SignageMenu))]
	public class Playlist : ExternallyReferencedLevel, ICompanyItem
	{
		private Guid? _companyId;
		private bool _enabled = true;
		private PlaylistBehavior _behavior;
		private const string NameTemplate = "Playlist";
		private SerializationFlags _serializationFlags = SerializationFlags.LoadWithApps;

		public Playlist() : base(NameTemplate)
		{
		}

		public virtual void Initialize(string nameTemplate = NameTemplate)
		{
			if (nameTemplate == null)
			{
				// A null template falls back to the default name.
				nameTemplate = NameTemplate;
			}
			Name = nameTemplate;
		}

		/// <summary>
		/// Gets or sets if a Playlist is enabled.
		/// </summary>
		/// <remarks>
		/// By default, a Playlist is enabled (<code>true</code>).
		/// </remarks>
		[ExternalProperty("property_enabled")]
		public virtual bool Enabled
		{
			get { return _enabled; }
			set { ProcessChange(ref _enabled, value, "Enabled"); }
		}

		/// <summary>
		/// Gets or sets the behavior of a Playlist relative to the parent Location.
		/// </summary>
		[ExternalProperty("property_playlistBehavior")]
		[XmlIgnore()]
		public virtual PlaylistBehavior Behavior
		{
			get { return _behavior; }
			set
			{
				ProcessChange(ref _behavior, value, "Behavior");
			}
		}

		[XmlElement(ElementName = "Behavior")]
		public string BehaviorString
		{
			get { return Behavior.ToString(); }
			// An unrecognized or null name leaves Behavior unchanged rather than failing
			// deserialization; the match is case-sensitive.
			set
			{
				// Does nothing when there isn't a match.
				try
				{
				 	PlaylistBehavior playlistBehavior;
					if (Enum.TryParse(value, false, out playlistBehavior))
				 	{
				 		Behavior = playlistBehavior;
				 	}
				}
				catch (Exception)
				{
				}
				
			}
		}

		[XmlIgnore()]
		private string HumanReadableBehavior
		{
			get
			{
				return Behavior.ToString();
			}
			set
			{
				// Assigns the field directly, bypassing ProcessChange; Enum.Parse throws on
				// unknown names.
				_behavior = (PlaylistBehavior) Enum.Parse(typeof (PlaylistBehavior), value);
			}
		}

		/// <summary>
		/// Gets the <see cref="Machine"/> in which this Playlist is an ancestor.
		/// </summary>
		/// <returns>
		/// The <see cref="Machine"/> in which this Playlist is an ancestor or
		/// <code>null</code> if such an ancestor doesn't exist.
		/// </returns>
		/// <remarks>
		/// This property returns <see cref="ILevel.Parent"/> when it is a <see cref="Machine"/>;
		/// otherwise, it returns <code>null</code>.
		/// </remarks>
		[XmlIgnore()]
		public virtual Machine Machine
		{
			get { return Parent as Machine; }
		}

		/// <summary>
		/// Gets or sets the <see cref="Location"/> which is the parent of this Playlist.
		/// </summary>
		/// <value>
		/// A <see cref="Location"/> or <code>null</code>.
		/// </value>
		/// <remarks>
		/// <para>
		/// This property returns <see cref="ILevel.Parent"/> when it is a <see cref="Location"/>;
		/// otherwise, it returns <code>null</code>.
		/// </para>
		/// <para>
		/// When the <see cref="Location"/> property is set, the
		/// value of this Playlist's <see cref="ILevel.Parent"/> is set to that value.
		/// </para>
		/// </remarks>
		[XmlIgnore()]
		public virtual Location Location
		{
			get { return Parent as Location; }
			set { Parent = value; }
		}

		#region Scheduled Items

		/// <summary>
		/// Validates that a <see cref="ScheduledContent"/> is allowed in or by <see cref="Playlist"/>
		/// instances.
		/// </summary>
		/// <param name="value">
		/// The <see cref="ScheduledContent"/> to validate or <code>null</code>; if
		/// <code>null</code>, no validation is performed.
		/// </param>
		/// <exception cref="ArgumentException">
		/// <paramref name="value"/> is of an invalid type for a <see cref="Playlist"/>;
		/// a message message more specifically describes the issue.
		/// </exception>
		public static void AssertValidScheduledItemOrNull(ScheduledContent value)
		{
			if (value != null)
			{
				AssertValidScheduledItem(value);
			}
		}

		/// <summary>
		/// Validates that a <see cref="ScheduledContent"/> is allowed in or by <see cref="Playlist"/>
		/// instances.
		/// </summary>
		/// <param name="value">The <see cref="ScheduledContent"/> to validate.</param>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is <code>null</code>.</exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="value"/> is of an invalid type for a <see cref="Playlist"/>;
		/// a message message more specifically describes the issue.
		/// </exception>
		public static void AssertValidScheduledItem(ScheduledContent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (!(value is ScheduledFormatTemplate)
				&& !(value is ScheduledSignApp))
			{
				throw new ArgumentException(
					"Type " + value.GetType() + " is not allowed as a scheduled item for a playlist.");
			}
		}

		public virtual void IterateScheduledContent(LevelIterator<ScheduledContent> iterator)
		{
			if (iterator != null)
			{
				foreach (var schedContent in ScheduledItems)
				{
					schedContent.IterateScheduledContents(iterator);
				}
			}
		}

		[XmlIgnore()]
		public override IList<ILevel> Nodes
		{
			// A read-only snapshot: scheduled items first, then subscriptions; changes made
			// through it are rejected and later adds are not reflected.
			get { return ScheduledItems.Cast<ILevel>().Concat(Subscriptions).ToList().AsReadOnly(); }
		}

		[XmlIgnore()]
		public virtual IEnumerable<ScheduledFormatTemplate> ScheduledFormatTemplates
		{
			get { return _scheduledItems.OfType<ScheduledFormatTemplate>(); }
		}

		[XmlIgnore()]
		public virtual IEnumerable<ScheduledSignApp> ScheduledApps
		{
			get { return _scheduledItems.OfType<ScheduledSignApp>(); }
		}

		[XmlIgnore()]
		public virtual IEnumerable<ScheduledContent> ScheduledItems
		{
			get { return _scheduledItems; }
			protected internal set { ReplaceMineWithTheirs(_scheduledItems, value); }
		}

		public virtual void SetScheduledItems(IEnumerable<ScheduledContent> value)
		{
			ScheduledItems = value;
		}

		protected IList<ScheduledContent> _scheduledItems = new List<ScheduledContent>();

		#endregion

		#region Subscriptions

		[XmlArray("Subscriptions")]
		public virtual Subscription[] SerializableSubscriptions
		{
			get { return (new List<Subscription>(Subscriptions)).ToArray(); }
			set { Subscriptions = new List<Subscription>(value); }
		}

		[XmlIgnore()]
		public virtual IEnumerable<Subscription> Subscriptions
		{
			get { return _subscriptions; }
			protected internal set { ReplaceMineWithTheirs(_subscriptions, value); }
		}

		protected IList<Subscription> _subscriptions = new List<Subscription>();

		#endregion

		/// <inheritdoc />
		public override void AddChildLevel(ILevel child, Guid nextSiblingId)
		{
			var scheduledItem = child as ScheduledContent;
			// Only templates and apps are scheduled items; any other ScheduledContent falls
			// through and, not being a Subscription, is ignored.
			if (scheduledItem is ScheduledFormatTemplate || scheduledItem is ScheduledSignApp)
			{
				var idx = IndexOfId(nextSiblingId, _scheduledItems);
				AddScheduledItem(idx, scheduledItem);
				return;
			}
			var subscription = child as Subscription;
			if (subscription != null)
			{
				var idx = IndexOfId(nextSiblingId, _subscriptions);
				AddSubscription(idx, subscription);
			}
		}

		/// <inheritdoc />
		public override void AddChildLevel(ILevel child, int index)
		{
			var scheduledItem = child as ScheduledContent;
			if (scheduledItem is ScheduledFormatTemplate || scheduledItem is ScheduledSignApp)
			{
				AddScheduledItem(index, scheduledItem);
				return;
			}
			var subscription = child as Subscription;
			if (subscription != null)
			{
				AddSubscription(index, subscription);
			}
		}

		/// <inheritdoc />
		public override void DeleteChildLevel(ILevel child)
		{
			var scheduledItem = child as ScheduledContent;
			if (scheduledItem is ScheduledFormatTemplate || scheduledItem is ScheduledSignApp)
			{
				DeleteScheduledItem(scheduledItem);
				return;
			}
			var subscription = child as Subscription;
			if (subscription != null)
			{
				DeleteSubscription(subscription);
			}
		}

		/// <inheritdoc />
		public override void ReplaceChildLevel(ILevel child)
		{
			var scheduledItem = child as ScheduledContent;
			if (scheduledItem is ScheduledFormatTemplate || scheduledItem is ScheduledSignApp)
			{
				Replace(scheduledItem, _scheduledItems, "Scheduled items");
				return;
			}
			var subscription = child as Subscription;
			if (subscription != null)
			{
				Replace(subscription, _subscriptions, "Subscriptions");
			}
		}

		/// <summary>
		/// Adds a new scheduled item at the end of the current scheduled items.
		/// </summary>
		/// <param name="schItem">New scheduled item to add.</param>
		public virtual void AddScheduledItem(ScheduledContent schItem)
		{
			AssertValidScheduledItem(schItem);
			AddScheduledItem(_scheduledItems.Count, schItem);
		}

		/// <summary>
		/// Add a new scheduled item in a specified location in the currently Scheduled items.
		/// </summary>
		/// <param name="index">Specified index.</param>
		/// <param name="schItem">New scheduled item to add.</param>
		public virtual void AddScheduledItem(int index, ScheduledContent schItem)
		{
			// Throws ArgumentNullException for null and ArgumentException for any type other than
			// a template or app.
			AssertValidScheduledItem(schItem);
			Add(index, schItem, _scheduledItems, "Scheduled items");
			FixParentRefsOfKids(this);
		}

		/// <summary>
		/// Add a new scheduled template at the end of the current scheduled items.
		/// </summary>
		/// <param name="template">New template to add.</param>
		public virtual void AddScheduledTemplate(ScheduledFormatTemplate template)
		{
			AddScheduledTemplate(_scheduledItems.Count, template);
		}

		/// <summary>
		/// Add a new scheduled template at a specified location within the current scheduled items.
		/// </summary>
		/// <param name="index">Specified index.</param>
		/// <param name="template">The format template to add.</param>
		public virtual void AddScheduledTemplate(int index, ScheduledFormatTemplate template)
		{
			// Unlike AddScheduledItem, this skips AssertValidScheduledItem.
			Add(index, template, _scheduledItems, "Scheduled items");
			FixParentRefsOfKids(this);
		}

		/// <summary>
		/// Adds a new scheduled app at the end of the current scheduled items.
		/// </summary>
		/// <param name="schApp">New scheduled app to add.</param>
		public virtual void AddScheduledApp(ScheduledSignApp schApp)
		{
			AddScheduledApp(_scheduledItems.Count, schApp);
		}

		/// <summary>
		/// Adds a new scheduled app at a specified location within the current scheduled items.
		/// </summary>
		/// <param name="index">Specified index.</param>
		/// <param name="schApp">New scheduled app to add.</param>
		public virtual void AddScheduledApp(int index, ScheduledSignApp schApp)
		{
			Add(index, schApp, _scheduledItems, "Scheduled items");
			FixParentRefsOfKids(this);
		}

		public virtual int IndexOfScheduledItem(ScheduledContent schItem)
		{
			return _scheduledItems.IndexOf(schItem);
		}

		/// <summary>
		/// Adds a new subscription at the end of the current subscriptions.
		/// </summary>
		/// <param name="subscription">New subscription to add.</param>
		public virtual void AddSubscription(Subscription subscription)
		{
			AddSubscription(_subscriptions.Count, subscription);
		}

		/// <summary>
		/// Adds a new subscription at a specified location within the current subscriptions.
		/// </summary>
		/// <param name="index">Specified index.</param>
		/// <param name="subscription">New subscription to add.</param>
		public virtual void AddSubscription(int index, Subscription subscription)
		{
			Add(index, subscription, _subscriptions, "Subscriptions");
			// Subscriptions fix parent references starting from the parent when there is one,
			// unlike scheduled items, which start from this playlist.
			ILevel root = Parent ?? this;
			FixParentRefsOfKids(root);
		}

		public static Playlist Assemble(Channel channel)
		{
			// Works on a clone so that replacing ScheduledItems below never alters the channel's
			// stored playlist.
			var playlist = (Playlist) channel.Playlist.Clone();

			// Execute Scheduled Playlists (before/after child itme)
			var items = playlist.ScheduledItems.ToList();
			// Evaluated once, before any inherited items are gathered, so EmptyPlayerOnly sees
			// only the player's own items; e.g. with zero own items, every EmptyPlayerOnly
			// playlist from every parent location is added to itemsBefore.
			var playerHasItems = items.Any();
			var itemsBefore = new List<ScheduledContent>();
			var itemsAfter = new List<ScheduledContent>();
			// Walks every parent location and merges each enabled playlist around the player's own
			// items; the result is itemsBefore, then items, then itemsAfter. Inherited items are
			// cloned so the merged playlist never shares children with the location playlists.
			channel.IterateParentLocations((Location loc, out bool keepGoing) =>
			{
				// For behavior EmptyPlayer, keep in mind that playerHasItems is evaluated before the playlists "before or after" are added
				// For this reason it is recommended to avoid using empty players and instead, use a template default player and a regular "before or after."
				foreach (var pl in loc.Playlists)
				{
					if (pl.Enabled)
					{
						switch (pl.Behavior)
						{
							case PlaylistBehavior.BeforePlayer:
								itemsBefore.AddRange(CloneItems(pl.ScheduledItems));
								break;
							case PlaylistBehavior.AfterPlayer:
								itemsAfter.AddRange(CloneItems(pl.ScheduledItems));
								break;
							case PlaylistBehavior.EmptyPlayerOnly:
								if (!playerHasItems)
								{
									itemsBefore.AddRange(CloneItems(pl.ScheduledItems));
								}
								break;
							// Clears the player's own items, but items already gathered in
							// itemsBefore and itemsAfter by earlier playlists are kept, and the
							// override items are appended after them.
							case PlaylistBehavior.OverridePlayer:
							    items.Clear();
								itemsAfter.AddRange(CloneItems(pl.ScheduledItems));
								break;
							// Any behavior value not listed above aborts the whole assembly with
							// an InvalidOperationException.
							default:
								throw new InvalidOperationException("Unknown playlist behavior: " + pl.Behavior);
						}
					}
				}
				keepGoing = true;
			});

			// Replaces the clone's items in one call; ordering is before, own, after.
			playlist.ScheduledItems = itemsBefore.Concat(items).Concat(itemsAfter);
			return playlist;
		}

		public static ScheduledFormatTemplate CreateScheduledTemplate(FormatTemplate template, ILevel parent)
		{
			var schedTemplate = new ScheduledFormatTemplate
			{
				Content = template,
				Parent = parent,
			};

			// suggested schedule?
			if (template.SuggestedRecurrence != null)
			{
				// copy
				var recur = CopyLevel(template.SuggestedRecurrence);
				schedTemplate.AddRecurrence(recur);
			}

			return schedTemplate;
		}

		private static IEnumerable<ScheduledContent> CloneItems(IEnumerable<ScheduledContent> items)
		{
			// Enumerates items twice, once to size the list and once to clone.
			var clones = new List<ScheduledContent>(items.Count());
			foreach (var schedContent in items)
			{
				clones.Add((ScheduledContent)schedContent.Clone());
			}
			return clones;
		}

		public class ReaderIdSearchResult
		{
			public readonly ScheduledFormatTemplate ScheduledTemplate;

			private readonly List<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>> _regionAndContents =
				new List<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>>();

			internal ReaderIdSearchResult(ScheduledFormatTemplate scheduledTemplate)
			{
				if (scheduledTemplate == null)
				{
					throw new ArgumentNullException("scheduledTemplate");
				}

				ScheduledTemplate = scheduledTemplate;
			}

			public IEnumerable<Tuple<ScheduledFormatTemplateRegion, ScheduledContent>> RegionAndContents
			{
				get { return _regionAndContents; }
			}

			internal void Add(ScheduledFormatTemplateRegion region, ScheduledContent content)
			{
				_regionAndContents.Add(Tuple.Create(region, content));
			}
		}

		public virtual IEnumerable<ScheduledContent> FindExpiredScheduledContent(DateTime expireDate)
		{
			var descendentScheduledContents = new List<ScheduledContent>();
			IterateScheduledContent((ScheduledContent sc, out bool keepGoing) =>
			{
				keepGoing = true;
				descendentScheduledContents.Add(sc);
			});

			var referencedAddresses = new HashSet<Guid>();
			var containanceSupressed = false;
			foreach (var scheduledContent in descendentScheduledContents)
			{
				var clickBehaviors = new List<InteractiveClickBehavior>();
				if (!containanceSupressed)
				{
					foreach (var interactiveClickBehavior in clickBehaviors)
					{
						AddReferencesForBehavior(referencedAddresses, interactiveClickBehavior);
					}
				}
			}

			var scheduledContents = new List<ScheduledContent>();
			var expiredScheduledContent = new List<ScheduledContent>();
			if (!containanceSupressed)
			{
				foreach (var schItem in ScheduledItems)
				{
					schItem.AddExpiredScheduledContent(expireDate, scheduledContents);
				}
				// NOTE: to avoid modifying playlist contents silently, this method does not remove the expired content.
				expiredScheduledContent = scheduledContents.Where(s => !referencedAddresses.Contains(s.ContentUniqueId)).ToList();
			}

			return expiredScheduledContent;
		}

		static void AddReferencesForBehavior(ISet<Guid> referencedAddresses, InteractiveClickBehavior behavior)
		{
		}

		private bool IsReaderIdMatch(string readerId, Content content)
		{
			return IsReaderIdMatch(readerId, content.BarCodes, content.IsBarCodeRegularExpression);
		}

		public static bool IsReaderIdMatch(string readerId, IEnumerable<string> barCodes, bool isRegularExpression)
		{
			if (!isRegularExpression)
			{
				// Plain barcodes must equal readerId exactly.
				return barCodes.Contains(readerId);
			}

			// Regex patterns are unanchored, so a pattern matches if it occurs anywhere in
			// readerId.
			return barCodes.Any(pattern => Regex.IsMatch(readerId, pattern));
		}



		/// <summary>
		/// Finds the <see cref="ScheduledFormatTemplate"/> and <see cref="ScheduledContent"/>
		/// having a decendent <see cref="ScheduledContent"/> whose <see cref="ScheduledContent.Content"/>
		/// property is a <see cref="Content"/> having a <see cref="Content.IsBarCodeRegularExpression"/>
		/// that is <code>false</code> and its <see cref="Content.BarCodes" /> containing
		/// <paramref name="readerId"/> or is a <see cref="Content"/> having a
		/// <see cref="Content.IsBarCodeRegularExpression"/> equal to
		/// <code>true</code> and its <see cref="Content.BarCodes" /> are patterns that match
		/// <paramref name="readerId"/>.
		/// </summary>
		/// <param name="readerId">The identifier provided by an external source such as barcode reader or text message.</param>
		/// <returns>
		/// A <see cref="ReaderIdSearchResult"/> containing the <see cref="ScheduledFormatTemplate"/>
		/// and <see cref="ScheduledContent"/> whose descendents were found to be a match for the
		/// given <paramref name="readerId"/>. If both a bar codes collection and a regular
		/// expression match the given <paramref name="readerId"/>, the <see cref="ReaderIdSearchResult"/>
		/// would contain results describing both matches.
		/// </returns>
		public virtual ReaderIdSearchResult FindContentsByReaderId(string readerId)
		{
			ReaderIdSearchResult result = null;
			foreach (var schTemplate in ScheduledFormatTemplates)
			{
				foreach (var schContent in schTemplate.ScheduledContents)
				{
					var schRegion = (ScheduledFormatTemplateRegion) schContent;
					// Stops scanning a region at its first match, but still scans the template's
					// other regions, so one result can hold a match per region.
					schRegion.IterateScheduledContents((ScheduledContent schContent_, out bool keepGoing_) =>
					{
						keepGoing_ = true;
						var content = schContent_.Content;

						// Verify the ScheduleContent has a Content object
						if (content == null)
						{
							Logger.Warn("FindContentsByReaderId: Scheduled content \"" + schContent_ + "\" does not have an associated content item.");
							return;
						}

						// Match barcode(s) against content
						if (IsReaderIdMatch(readerId, content))
						{
							if (result == null)
							{
								result = new ReaderIdSearchResult(schTemplate);
							}
							result.Add(schRegion, schContent_);
							keepGoing_ = false;
						}
					});
				}
				// Found match of barcode(s) against content; don't continue iterating scheduled templates
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		public virtual bool ContainsContent(Content content)
		{
			var result = false;
			IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
			{
				// Stops iterating after the first item whose ContentUniqueId equals
				// content.UniqueId.
				result |= scheduledContent.ContentUniqueId == content.UniqueId;
				keepGoing = !result;
			});
			return result;
		}

		public virtual void ContentIdsForAllScheduledContents(ISet<Guid> foundIds)
		{
			IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
			{
				foundIds.Add(scheduledContent.ContentUniqueId);
				keepGoing = true;
			});
		}

		/// <summary>
		/// Deletes a scheduled content object in a schedule item.
		/// </summary>
		/// <param name="schedContent">Scheduled content object to delete.</param>
		public virtual void DeleteScheduledContent(ScheduledContent schedContent)
		{
			var schItemList = ScheduledItems;
			// Each scheduled item removes schedContent from its own descendants.
			if (schItemList == null)
			{
				return;
			}
			foreach (var schItem in schItemList)
			{
				schItem.DeleteContent(schedContent);
			}
		}

		/// <summary>
		/// Deletes a schedule item from the currently scheduled items list.
		/// </summary>
		/// <param name="schItem">Specified schedule item to delete.</param>
		public virtual void DeleteScheduledItem(ScheduledContent schItem)
		{
			Delete(schItem, _scheduledItems, "Scheduled items");
		}

		public virtual void DeleteSubscription(Subscription subscription)
		{
			Delete(subscription, _subscriptions, "Subscriptions");
		}

		[XmlArray("ScheduledItems")]
		public virtual ScheduledContent[] SerializableScheduledItems
		{
			get { return (new List<ScheduledContent>(ScheduledItems)).ToArray(); }
			set { ScheduledItems = new List<ScheduledContent>(value); }
		}

		[XmlArray("ScheduledFormatTemplates")]
		public virtual ScheduledFormatTemplate[] SerializableScheduledFormatTemplates
		{
			get { return (new List<ScheduledFormatTemplate>(ScheduledFormatTemplates)).ToArray(); }
			// The templates are also among the scheduled items, so only those not already there
			// (by UniqueId) are added; apps and items read before are kept.
			set { ScheduledItems = ScheduledItems.Concat(value.Where(t => ScheduledItems.All(item => item.UniqueId != t.UniqueId))).ToList(); }
		}


		[XmlIgnore()]
		public virtual SerializationFlags SerializationFlags
		{
			get
			{
				// When a top location exists, its flags take precedence over this playlist's own
				// stored flags.
				var top = FindTopLocation();
				var serflags = _serializationFlags;
				if (top != null)
				{
					serflags = top.SerializationFlags;
				}
				return serflags;
			}
			// Stores the value locally and also pushes it to the top location, so every playlist
			// under that location reads the same flags.
			set
			{
				_serializationFlags = value;
				var parentLocation = FindTopLocation();
				if (parentLocation != null)
					parentLocation.SerializationFlags = value;
			}
		}

		private Location FindTopLocation()
		{
			// Null when no ancestor is a Location.
			Location item = null;
			// Keeps overwriting item while climbing, so the result is the outermost Location in
			// the parent chain; a non-Location ancestor above it sets item to null, so the
			// outermost ancestor must be a Location for one to be found.
			for (var parent = Parent; parent != null; parent = parent.Parent)
			{
				item = parent as Location;
			}
			return item;
		}

		[XmlIgnore()]
		public virtual bool SerializableScheduledFormatTemplatesSpecified
		{
			// The format templates array is omitted when either DoNotLoadWithFormats or
			// HasBSAsFiles is set.
			get { return !((SerializationFlags & SerializationFlags.DoNotLoadWithFormats) == SerializationFlags.DoNotLoadWithFormats)
					&& !((SerializationFlags & SerializationFlags.HasBSAsFiles) == SerializationFlags.HasBSAsFiles); }
		}

		[XmlIgnore()]
		public virtual bool SerializableScheduledItemsSpecified
		{
			get
			{
				var top = FindTopLocation();
				// Defaults to LoadWithApps when there is no top location, independently of
				// _serializationFlags; ScheduledItems are written unless DoNotLoadWithPlaylists is
				// set, and only if LoadWithApps or HasBSAsFiles is present.
				var serflags = SerializationFlags.LoadWithApps;
				if (top != null)
				{
					serflags = top.SerializationFlags;
				}
				return !((serflags & SerializationFlags.DoNotLoadWithPlaylists) == SerializationFlags.DoNotLoadWithPlaylists)
						&& (((serflags & SerializationFlags.LoadWithApps) == SerializationFlags.LoadWithApps) ||
							((serflags & SerializationFlags.HasBSAsFiles) == SerializationFlags.HasBSAsFiles));
			}
		}

		public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
		{
			base.UpdateReferences(data, clearDirty);
			foreach (var schedItem in ScheduledItems)
			{
				schedItem.UpdateReferences(data, clearDirty);
			}
			foreach (var subscription in Subscriptions)
			{
				subscription.UpdateReferences(data, clearDirty);
			}
		}

		public virtual ScheduledContent FindScheduledContent(Guid id)
		{
			ScheduledContent result = null;
			IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
			{
				if (scheduledContent.UniqueId == id)
				{
					result = scheduledContent;
					keepGoing = false;
				}
				else
				{
					keepGoing = true;
				}
			});
			return result;
		}

		/// <summary>
		/// Moves the given schedule item in the currently schedule items to a specified location.
		/// </summary>
		/// <param name="index">Specified location to be moved.</param>
		/// <param name="item">Specified schedule item to move.</param>
		public virtual bool MoveScheduledItem(int index, ScheduledContent item)
		{
			// Returns the result of Move for the given index and item.
			return Move(index, item, _scheduledItems, "Scheduled items");
		}

		public virtual bool MoveSubscription(int index, Subscription subscription)
		{
			return Move(index, subscription, _subscriptions, "Subscriptions");
		}

		public virtual void ResolveFromVariables(IPlayerContext context)
		{
			foreach (var schedContent in ScheduledItems)
			{
				schedContent.ResolveFromVariables(context);
			}
		}

		public override void Assign(object source)
		{
			// Self-assignment returns early.
			if (this == source)
			{
				return;
			}
			base.Assign(source);
			var playList = (Playlist)source;
			CompanyId = playList.CompanyId;
			Behavior = playList.Behavior;
			Enabled = playList.Enabled;
			// When cloning, children are deep-copied so the two playlists do not share items;
			// otherwise both reference the same instances.
			ScheduledItems = Cloning ? CloneEnumerable(playList.ScheduledItems) : playList.ScheduledItems;
			Subscriptions = Cloning ? CloneEnumerable(playList.Subscriptions) : playList.Subscriptions;
		}


		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var deps = new List<ILevel>(base.DependentPersistentItems);
				deps.AddRange(ScheduledItems);
				deps.AddRange(Subscriptions);
				return deps;
			}
		}

		/// <summary>
		/// Remove the scheduled format template.
		/// </summary>
		/// <param name="template"> the format template to remove.</param>
		public void RemoveTemplate(ScheduledFormatTemplate template)
		{
			// Remove does not call ProcessChange or fix parent references.
			if (_scheduledItems.Any())
				_scheduledItems.Remove(template);
		}

		#region Implementation of ICompanyItem

		[XmlIgnore()]
		public virtual Guid? CompanyId
		{
			get
			{
				return _companyId;
			}
			set
			{
				_companyId = value;
				// Propagates the company id to every scheduled item and subscription that is an
				// ICompanyItem.
				foreach (var node in Nodes)
				{
					var companyItem = node as ICompanyItem;
					if (companyItem != null)
						companyItem.CompanyId = value;
				}
			}
		}

		[XmlIgnore()]
		public virtual bool IsCompanyItem
		{
			get { return true; }
			set { }
		}

		#endregion

	}
}
