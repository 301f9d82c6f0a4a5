using ContentManager.DataModel;
using Common.Engine;
using ZalvaTro.Download;
using AlvoNo.LiveData;
using RENRORIX.Contracts;
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework.Graphics;


namespace AlvoNo.Rss
{
	/// <summary>
	/// Feeds a ticker from either live data text (a path or URL) or a syndicated content item;
	/// failures mark the component done.
	/// </summary>
	public class RssTickerShim : RssTickerComponent, IContentShim, IMCPGameComponent
	{
		#region Constants
		protected const string _FontFilenameField = "FontFilenameField";
		#endregion

		#region Fields
		private SyndicatedContent _SyndicatedContent;
		private ShimHelper _ShimHelper;

		protected ContentManager.DataModel.FreeFormItemData _Data;
		protected ComponentCreationData _CreationData;
		#endregion

		#region Constructors

		public RssTickerShim(ComponentCreationData creationdata, ContentManager.DataModel.FreeFormItemData data)
			: base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr,
				creationdata.ParentPanel, "Open_Sans.xnb")
		{
			_CreationData = creationdata;
			_Data = data;

			//create our helper for the simple repeated tasks
			_ShimHelper = new ShimHelper(this, _CreationData, _Data);
		}

		#endregion


		#region IContentShim

		public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
		{
			UpdateByRssTextConverter(payloadData as string);
		}


		public void UpdateCategoryFeedInformation(ContentManager.DataModel.Content content, IMCPSystemEventCollection evtCollection)
		{
			UpdateContentFeedInformation(content, evtCollection);
		}


		public void UpdateContentFeedInformation(ContentManager.DataModel.Content content, IMCPSystemEventCollection evtCollection)
		{
			UpdateViaContent(content);
		}

		#endregion
		#region Overriden Methods
		#endregion


		#region Members

		private void UpdateByRssTextConverter(string urlString)
		{
			// Without a text resolver or item data there is nothing to configure, so the component
			// ends immediately.
			if (_CreationData?.LocalTextResolver == null || _Data == null)
			{
				_Done = true;
				return;
			}

			try
			{

				//configure native component
				//work done here is based on the _Data from content or FFD
				_ShimHelper.ConfigureFont();

				if(!string.IsNullOrEmpty(urlString))
				{
					ProcessFileNameAttr(false, urlString);
				}

				//determine how long we have to show this data by examine the _Data field
				_ShimHelper.DetermineEventDuration(true);
			}
			catch (Exception e)
			{
				_Done = true;
				Logging.Logger.Error("Problem Updating RssTicker Text", e);
			}
		}

		private void ProcessFileNameAttr(bool addWatcher, string urlPath)
		{
			IAssetTicket ticket = null;
			IMCPSystemEventCollection varEvtCollection = new RENRORIXSystemEventCollection();

			//expand any/all dynamic sequences
			string attribUri = _CreationData.DataHelper.ExpandFile(urlPath, ref ticket, varEvtCollection, false);

			// Second expansion only when the first gave no ticket and a content item was set
			// earlier; it looks for a downloaded copy.
			if (ticket == null && _SyndicatedContent != null) //local file?
			{
				// variables in the local file path and/or need to check for file that
				// downloaded using a GUID base filename
				// GUID file extension wlll be the same as the url filename ext
				_CreationData.DataHelper.ExpandFile(_SyndicatedContent?.DynamicUrl, _SyndicatedContent.UpdateInterval.TotalMilliseconds, ref ticket, varEvtCollection, false);
			}

			if (addWatcher && varEvtCollection.Events.Any())
			{
				ECHelper.Add("FilenameField", varEvtCollection, OnFilenameFieldVarCallback); //hooks up contentment
			}

			// Starts at 1 so that having nothing to read is not treated as a read failure; only a
			// negative result ends the component.
			int numCharsRead = 1;

			if(ticket != null)
			{
				numCharsRead = Read(ticket);
			}
			else if(!string.IsNullOrEmpty(attribUri))
			{
				numCharsRead = Read(attribUri); // assume local file
			}

			if (numCharsRead < 0)
			{
				_Done = true;
				_Log.DebugFormat("WebShim Unable to Read text file or ticket");
			}

		}

		private void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
		{
			// Re-reads from the content item's URL; a change here does not add another watcher.
			ProcessFileNameAttr(false, _SyndicatedContent?.DynamicUrl.Path);

		}

