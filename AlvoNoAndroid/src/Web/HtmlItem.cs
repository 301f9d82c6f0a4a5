/*
 * Shows a web page in a screen region as a scriptable content item, handing the display work to a
 * HtmlComponent it creates and owns. The URL script attribute is resolved into an asset ticket
 * through DataHelper. A file-system ticket goes straight to the component; any other ticket is
 * treated as an HtmlContent model, and its dynamic URL is expanded into a second ticket.
 * Variable-change events re-run that resolution, and the _ENABLE_PINCH_TO_ZOOM variable is watched
 * the same way. Component status changes drive proof-of-play start and end logs, and Dispose
 * releases the component before the base item.
 */
using Common;
using Common.DataManagement;
using Common.Engine;
using CommonShared;
using ContentManager.DataModel;
using log4net;
using RENRORIX;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace AlvoNo.Web
{
	/// <summary>
	/// ISeekableContent is met by passing seek requests on to the component.
	/// </summary>
	public class HtmlItem : AlvoNoScreenContentItem, ISeekableContent
	{
        #region Metadata Fields

        /// <summary>
        /// Keys under which watchers are added to the component's ECHelper, one for the URL
        /// variable and one for pinch-to-zoom.
        /// </summary>
        protected const string PinchToZoomField = "PinchToZoomField";
        protected const string UrlField = "UrlField";

        #endregion

        #region Fields

        protected HtmlComponent _HtmlComponent;

		public bool IsMarkupText { get; set; }

		/// <summary>
		/// The raw attribute text is kept so OnUrlVariableFieldCallback can resolve it again when
		/// its variables change.
		/// </summary>
		private string _UrlAttribute = string.Empty;

        #endregion

		public HtmlItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
			IsMarkupText = false;

			// If Scaler is not a PanelScaler, the as-cast hands the component a null panel.
			_HtmlComponent = new HtmlComponent(AttachedScreen, mgr, Scaler as PanelScaler);
		}

		#region Playback

        /// <summary>
        /// Initializes the content item from its scripted attributes
        /// </summary>
        /// <param name="attributelist">List of scripted attributes</param>
        /// <returns>ParseAttributeStatus with the status</returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
			IsMarkupText = false;

			// The component is marked initialized only after base processing. Visible is copied
			// only when true, so a hidden item leaves the component's own visibility as it was.
			ParseAttributeStatus status = base.Initialize(attributelist);

            _HtmlComponent.Initialized = true;

            if (Visible)
            {
                _HtmlComponent.Visible = Visible;
            }

            _HtmlComponent.ResetPosition();
            return status;
        }

		/// <summary>
		/// called by ParseCustomAttribute to check if an attribute is allowed on this element
		/// </summary>
		/// <param name="name">sttribute name</param>
		/// <param name="attribute">IS3ScriptAttribute containing the parameters</param>
		/// <returns></returns>
		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			ParseAttributeStatus status = ParseAttributeStatus.Error;
			// An attribute that fails validation returns Error, and an unrecognised name returns
			// Invalid; the names are matched case-sensitively in upper case.
			if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
			{
				return status;
			}

			switch (name)
			{
				case "URL":
					// The URL is stored first, then resolved with a watcher, so later variable
					// changes reload the page.
					_UrlAttribute = attribute.Value;
					ProcessUrlVariable(true);
					status = ParseAttributeStatus.Success;
					break;
				case "ALLOWPOPUPS":
					// Both flags are passed to the component as their raw attribute strings.
					_HtmlComponent.AllowPopups = attribute.Value;
					status = ParseAttributeStatus.Success;
					break;
				case "SHOWSCROLLBARS":
					_HtmlComponent.ShowScrollbars = attribute.Value;
					status = ParseAttributeStatus.Success;
					break;
				default:
					status = ParseAttributeStatus.Invalid;
					break;
			}
			return status;
		}

		private void ProcessUrlVariable(bool addWatcher)
		{
			IAssetTicket ticket = null;
			IMCPSystemEventCollection events = null;

			// With no variable set or an empty URL, nothing is resolved and no watcher is added.
			if (DataHelper.Variables == null || string.IsNullOrEmpty(_UrlAttribute))
				return;

			if (DataHelper.Variables == null || string.IsNullOrEmpty(_UrlAttribute))
				return;

			IAssetUrl assetUrl;
			IMCPSystemEventCollection events2;
			// A value wrapped in dollar signs, such as "$Feed$", names an asset variable, and its
			// update interval string is handed to the component.
			if (_UrlAttribute.StartsWith("$") && _UrlAttribute.EndsWith("$") && Variables.TryGetAsset(_UrlAttribute, out assetUrl, out events2))
			{
				_HtmlComponent.UrlUpdateInterval = assetUrl?.UpdateIntervalString;
			}

            // These lines allow proper tickets to be retrieved

            DataHelper.AllowExpandToContent = true;
			// Fills ticket with the resolved asset and events with the variable events the URL
			// depends on; both can stay null.
			DataHelper.ExpandFile(_UrlAttribute, ref ticket, out events, true);

			if (ticket != null)
			{
				// Assets on a local or remote file system are read by the component directly.
				if (ticket.Storage.Medium == AssetStorageMedium.LocalFileSystem
					|| ticket.Storage.Medium == AssetStorageMedium.RemoteFileSystem)
				{
					_HtmlComponent.Read(ticket);
				}
				else
                {
                    // We need to be able to handle the case where our URL goes to an HtmlContent item. The logic here
                    // parses that object as XML and then uses it to create the proper page to display.
                    try
                    {
                        HtmlContent htmlDataModel;

                        // An HtmlContent model arrives either as a live object or as XML in Data,
                        // which is deserialized with the Content root. Any other content type
                        // casts to null, and nothing is shown.
                        if (ticket.Storage.Medium == AssetStorageMedium.DataModelObject)
                        {
                            htmlDataModel = ticket.Storage.ObjectData as HtmlContent;
                        }
                        else
                        {
                            using (XmlTextReader reader = new XmlTextReader(new StringReader(ticket.Storage.Data)))
                            {
                                htmlDataModel = CommonShared.SerializerBuilder.GetSerializer(typeof(ContentManager.DataModel.Content), "Content")
                                    .Deserialize(reader) as HtmlContent;
                            }
                        }

                        if(htmlDataModel != null)
                        {
                            // The model's update interval is written in milliseconds with the
                            // invariant culture, so five minutes becomes "300000".
                            AssetUrl ticketUrl = new AssetUrl()
                            {
                                UpdateIntervalString = htmlDataModel.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
                                Retrieval = RetrievalType.Html,
                            };
                            ticketUrl.UpdatedUrl(htmlDataModel.DynamicUrl.GetResolved(null));

                            IAssetTicket htmlTicket = null;
                            // The second expansion reuses the events from the first one.
                            DataHelper.ExpandFile(ticketUrl, ref htmlTicket, events);

                            if(htmlTicket != null)
                            {
                                _HtmlComponent.Read(htmlTicket);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Failures are only logged at debug level, and the method still goes on to
                        // the watcher step.
                        _Log.Debug(ex);
                    }
                }
			}
			// Only the attribute parse passes true; the callback passes false, so a reload never
			// adds another watcher.
			if (addWatcher)
			{
                if (events != null && events.Events.Any())
                {
                    _HtmlComponent.ECHelper.Add(UrlField, events, OnUrlVariableFieldCallback);
                }
			}
		}

		private void OnUrlVariableFieldCallback(IMCPSystemEventCollection collection)
		{
			ProcessUrlVariable(false);
		}


		/// <summary>
		/// Gets the RENRORIXGameComponent used by this ContentItem
		/// </summary>
		/// <returns></returns>
		public override RENRORIX.Contracts.IMCPGameComponent GetComponent()
		{
			return _HtmlComponent;
		}

		#endregion Playback

		#region Destruction
		/// <summary>
		/// Dispose of this content item
		/// </summary>
		public override void Dispose()
		{
			// The component is disposed and nulled before base disposal, and the null check stops
			// a second Dispose from repeating it.
			if (_HtmlComponent != null)
			{
                _HtmlComponent.Dispose();
				_HtmlComponent = null;
			}
			base.Dispose();
		}
        #endregion



        #region RENRORIX Events

        // Transition handles every effect itself.
        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Reporting UnSupported leaves every effect to the shared transition handling.
            return ParseAttributeStatus.UnSupported;
        }

        /// <summary>
        /// Change Content State
        /// </summary>
        /// <param name="attributelist">List of scripted attributes</param>
        /// <returns>ParseAttributeStatus with the status</returns>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus parseStatus = ParseAttributeStatus.Invalid;
            try
            {
                // Takes the first attribute whose key is EFFECT in any case, and passes its
                // upper-cased value to ProcessTransition. With no such key, or when an exception
                // is caught and logged, Invalid is returned.
                for (int i = 0; i < attributelist.Count; i++)
				{
					IScriptAttribute param = attributelist.ElementAt(i).Value;

					if (attributelist.ElementAt(i).Key.ToUpper() == "EFFECT")
					{
						parseStatus = ProcessTransition(param.Value.ToUpper(), attributelist);
						return parseStatus;
					}
				}
            }
            catch (Exception ex)
            {
				_Log?.Error("Exception in RssTextItem Transition.", ex);
            }
            return parseStatus;
        }

		/// <summary>
		/// A method that updates the status of the content item as it changes.
		/// </summary>
		/// <param name="gc"></param>
		public override void StatusUpdateFunction(RENRORIX.GameComponent gc)
		{
			// Only status changes from the HtmlComponent write proof-of-play logs: Ready writes a
			// start entry naming the parent and grandparent items, and Done writes an end entry.
			// The base handler runs for every status.
			if (gc is HtmlComponent)
			{
				switch (gc.StatusCode)
				{
					case ScreenComponent.WebStatusCode_Ready:
						if (LogContentPlay)
						{
							_ProofOfPlayLog.WriteItemStartLog(Name, this._FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
						}
						break;
					case ScreenComponent.WebStatusCode_Done:
						if (LogContentPlay)
						{
							_ProofOfPlayLog.WriteItemEndLog(Name);
						}
						break;
					default:
						break;
				}
			}

			base.StatusUpdateFunction(gc);
		}

		protected override void ProcessSortedAttributes()
		{
			base.ProcessSortedAttributes();

            // Next check if the screen responds to Pinch and Zoom. This is an ON/OFF value.
            if (_HtmlComponent != null && Variables != null && Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out string pinchToZoomValue, out IMCPSystemEvent performSanitationEvent) && Manager != null)
            {
                if (performSanitationEvent != null)
                {
                    IMCPSystemEventCollection performSanitationCollection = new RENRORIXSystemEventCollection();
                    performSanitationCollection.Add(performSanitationEvent);

                    _HtmlComponent.ECHelper.Add(HtmlItem.PinchToZoomField, performSanitationCollection, OnPinchToZoomFieldVarCallback);
                }

                if (bool.TryParse(pinchToZoomValue, out bool useSanitationValue))
                {
                    _HtmlComponent.CanPinchAndZoom = useSanitationValue;
                }
            }
        }

        private void OnPinchToZoomFieldVarCallback(IMCPSystemEventCollection collection)
        {
            // Reads the variable again on change; a missing or non-boolean value keeps the
            // previous setting.
            if (Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out string performSanitationFromDataString) && bool.TryParse(performSanitationFromDataString, out bool performSanitation))
            {
                _HtmlComponent.CanPinchAndZoom = performSanitation;
            }
        }

        #endregion

		/// <summary>
		/// Returns false once Dispose has nulled the component.
		/// </summary>
		public bool SeekFromScript(ISeekEventArgs args)
		{
			bool success = false;

			if (_HtmlComponent != null)
			{
				success = _HtmlComponent.SeekFromScript(args);
			}

			return success;
		}
    }
}
