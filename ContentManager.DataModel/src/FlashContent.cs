using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents an Flash Swf file.
	/// </summary>
#if EXTERNAL_PROPERTIES
  [ExternalProperty(DictionaryKeyPropertyName = "property_flashContent")]
#endif
	public class FlashContent : VideoContent
	{
		private bool _useAlternatePlayer;
		private ContentEndCheckMethod _endCheckMethod = ContentEndCheckMethod.FileInfo;

	  public enum ContentEndCheckMethod
	  {
	    FileInfo,
	    FSCommand,
      Timer
	  }

    private bool _isTransparent;

		/// <summary>
		/// Initialize a new instance of <c>FlashContent</c>.
		/// </summary>
		public FlashContent()
		{
			DynamicUrl = new DynamicUrl(DeploymentBehavior.CopySource);
		}

    /// <summary>
    /// Gets or sets how long to delay after end of movie before ending content.
    /// </summary>
    [ExternalProperty("property_duration", false, false, 100, "duration", false)]
    [XmlIgnore]
    public override TimeSpan Duration 
    {
      get { return base.Duration; }
      set
      {
        base.Duration = value;

        TimeSpan zeroDuration = TimeSpan.Zero;
        if (zeroDuration.Equals(value))
        {
          // if the duration is zero, we must determine the content end from the file info
          if (ContentEndCheckMethod.Timer.Equals(EndCheckMethod))
            EndCheckMethod = ContentEndCheckMethod.FileInfo;
        }
        else
        {
          // If the duration is NOT zero, we must determine content end from the timer.
          EndCheckMethod = ContentEndCheckMethod.Timer;
        }
      }
    }

    #region Content Override

    /// <summary>
    /// Gets or sets the navigation mode to be used.
    /// </summary>
    /// <value>The navigation mode.</value>
    public override PlayerPanelType NavigationMode 
    {
      get { return base.NavigationMode; }
      set { base.NavigationMode = value; }      
    }
    #endregion 

    /// <summary>
    /// In order to determine whether to use the reported duration or a timer for ending the content.
    /// </summary>
    [ExternalProperty("property_endCheckMethod")]
    public virtual ContentEndCheckMethod EndCheckMethod
    {
      get { return _endCheckMethod; }
      set { ProcessChange(ref _endCheckMethod, value, "End check method"); }
    }

    /// <summary>
		/// Inherited.
		/// </summary>
		/// <param name="source"></param>
		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);
			FlashContent other = (FlashContent) source;
			EndCheckMethod = other.EndCheckMethod;
			UseAlternatePlayer = other.UseAlternatePlayer;
      IsTransparent = other.IsTransparent;
		}
	  
    /// <summary>
    /// Gets or sets whether to search instead for an alternate player.
    /// </summary>
    [ExternalProperty("property_useAlternatePlayer", false, false, 100, "alternatePlayer", false)]
    public virtual bool UseAlternatePlayer
    {
      get { return (_useAlternatePlayer); }
      set { ProcessChange(ref _useAlternatePlayer, value, "Alternate player"); }
    }

    /// <summary>
    /// Gets or sets whether the content is shown with a transparent background.
    /// </summary>
    [ExternalProperty("property_isTransparent", false, false, 100, "alternatePlayer", false)]
    public virtual bool IsTransparent
    {
      get { return _isTransparent; }
      set { ProcessChange(ref _isTransparent, value, "Transparent"); }
    }
  }
}