		/// <summary>
		/// Resolve the attribute: UpdateInterval
		/// The attribute can be empty or a number (in seconds)
		/// </summary>
		/// <param name="updateInterval"></param>
		/// <returns>true if string number again parsed to updateInterval</returns>
		private bool GetUpdateParameter(out string updateInterval)
		{
			IMCPSystemEventCollection eventCollection;
			// The evaluator output is overwritten with the parsed duration text only when it
			// parses.
			updateInterval = LiveDataEvaluator.FieldDataValue(TypicalDataFields.UpdateIntervalField, _CreationData.LocalTextResolver, out eventCollection);

			if (!string.IsNullOrEmpty(updateInterval) && _CreationData.Variables.TryParseDuration(updateInterval, out var rate))
			{
				updateInterval = rate.ToString();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Check content to see if it is the correct type (SyndicatedContent)
		/// and then do the acceptable updates
		/// </summary>
		/// <param name="content"></param>

		private void UpdateViaContent(ContentManager.DataModel.Content content)
		{
			// Any content type other than SyndicatedContent ends the component.
			_SyndicatedContent = content as SyndicatedContent;
			if (_SyndicatedContent == null)
			{
				_Done = true;
				return;
			}

			try
			{
				//show or hide title, description, date as per screen editor
				ShowTitleRss = _SyndicatedContent.UseTitle;
				ShowDescriptionRss = _SyndicatedContent.UseDescription;
				ShowPublicationDateRss = _SyndicatedContent.UsePubDate;

				SyndicatedDateFormatRss = _SyndicatedContent.PubDateFormat; //date is formatted here but date shown is controlled via ShowPublicationDateRss

				//configure native component
				_ShimHelper.InitializeContentBasedShim(content);

				//process FNA so we can determine how long we need to stay on the screen
				ProcessFileNameAttr(true);

			}
			catch (Exception e)
			{
				_Done = true;
				Logging.Logger.Error("Problem updating RssTicker via content item", e);
			}
		}

		private void ProcessFileNameAttr(bool addWatcher)
		{

			IAssetTicket ticket = null;
			IMCPSystemEventCollection varEvtCollection = new RENRORIXSystemEventCollection();
			// Throws if DynamicUrl is null; the exception is caught by the caller's handler.
			string attribUri = _CreationData.DataHelper.ExpandFile(_SyndicatedContent.DynamicUrl.Path, ref ticket, varEvtCollection, false);

			if (ticket == null) //local file?
			{
				// variables in the local file path and/or need to check for file that
				// downloaded using a GUID base filename
				// GUID file extension wlll be the same as the url filename ext
				_CreationData.DataHelper.ExpandFile(_SyndicatedContent.DynamicUrl, _SyndicatedContent.UpdateInterval.TotalMilliseconds, ref ticket, varEvtCollection, false);
			}

			//let's add a watcher to see if we need to reset our entire field graphic
			if (addWatcher && varEvtCollection.Events.Any())
			{
				ECHelper.Add("FilenameField", varEvtCollection, OnFilenameFieldVarCallback); //hooks up contentment
			}

			int numCharsRead = 1;

			if (ticket != null)
			{
				numCharsRead = Read(ticket);
			}
			else if (!string.IsNullOrEmpty(attribUri))
			{
				numCharsRead = Read(attribUri); // assume local file
			}

			if (numCharsRead < 0)
			{
				_Done = true;
				_Log.DebugFormat("RssTickerShim Unable to Read text file or ticket");
			}

		}

		#endregion

		#region Events
		#endregion

		#region Properties

		public ContentManager.DataModel.FreeFormItemData FreeFormItemData => _Data;

		public ComponentCreationData CreationData => _CreationData;

		/// <summary>
		/// Sets a public property by name; an unknown name still returns true, and any exception
		/// returns false.
		/// </summary>
		public bool SetPropertyValue(string propName, object propValue)
		{
			bool success = false;
			try
			{
				System.Reflection.PropertyInfo prop = this.GetType().GetProperty(propName);
				if (prop != null)
				{
					prop.SetValue(this, propValue, null);
				}
				success = true;
			}
			catch (Exception)
			{
			}

			return success;
		}

		/// <summary>
		/// Reads a public property by name; an unknown name leaves propValue unchanged and still
		/// returns true.
		/// </summary>
		public bool GetPropertyValue(string propName, ref object propValue)
		{
			bool success = false;
			try
			{
				System.Reflection.PropertyInfo prop = this.GetType().GetProperty(propName);
				if (prop != null)
				{
					propValue = prop.GetValue(this, null);
				}
				success = true;
			}
			catch (Exception)
			{
			}

			return success;
		}
		#endregion
	}

}
