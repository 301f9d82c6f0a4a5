/*
 * Describes a text item: inline text or a text URL, a markup flag, a background URL and an
 * optional TextFormat, with every setter routed through ProcessChange under a display label. The
 * two URLs and the format are added to the Urls collection and to the dependent persistent items.
 * Assign either shares them with the source or clones them, depending on Cloning.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class TextContent : Content
	{
		private string _text = string.Empty;
		[ExternalPropertyAttribute("property_text", false, false, 100, "text", false)]
		public virtual string Text
		{
			get { return _text; }
			set
			{
				// Null is turned into an empty string before the change is processed, so Text does
				// not read back as null.
				string proposed = string.IsNullOrEmpty(value) ? string.Empty : value;
				this.ProcessChange(ref _text, proposed, "Text");
			}
		}
		
		private bool _isMarkup = false;
		[ExternalPropertyAttribute("property_isMarkup", false, false, 120, "text", false)]
		public virtual bool IsMarkup
		{
			get { return _isMarkup; }
			set
			{
				this.ProcessChange(ref _isMarkup, value, "Is markup");
			}
		}
		
		private DynamicUrl _backgroundUrl = new DynamicUrl(DeploymentBehavior.CopySource);
		[ExternalPropertyAttribute("property_backgroundLocation")]
		public virtual DynamicUrl BackgroundUrl {
			get { return _backgroundUrl; }
			set {
				this.ProcessChange(ref _backgroundUrl, value, "Background", BaseLevel.Changed);
			}
		}

		DynamicUrl _textUrl = new DynamicUrl(DeploymentBehavior.CopySource);
		[ExternalPropertyAttribute("property_textLocation", false, false, 110, "text", false)]
		public virtual DynamicUrl TextUrl
		{
			get { return _textUrl; }
			set { this.ProcessChange(ref _textUrl, value, "Text URL", BaseLevel.Changed); }
		}
		
		/// <summary>
		/// Overridden only to attach the external property attribute and XmlIgnore; the value
		/// itself is kept by the base class.
		/// </summary>
		[ExternalPropertyAttribute("property_updateInterval", false, false, 120, "text", false)]
		[XmlIgnore]
		public override TimeSpan UpdateInterval
		{
			get
			{
				return base.UpdateInterval;
			}
			set
			{
				base.UpdateInterval = value;
			}
		}

		private TextFormat _textFormat;
		public virtual TextFormat TextFormat {
			get { return _textFormat; }
			set
			{
				this.ProcessChange(ref _textFormat, value, "Format");
			}
		}


		/// <summary>
		/// Hides the inherited DynamicUrl from XML serialization; reads and writes still go to the
		/// base property.
		/// </summary>
		[XmlIgnore]
		public override DynamicUrl DynamicUrl
		{
			get { return base.DynamicUrl; }
			set { base.DynamicUrl = value; }
		}

		/// <summary>
		/// Appends the background and text URLs, when set, to whatever collection the base returns.
		/// </summary>
		public override ICollection<DynamicUrl> Urls {
			get {
				ICollection<DynamicUrl> col = base.Urls;
				if(BackgroundUrl != null)
					col.Add(BackgroundUrl);
				if(TextUrl != null)
					col.Add(TextUrl);
				return col;
			}
		}

		public override void ResolveFromVariables(IPlayerContext context)
		{
			base.ResolveFromVariables(context);

			// A null format is skipped, so only the base content resolves when no format is set.
			if(TextFormat != null)
				TextFormat.ResolveFromVariables(context);
		}

		public override void Assign (object source)
		{
			// Self-assignment returns early, before base.Assign runs.
			if(this == source)
				return;

			base.Assign (source);

			TextContent source_t = (TextContent) source;

			IsMarkup = source_t.IsMarkup;
			Text = source_t.Text;
			// With Cloning set, the format and both URLs are cloned so the copy does not share
			// them with the source; otherwise the same objects are referenced by both.
			TextFormat = Cloning ? this.Clone(source_t.TextFormat) : source_t.TextFormat;
			BackgroundUrl = Cloning ? this.Clone(source_t.BackgroundUrl) : source_t.BackgroundUrl;
			TextUrl = Cloning ? this.Clone(source_t.TextUrl) : source_t.TextUrl;
		}

		protected override IList<ILevel> DependentPersistentItems {
			get {
				// Starts from a new copy of the base list, then adds the format and URLs that are
				// not null.
				List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);
				if (TextFormat != null)
					result.Add(TextFormat);
				if (BackgroundUrl != null)
					result.Add(BackgroundUrl);
				if (TextUrl != null)
					result.Add(TextUrl);
				return result;
			}
		}
	}
}
