/*
 * Screen content item that shows an RSS feed through an RssWebComponent it creates in its
 * constructor and returns from GetComponent. ParseCustomAttribute maps script attributes onto the
 * component's settings. A FILENAME value is expanded into either an asset ticket or a file path
 * and read at once. The expansion can also register a callback that reads the same value again
 * when its source events fire. Initialize reads any recorded path again, then resets and flags the
 * component. Transition picks the EFFECT attribute, and status updates write proof-of-play start
 * and end entries.
 */
using System.Linq;
using System;
using System.IO;
using System.Collections.Concurrent;
using Common.DataManagement;
using ContentManager.DataModel;
using RENRORIX;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;

namespace AlvoNo.Rss
{
    public class RssWebItem : AlvoNoScreenContentItem
    {
        /// <summary>
        /// The display component; every parsed setting is forwarded to it, and Dispose disposes it
        /// and sets it to null.
        /// </summary>
        protected RssWebComponent _RssWebComponent;
        /// <summary>
        /// Raw FILENAME value, kept so the filename callback can expand it again without the
        /// attribute.
        /// </summary>
        private string _FilenameAttribute = string.Empty;
        /// <summary>
        /// Path from the last expansion that gave no asset ticket; Initialize reads it again, and
        /// empty means there is no path to read.
        /// </summary>
        protected string FileName = string.Empty;

        public RssWebItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify,
            IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Scaler goes through an 'as' cast, so a scaler that is not a PanelScaler reaches the
            // component as null.
            _RssWebComponent = new RssWebComponent(AttachedScreen, mgr, Scaler as PanelScaler);
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            // Base initialization runs first, and its status is returned unchanged whatever the
            // file read below does.
            ParseAttributeStatus returnValue = base.Initialize(attributelist);
            if (!string.IsNullOrEmpty(FileName))
            {
	            // A missing file is only logged, while a failed read (a negative result) is also
	            // shown as the component's text.
	            if (File.Exists(FileName))
	            {
		            if (_RssWebComponent.Read(FileName) < 0)
		            {
			            _RssWebComponent.Text = string.Format("Unable to Read file: {0}", FileName);
			            _Log.Error(string.Format("Unable to Read file: {0}", FileName));
		            }
	            }
	            else
	            {
		            _Log.Error(string.Format("RssWebItem, FileName does not Exist: {0}", FileName));
	            }
            }
            // Position is reset and the component flagged initialized even when no path was set or
            // the read failed.
            _RssWebComponent.ResetPosition();
			_RssWebComponent.Initialized = true;
            return returnValue;
        }

        public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
        {
            // Passing false keeps the callback from registering itself again on each change.
            ProcessFileNameAttr(false);
        }


        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus retVal = ParseAttributeStatus.NotParsed;

