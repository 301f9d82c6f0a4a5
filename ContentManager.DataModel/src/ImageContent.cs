using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Abstract Image Content class from which image and scrolling inherit.
	/// </summary>
	public class ImageContent : Content, IUpdatable
	{
		private string _scrollInstructions;
		private Point _scrollInstructionsLocation = Point.Empty;
		private TextFormat _scrollInstructionsTextFormat = new TextFormat();
		private bool _isHtml;
		private bool _useHtmlBodyWidth;
		private int _htmlBodyWidth;
		/// <summary>
		/// Defaults to FillNonProportionate. The Fit value in the ScaleModeString setter is only
		/// the out-parameter placeholder and is never kept.
		/// </summary>
		private ImageScaleMode _scaleMode = ImageScaleMode.FillNonProportionate;
		private bool _useClipRectangle;
		private Rectangle _clipRectangle = Rectangle.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageContent"/> class.
		/// </summary>
		public ImageContent()
			: base(DeploymentBehavior.CopySource)
		{
		}

		/// <summary>
		/// Gets or sets the interval to update this image.
		/// </summary>
		/// <value>The update interval.</value>
		/// <remarks>
			/// Hide the property from the xml file to keep the current file semantic.  we need to do this so that we don't have to
			/// migrate all the content xml files to have the updateInterval property.
		/// </remarks>
		[XmlIgnore]
		[ExternalProperty( "property_updateInterval" )]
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

		/// <summary>
		/// Gets or sets the scale mode.
		/// </summary>
		/// <value>The scale mode.</value>
		[XmlIgnore]
		[ExternalProperty( "property_scaleMode" )]
		public virtual ImageScaleMode ScaleMode
		{
			get
			{
				return _scaleMode;
			}
			set
			{
				ProcessChange( ref _scaleMode, value, "Scale mode" );
			}
		}

		/// <summary>
		/// Gets or sets the string version of the scale mode.
		/// </summary>
		/// <value>The string version of the scale mode.</value>
		[XmlElement( ElementName = "ScaleMode" )]
		public string ScaleModeString
		{
			get
			{
				return _scaleMode.ToString();
			}
			// Writes the field directly rather than calling ProcessChange, so loading from XML
			// raises no change tracking. An unknown or null name leaves the current mode, and the
			// parse is case-sensitive.
			set
			{
				try
				{
					ImageScaleMode mode = ImageScaleMode.Fit;
					if( Enum.TryParse( value, false, out mode ) )
					{
						_scaleMode = mode;
					}
				}
				catch( Exception )
				{
					// bury the execution, as this will happen only when the definition file
					// doesn't have such element, which is likely with old files.
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether clipping will take place.
		/// </summary>
		/// <value><c>true</c> if clipping will take place; otherwise, <c>false</c>.</value>
		[ExternalProperty( "property_useClipRectangle", false, false, 100, "clipRectangle", false )]
		public virtual bool UseClipRectangle
		{
			get
			{
				return _useClipRectangle;
			}
			set
			{
				ProcessChange( ref _useClipRectangle, value, "Use clip rectangle" );
			}
		}

		/// <summary>
		/// Gets or sets the clip rectangle.
		/// </summary>
		/// <value>The clip rectangle.</value>
		public virtual Rectangle ClipRectangle
		{
			get
			{
				return _clipRectangle;
			}
			set
			{
				ProcessChange( ref _clipRectangle, value, "Clip rectangle", value.RectangleToText() );
			}
		}

		/// <summary>
		/// Gets the clip x.
		/// </summary>
		/// <value>The clip x.</value>
		[XmlIgnore]
		public virtual int ClipX
		{
			get
			{
				return _clipRectangle.X;
			}
		}

		/// <summary>
		/// Gets the clip y.
		/// </summary>
		/// <value>The clip y.</value>
		[XmlIgnore]
		public virtual int ClipY
		{
			get
			{
				return _clipRectangle.Y;
			}
		}

		/// <summary>
		/// Gets the clip width.
		/// </summary>
		/// <value>The clip width.</value>
		[XmlIgnore]
		public virtual int ClipWidth
		{
			get
			{
				return _clipRectangle.Width;
			}
		}

		/// <summary>
		/// Gets the clip height.
		/// </summary>
		/// <value>The clip height.</value>
		[XmlIgnore]
		public virtual int ClipHeight
		{
			get
			{
				return _clipRectangle.Height;
			}
		}

		[XmlIgnore]
		[ExternalProperty( "property_clipRectangle", false, false, 110, "clipRectangle", false )]
		public virtual string SerializableClipRectangle
		{
			get
			{
				return ClipRectangle.RectangleToText( I18n.InvariantCulture );
			}
			set
			{
				// Bypasses ProcessChange like the scale-mode setter. It uses the invariant
				// culture, so text written by the getter reads back the same on any locale.
				_clipRectangle = Forms.RectangleFromText( value, I18n.InvariantCulture );
			}
		}

		/// <summary>
		/// Gets or sets the scroll instructions.
		/// </summary>
		/// <value>The scroll instructions.</value>
		[ExternalProperty( "property_scrollInstructions", true, 110, "scroll" )]
		public virtual string ScrollInstructions
		{
			get
			{
				return _scrollInstructions;
			}
			set
			{
				// Treats null and empty as equal, so moving between them records no change.
				if( String.IsNullOrEmpty(value) && String.IsNullOrEmpty(ScrollInstructions) )
				{
					//changing empty to empty string nothing to do
					return;
				}
				ProcessChange( ref _scrollInstructions, value, "Scroll instructions" );
			}
		}

		/// <summary>
		/// Gets or sets the scroll instructions text format.
		/// </summary>
		/// <value>The scroll instructions text format.</value>
		[ExternalProperty( "property_scrollInstructionsTextFormat", true, 130, "scroll" )]
		public virtual TextFormat ScrollInstructionsTextFormat
		{
			get
			{
				return _scrollInstructionsTextFormat;
			}
			set
			{
				ProcessChange( ref _scrollInstructionsTextFormat, value, "Scroll instructions text format" );
			}
		}

		/// <summary>
		/// Gets or sets the scroll instructions location.
		/// </summary>
		/// <value>The scroll instructions location.</value>
		[ExternalProperty( "property_scrollInstructionsLocation", true, 120, "scroll" )]
		public virtual Point ScrollInstructionsLocation
		{
			get
			{
				return _scrollInstructionsLocation;
			}
			set
			{
				// Like the other setters, this one reports a location change through ProcessChange.
				ProcessChange( ref _scrollInstructionsLocation, value, "Scroll instructions location" );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is HTML.
		/// </summary>
		/// <value><c>true</c> if this instance is HTML; otherwise, <c>false</c>.</value>
		[ExternalProperty( "property_isHtml", true, 100, "html" )]
		public virtual bool IsHtml
		{
			get
			{
				return _isHtml;
			}
			set
			{
				ProcessChange( ref _isHtml, value, "Is HTML" );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [use HTML body width].
		/// </summary>
		/// <value><c>true</c> if [use HTML body width]; otherwise, <c>false</c>.</value>
		[ExternalProperty( "property_useHtmlBodyWidth", true, 110, "html" )]
		public virtual bool UseHtmlBodyWidth
		{
			get
			{
				return _useHtmlBodyWidth;
			}
			set
			{
				ProcessChange( ref _useHtmlBodyWidth, value, "Use HTML body width" );
			}
		}
	
		/// <summary>
		/// Gets or sets the width of the HTML body.
		/// </summary>
		/// <value>The width of the HTML body.</value>
		[ExternalProperty( "property_htmlBodyWidth", true, 120, "html" )]
		public virtual int HtmlBodyWidth
		{
			get
			{
				return _htmlBodyWidth;
			}
			set
			{
				ProcessChange( ref _htmlBodyWidth, value, "HTML body width" );
			}
		}

		#region Content overrides

		/// <summary>
		/// Determines whether the content instance is resolved from file.
		/// </summary>
		/// <returns><c>true</c> if the content is url based; otherwise, <c>false</c>.</returns>
		public override bool IsUrlBased()
		{
			return true;
		}

		/// <summary>
		/// Resolves the player variables.
		/// </summary>
		/// <param name="context">The context in which to find the variables.</param>
		public override void ResolveFromVariables( IPlayerContext context )
		{
			base.ResolveFromVariables( context );
			if ( ScrollInstructionsTextFormat != null )
			{
				ScrollInstructionsTextFormat.ResolveFromVariables( context );
			}
		}

		#endregion

		#region IChangeable implementation

		/// <summary>
		/// Assigns all values from source to this instance.
		/// </summary>
		/// <param name="source">Layout to use as source.</param>
		public override void Assign( object source )
		{
			// Assigning an instance to itself is a no-op. A source that is not an ImageContent
			// throws on the cast after base.Assign has already run.
			if ( this != source )
			{
				base.Assign( source );

				ImageContent src = (ImageContent)source;
				IsHtml = src.IsHtml;
				UseHtmlBodyWidth = src.UseHtmlBodyWidth;
				HtmlBodyWidth = src.HtmlBodyWidth;
				ScaleMode = src.ScaleMode;
				UseClipRectangle = src.UseClipRectangle;
				ClipRectangle = src.ClipRectangle;
				ScrollInstructions = src.ScrollInstructions;
				// When cloning, the text format is copied so the two contents do not share and
				// mutate one instance.
				ScrollInstructionsTextFormat = Cloning ? Clone( src.ScrollInstructionsTextFormat ) : src.ScrollInstructionsTextFormat;
				ScrollInstructionsLocation = src.ScrollInstructionsLocation;
			}
		}

		#endregion

		#region ILevel

		/// <summary>
		/// Gets the items that are dependent on this item and should be persisted at the same time.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Copies the base list before adding the text format, so the base collection is
				// left unchanged.
				List<ILevel> items = new List<ILevel>( base.DependentPersistentItems );
				if ( ScrollInstructionsTextFormat != null )
				{
					items.Add( ScrollInstructionsTextFormat );
				}
				return items;
			}
		}
		#endregion
	}
}
