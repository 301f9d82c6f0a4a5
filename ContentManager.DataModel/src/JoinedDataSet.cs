/*
 * Event-list content that also carries a Join pairing two data sources. Many inherited properties
 * are overridden only to add XmlIgnore and still delegate to the base, so their values stay
 * readable but are left out of XML. The Join joins the dependent persistent items and is copied by
 * Assign, deep-cloned when Cloning is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CommonShared;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Class for handling pairing of SOAP and REST data.
	/// </summary>
	[Serializable]
	public class JoinedDataSet : EventListContent
	{
		#region Private Fields

		/// <summary>
		/// May be null; ToString and DependentPersistentItems both allow for that.
		/// </summary>
		private Join _join;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// The Join information pairing SOAP and REST data, for example by field or barcode.
		/// </summary>
		[ExternalProperty("property_join")]
		public virtual Join Join
		{
			get { return _join; }
			// Assigned directly without ProcessChange, so no change is recorded for this property.
			set { _join = value; }
		}
		#endregion Public Properties

		#region Object Overrides

		/// <inheritdoc/>
		public override string ToString()
		{
			// A path "/items" and a join printing "Inner join: a ; b" give "/items [Inner join: a
			// ; b]"; a null Join concatenates as empty, giving "/items []".
			return DynamicUrl.Path + " [" + Join + "]";
		}
		#endregion Object Overrides

		#region Invalid properties to inherit

		/// <inheritdoc/>
		[XmlIgnore]
		public override int Opacity
		{
			// Behavior matches the base; only the XmlIgnore attribute differs, and the same holds
			// for the overrides below.
			get { return base.Opacity; }
			set { base.Opacity = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override string TransparencyKeyHtml
		{
			get { return base.TransparencyKeyHtml; }
			set { base.TransparencyKeyHtml = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool IsBarCodeRegularExpression
		{
			get { return base.IsBarCodeRegularExpression; }
			set { base.IsBarCodeRegularExpression = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool UseExactDuration
		{
			get { return base.UseExactDuration; }
			set { base.UseExactDuration = value; }
		}

		/// <inheritdoc cref="BaseContent.AdditionalResources" />
		[XmlIgnore]
		public override DynamicUrl[] SerializableAdditionalResources
		{
			get { return base.SerializableAdditionalResources; }
			set { base.SerializableAdditionalResources = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		[Browsable(false)]
		public override long DurationTicks
		{
			get { return base.DurationTicks; }
			set { base.DurationTicks = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override string Description
		{
			get { return base.Description; }
			set { base.Description = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override Guid Advertiser
		{
			get { return base.Advertiser; }
			set { base.Advertiser = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override string[] SerializableBarCodes
		{
			// Returns a fresh array copied from BarCodes, so changes to the array do not reach the
			// content.
			get { return new List<string>(BarCodes).ToArray(); }
			// Replaces BarCodes with a new list copied from the value; a null value makes the List
			// constructor throw ArgumentNullException.
			set { BarCodes = new List<string>(value); }
		}

		/// <inheritdoc cref="EventListContent.Contents" />
		[XmlIgnore]
		public override SerializableDictionary<string, string> SerializableContents
		{
			get { return base.SerializableContents; }
			set { base.SerializableContents = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override MiscUtilityFunctions.SerializingXmlItemHelper Layout
		{
			get { return base.Layout; }
			set { base.Layout = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool ForwardPlayBehaviors
		{
			get { return base.ForwardPlayBehaviors; }
			set { base.ForwardPlayBehaviors = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override Guid DetailContentUniqueId
		{
			get { return base.DetailContentUniqueId; }
			set { base.DetailContentUniqueId = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool IsLogged
		{
			get { return base.IsLogged; }
			set { base.IsLogged = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool UsePageDuration
		{
			get { return base.UsePageDuration; }
			set { base.UsePageDuration = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool PaginateOnHorizontalSwipe
		{
			get { return base.PaginateOnHorizontalSwipe; }
			set { base.PaginateOnHorizontalSwipe = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool PaginateOnVerticalSwipe
		{
			get { return base.PaginateOnVerticalSwipe; }
			set { base.PaginateOnVerticalSwipe = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool IsPaginationContinuous
		{
			get { return base.IsPaginationContinuous; }
			set { base.IsPaginationContinuous = value; }
		}

		/// <inheritdoc/>
		[Browsable(false)]
		[XmlIgnore]
		public override long PageDurationTicks
		{
			get { return base.PageDurationTicks; }
			set { base.PageDurationTicks = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override string PageDurationVariableName
		{
			get { return base.PageDurationVariableName; }
			set { base.PageDurationVariableName = value; }
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override EventListAnimation Animation
		{
			get { return base.Animation; }
			set { base.Animation = value; }
		}

		/// <inheritdoc/>
		public override bool WorkflowStatusSpecified
		{
			// A constant false, whatever state the base would report.
			get { return false; }
		}

		/// <inheritdoc/>
		public override bool IsOriginalItemSpecified
		{
			// A constant true; RelatedItemIdSpecified below is likewise fixed.
			get { return true; }
		}

		/// <inheritdoc/>
		public override bool RelatedItemIdSpecified
		{
			get { return true; }
		}
		#endregion Invalid properties to inherit

		#region Protected Methods

		/// <inheritdoc />
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Copies the base list so that adding the Join does not change the list the base
				// returned.
				var rv = new List<ILevel>(base.DependentPersistentItems);
				// A null Join is left out of the list.
				if (Join != null)
					rv.Add(Join);
				return rv;
			}
		}

		///<inheritdoc />
		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				// Inherited state is copied first, then the Join.
				base.Assign(source);
				// Join is copied from the source as well.
				JoinedDataSet joined = (JoinedDataSet) source;
				// Without Cloning, both objects share one Join instance, so a later change to it
				// shows through both.
				Join = Cloning ? Clone(joined.Join) : joined.Join;
			}
		}

		#endregion Protected Methods
	}
}