            // Attributes that fail validation return NotParsed; valid names that match no case
            // return Unknown.
            if (ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                switch (name)
                {
                    case "FILENAME":
                        // Stored before processing so that later filename callbacks expand the
                        // same value.
                        _FilenameAttribute = attribute.Value;
                        retVal = ProcessFileNameAttr(true);
                        break;
                    case "WRAPTEXT":
                        bool wrap;
                        // A value that is not "true" or "false" in any letter case leaves WrapText
                        // unchanged and returns NotParsed.
                        if (bool.TryParse(attribute.Value, out wrap))
                        {
                            _RssWebComponent.WrapText = wrap;
                            retVal = ParseAttributeStatus.Parsed;
                        }
                        break;
                    case "DISPLAYERROR":
                        // Determine all of the major errors that have occurred and display them
                        string[] majorErrors = _Notify.GetMajorErrors();
                        // Errors are joined with no separator, so ["A", "B"] shows as "AB".
                        string errorString = string.Empty;
                        if (majorErrors == null || majorErrors.Length == 0)
                        {
                            errorString = "No error strings to display.";
                        }
                        else
                        {
                            foreach (string error in majorErrors)
                            {
                                errorString += error;
                            }
                        }

                        _RssWebComponent.Text = errorString;
                        retVal = ParseAttributeStatus.Parsed;
                        break;
                    case "EFFECTDATA":
                        // Parsed is returned even when ParseEffectData gives null and nothing is
                        // applied.
                        EffectData data = ParseEffectData(attribute.Value);
                        if (data != null)
                        {
                            _RssWebComponent.SetEffectData(data.Name, data.Attributes);
                        }

                        retVal = ParseAttributeStatus.Parsed;
                        break;
                    case "SHOWTITLE":
                        bool validShowTitle;
                        if (bool.TryParse(attribute.Value, out validShowTitle))
                        {
                            _RssWebComponent.ShowTitleRss = validShowTitle;
                            retVal = ParseAttributeStatus.Parsed;
                        }

                        break;
                    case "SHOWDESCRIPTION":
                        bool validShowDescription;
                        if (bool.TryParse(attribute.Value, out validShowDescription))
                        {
                            _RssWebComponent.ShowDescriptionRss = validShowDescription;
                            retVal = ParseAttributeStatus.Parsed;
                        }

                        break;
                    case "SHOWPUBLICATIONDATE":
                        bool validShowPub;
                        if (bool.TryParse(attribute.Value, out validShowPub))
                        {
                            _RssWebComponent.ShowPublicationDateRss = validShowPub;
                            retVal = ParseAttributeStatus.Parsed;
                        }
                        break;

                    case "SYNDICATEDDATEFORMAT":
                        // Format and scrollbar values pass through as raw strings without checks,
                        // so these cases always return Parsed.
                        _RssWebComponent.SyndicatedDateFormatRss = attribute.Value;
                        retVal = ParseAttributeStatus.Parsed;
                        break;

                    case "SHOWSCROLLBARS":
                        _RssWebComponent.ShowScrollbars = attribute.Value;
                        retVal = ParseAttributeStatus.Parsed;
                        break;

                    default:
                        retVal = ParseAttributeStatus.Unknown;
                        break;
                }
            }
            return retVal;
        }

        private ParseAttributeStatus ProcessFileNameAttr(bool addWatcher)
        {
            IMCPSystemEventCollection evtCollection;
            IAssetTicket ticket = null;
            ParseAttributeStatus retVal = ParseAttributeStatus.NotParsed;
            // ExpandFile either fills the ticket or returns a path, and it also hands back the
            // events whose change should trigger a new expansion.
            string fileName = DataHelper.ExpandFile(_FilenameAttribute, ref ticket, out evtCollection);

            // A ticket wins over the path; its read result is not checked and FileName keeps its
            // earlier value.
            if (ticket != null)
            {
                _RssWebComponent.Read(ticket);
                retVal = ParseAttributeStatus.Parsed;
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                // Recorded before reading so Initialize retries the same path even if this read
                // fails.
                FileName = fileName;
                if (_RssWebComponent.Read(fileName) >= 0)
                {
                    retVal = ParseAttributeStatus.Parsed;
                }
                else
                {
                    _RssWebComponent.Text = string.Format("Unable to Read text file: {0}", fileName);
                    _Log.Error(string.Format("Unable to Read text file: {0}", fileName));
                }
            }

            // Only the first parse registers the watcher; callbacks pass false, so repeated
            // changes add no duplicate registrations.
            if (addWatcher && evtCollection != null && evtCollection.Events.Any())
            {
                _RssWebComponent.ECHelper.Add("FilenameField", evtCollection, OnFilenameFieldVarCallback);
            }

            // NotParsed when neither a ticket nor a path was obtained, or when the path read
            // failed.
            return retVal;
        }

        public override void Dispose()
        {
            // The null check and reset let a second Dispose skip the component; base disposal
            // follows in every case.
            if (_RssWebComponent != null)
            {
                _RssWebComponent.Dispose();
                _RssWebComponent = null;
            }
            base.Dispose();
        }

        // Transition handles every effect itself.
        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.UnSupported;
        }

        public override ParseAttributeStatus Transition(ConcurrentDictionary<String, IScriptAttribute> attributelist)
        {
            // Unknown is returned when no EFFECT key exists or an exception is caught.
            ParseAttributeStatus eRetVal = ParseAttributeStatus.Unknown;

            try
            {
                // Keys are upper-cased before comparing, so "effect" also matches; only the first
                // EFFECT found is used, and its upper-cased value goes to ProcessTransition with
                // the whole list.
                for (int i = 0; i < attributelist.Count; i++)
                {
                    if (attributelist.ElementAt(i).Key.ToUpper() == "EFFECT")
                    {
                        eRetVal = this.ProcessTransition(
                            attributelist.ElementAt(i).Value.Value.ToUpper(),
                            attributelist);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                {
                    _Log.Error("Exception in RssTextItem Transition.", e);
                }
            }

            return eRetVal;
        }

        public override IMCPGameComponent GetComponent()
        {
            return _RssWebComponent;
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            // Only TextComponent instances cause log entries: done and error both close the item's
            // entry, while running opens it. Base handling runs in every case.
            if (gc is TextComponent)
            {
                switch (gc.StatusCode)
                {
                    case (int) GameComponent.CompletionStatus.COMPLETION_STATUS_DONE:
                    case (int) GameComponent.CompletionStatus.COMPLETION_STATUS_ERROR:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        }

                        break;
                    case (int) GameComponent.CompletionStatus.COMPLETION_STATUS_RUNNING:
                        if (LogContentPlay)
                        {
                            // With logging on, both the parent and its parent must be non-null
                            // here, since their names are read.
                            _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name,
                                ParentItem.ParentItem.Name);
                        }

                        break;
                }
            }

            base.StatusUpdateFunction(gc);
        }
    }
}
