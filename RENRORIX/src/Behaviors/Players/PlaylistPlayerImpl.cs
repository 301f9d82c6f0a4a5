#region Using Statements
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Timers;
	using System.Xml;

	using Contracts;

	using ZalvaTro.Contracts;
	using ZalvaTro.Contracts.Players;
	using ZalvaTro.Download;

	using RENRORIX.Contracts;
	using RENRORIX.Contracts.Channels;
	using RENRORIX.Contracts.Notifications;
	using RENRORIX.Engine;
	using RENRORIX.ContentItem;
	using RENRORIX.ScriptEngineLib.Commands;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Input.Touch;

	using ContentManager.DataModel;
	using static Logging;

	using ZalvaTro.Serialization;

	using Contracts.Notifications;

#endregion

namespace RENRORIX.Behaviors.Players
{
	/// <summary>
	/// Playlist Player implementation.
	/// </summary>
	public class PlaylistPlayerImpl : PanelImpl, IPlaylistPlayer
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaylistPlayerImpl"/> class.
		/// </summary>
		public PlaylistPlayerImpl(IPanelCollectionItem panelItem) : base(panelItem)
		{
		}

		#endregion

		#region IAnyPlayer Interface

		/// <summary>
		/// Try and retrieve variable.   Value is returned via 'out' parameter.
		/// </summary>
		/// <param name="name">Variable name.</param>
		/// <param name="value">Value retrieved.  String.Empty if variable not found.</param>
		/// <returns>Returns true on success.</returns>
		public bool TryGetVariableValue(String name, out String value)
		{
			bool result = false;

			// Call into an MDK function
			if (Vars != null)
			{
				// The return value of TryGet is used, so true is returned only when the name is found.
				result = Vars.TryGet(name, out value);
				if (!result || value == null)
				{
					value = String.Empty;
				}
			}
			else
			{
				value = String.Empty;
			}

			return result;
		}

		/// <summary>
		/// Find a file or directory with a given name in the<br />
		/// base deployment folder or a sub folder therein.
		/// </summary>
		/// <returns>Path as 'Contents/[deploymentpath]/[path]'</returns>
		public String FindFileOrDirectory(string path, bool canFindFile, bool canFindDirectory)
		{
			return String.Empty;
		}

		/// <summary>
		/// True if previewing.
		/// </summary>
		public bool IsPreviewing { get; set; }

		/// <summary>
		/// Set deployment (playlist) language.
		/// </summary>
		/// <param name="language">Three letter code e.g ENG</param>
		/// <returns></returns>
		public Boolean SetLanguage(string language)
		{
			return false;
		}

		/// <summary>
		/// Set (runtime) variable to a value.
		/// The value can be empty if you wish.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <param name="value">Variable value.</param>
		/// <returns>True if succeeded.</returns>
		public Boolean SetVariable(string name, string value)
		{
			bool result = false;

			// Names are upper-cased before storing, so the name is case-insensitive for setters.
			// Unset and toggle pass the name unchanged.
			name = name.ToUpper();

			// Call into an MDK function
			if (Vars != null)
			{
				Vars.AddorUpdateRuntimeVariable(name, value, false);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Set persistent (runtime) variable to a value.
		/// The value can be empty if you wish.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <param name="value">Variable value.</param>
		/// <returns>True if succeeded.</returns>
		public Boolean SetPersistentVariable(string name, string value)
		{
			bool result = false;

			// Upper-cased for the same reason as in SetVariable.
			name = name.ToUpper();

			// Call into an MDK function
			if (Vars != null)
			{
				Vars.AddorUpdateRuntimeVariable(name, value, true);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Toggle (runtime) variabvle.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <returns>True if succeeded.</returns>
		public Boolean ToggleVariable(string name)
		{
			return Context.ToggleRuntimeVariable(name);
		}

		/// <summary>
		/// Unset (runtime) variable.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <returns>True if succeeded.</returns>
		public Boolean UnsetVariable(string name)
		{
			bool result = false;

			// Call into an MDK function
			if (Vars != null)
			{
				// A null value unsets the variable; the two-argument overload is used here, while
				// the persistent form passes true.
				Vars.AddorUpdateRuntimeVariable(name, null);
				result = true;
			}

			return result;
		}

		/// <summary>
        /// Unset persistent (runtime) variable.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <returns>True if succeeded.</returns>
		public Boolean UnsetPersistentVariable(string name)
		{
			bool result = false;

			// Call into an MDK function
			if (Vars != null)
			{
				Vars.AddorUpdateRuntimeVariable(name, null, true);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Toggle a persistent (runtime) variable.
		/// </summary>
		/// <param name="name">Variable name (or alias).</param>
		/// <returns>True if succeeded.</returns>
		public Boolean TogglePersistentVariable(string name)
		{
			if (Vars == null)
			{
				return false;
			}

			// Make sure MDK has the global service container set.
			if(!Vars.HasServiceContainer())
			{
				Vars.SetServiceContainer(GlobalServicesHelper.GlobalServiceContainer);
			}

			var result = Vars.TogglePersistentVariable(name);

			if(!result)
			{
				Logger.Error("Failed to toggle persisted variable " + name);
			}

			return result;
		}

		/// <summary>
		/// Execute a command e.g ExecutePlayer {deploy} {templatePlayerId templateName group query contentName {arguments}}
		/// Please refer to a command's arguments documentation in the relevant product guide.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public bool ExecuteCommand(string[] args)
		{
            return false;
		}

		public Boolean ReaderId(string id)
		{
			bool result = false;
			// The idle timer is reset on every reader ID, even when no content matches.
			ResetIdleTimer();
		    Playlist.ReaderIdSearchResult findResult = GetPlaylist()?.FindContentsByReaderId(id);
		    if (findResult != null)
			{
			    result = true;
			    // The reader ID is stored in the keyboard system variable only when content was
			    // found.
			    SetVariable(Channel.SystemVariableNameKeyboard, id);

			    // Index of this template among scheduled entries sharing its ContentUniqueId; -1
			    // when none match, which is passed on unchanged to PlayTemplate.
			    var templateIndex = this.GetTemplateIndex(findResult.ScheduledTemplate);

			    bool switchToTemplate = true;
			    foreach (var holder in findResult.RegionAndContents)
			    {

				    // One command is sent per matching region and content pair; all use the same
				    // template and template index.
				    this.PlayTemplate(findResult.ScheduledTemplate.ContentUniqueId.ToString(), templateIndex, switchToTemplate,  holder.Item1.ContentUniqueId.ToString(),   holder.Item2.ContentUniqueId.ToString());

				    // We only want to auto switch to the first template.
				    switchToTemplate = false;

			    }

		    }
			return result;
		}

		private int GetTemplateIndex(ScheduledFormatTemplate findTemplate)
		{
			// Starts at -1 so the first entry with a matching ContentUniqueId yields index 0.
			// Example: entries A, B, A', where A' is the wanted one; the count goes 0 at A, 1 at
			// A' and stops, so the result is 1.
			var result = -1;
		    IEnumerable<ScheduledContent> scheduledItems = this.GetScheduledTemplates();
		    if (scheduledItems != null)
			{
				foreach (var scheduledContent in scheduledItems)
				{
					if (scheduledContent.ContentUniqueId == findTemplate.ContentUniqueId)
					{
					    result++;
					    // Only entries with the same ContentUniqueId are counted, and the loop
					    // stops at the exact scheduled instance. If no UniqueId matches, the
					    // result is the last position among the matches instead.
					    if (scheduledContent.UniqueId == findTemplate.UniqueId)
					    {
					        break;
					    }
					}

				}
			}
		    return result;
		}

        public void PlayTemplate(string templateFormatGuid, int templateIndex)
		{
			// Without a region GUID the template itself is played as content of the playlist
			// region, chosen by GUID and index.
			IScriptStackCommand command = new PlayRegionContentCommand()
			{
				RegionList = new string[] { "PLAYLISTREGION" },
				ContentName = templateFormatGuid,
				ContentIndex = templateIndex,
				SearchType = PlayRegionCommand.SearchNameAttribute.RegionContentGuid,
                Restart = true
			};

		    this.NotifyOfCommand(command);
		}

        public void PlayTemplate(string templateFormatGuid, int templateIndex, bool switchToThisTemplate, string regionGuid, string contentGuid)
	    {


		    IScriptStackCommand command = new PlayRegionContentCommand()
		    {
				RegionList = new string[] { "PLAYLISTREGION",  templateFormatGuid, regionGuid},
			    ContentName = contentGuid,
			    ContentIndex = 0,
			    TemplateIndex = templateIndex,
			    SearchType = PlayRegionCommand.SearchNameAttribute.RegionContentGuid,
			    Restart = true,
			    SwitchToThisTemplate = switchToThisTemplate,
		    };

		    this.NotifyOfCommand(command);
	    }

		public void ResetIdleTimer()
	    {
		    // Only PlaylistItem panels have an idle timer; for other panels this does nothing.
		    if (PanelItem != null && PanelItem is PlaylistItem)
		    {
		        (PanelItem as PlaylistItem)?.ResetIdleTimer();
		    }
	    }

		public void Restart()
		{
			RestartPanel();
		}

        /// <summary>
        /// Placeholder implementation of Speak Script to allow the PlaylistPanel to honor Reader Device Input beep messages
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool SpeakFromScript(string[] args)
        {
            return false;
        }

        /// <summary>
        /// Placeholder implementation of the Send Mail script.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool SendMailFromScript(string[] args)
        {
            return false;
        }

        public bool LogReportData(string[] args)
        {
            // At least a key and one value are required; args[0] is the key and the rest become
            // the values.
            if (args == null || args.Length < 2)
            {
                Logger.Error("Incorrect number of arguments passed to LogReportData.");
                return false;
            }

            try
            {
                var data = new LoggedReportData();
                data.Key = args[0];
                data.SetValues(args.Skip(1));

                // Report data goes to its own logger as JSON, separate from error logging.
                ReportDataLogger.Info(data.ToJson().ToString());

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while logging report data.", ex);
                return false;
            }
        }

        public object FindScheduledTemplate(string templateName, int requestedIndex, out int actualIndex)
        {
            actualIndex = 0;
            // requestedIndex is passed by ref, so after the call it holds the position reached
            // rather than the value asked for, and that position is what is reported back.
            var template = FindTemplate(templateName, ref requestedIndex, GetScheduledTemplates());

            // Return the requested index if the template was found
            if (template != null)
                actualIndex = requestedIndex;

            return template;
        }

        #endregion

        #region Private methods

        private Playlist GetPlaylist()
        {
            Playlist result = null;
            var playlist = GetDeploymentInfo();

            // A missing deployment or any missing link in the chain yields null, which callers
            // treat as no playlist.
            if (playlist?.DataModel?.Company?.Machines != null)
            {
                // Only the first machine's playlist is used; an empty machine list throws rather
                // than returning null, so callers must handle the exception.
                var machines = playlist.DataModel.Company.Machines.ToList();
                if (!machines.Any())
                {
                    throw new Exception("No Company in the deployment to translate.");
                }

                result = machines[0].Playlist;
            }
           return result;

        }

        /// <summary>
        /// Retrieve the scheduled templates in the deployment.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ScheduledContent> GetScheduledTemplates()
        {
            return GetPlaylist()?.ScheduledItems;
        }

        /// <summary>
        /// Retrieves a named template from a list of ScheduledContent, and sets the index to
        /// the position reached among the matching templates
        /// </summary>
        /// <param name="name">The name of the template to find.</param>
        /// <param name="index">The index of the template to find. On return it holds the position reached among the matching templates</param>
        /// <param name="scheduledItems">A collection of scheduled items to search for the template.</param>
        /// <returns>The template found with the specified name and index.</returns>
        private ScheduledContent FindTemplate(string name, ref int index, IEnumerable<ScheduledContent> scheduledItems)
        {
            // With no scheduled items, null is returned and index is left unchanged.
            if (scheduledItems == null)
                return null;

            // Convert the collection to an array unless it is already one
            ScheduledContent[] templates =
                scheduledItems as ScheduledContent[] ?? scheduledItems.ToArray();
            ScheduledContent found = null;

            // The caller's requested index is kept here because index is reused as the running
            // count of matching templates.
            int requested = index;
            index = 0;

            // Enumerate through the templates matching the provided name
            foreach (var template in
                templates.Where((ScheduledContent a) => (a is ScheduledFormatTemplate) && (a.Name == name))
            )
            {
                // Assigned before the index check, so when the requested index is past the last
                // match the last matching template is returned and index equals the number of
                // matches.
                found = template;

                // Found the one requested
                if (index == requested)
                    break;

                // Count the matching templates passed
                index++;
            }
            return found;
        }

        #endregion

		#region Device Type Specific Scripts

        public bool LaunchApp(string app, string[] args)
        {
            var result = false;

            // Make sure we have got an app and args to pass to it.
            if (!string.IsNullOrEmpty(app) && args != null && args.Any())
            {
                result = AppLauncher.LaunchApp(app, args);

            }
            return result;
        }

		public bool Download(string url, string downloadfileName, string title, string description)
		{
			bool result = false;
			if (!String.IsNullOrEmpty(url))
			{
				result = Common.Engine.NotifiedExternalDownloadManager.StartNotifiedDownload(url, downloadfileName, title, description);
			}
			return result;

		}

		public bool ShowToast(string message, string length, string location)
		{
		    var result = false;
			if (!string.IsNullOrEmpty(message))
			{
				//Get Toast Service
			    var serviceProvider = PanelItem?.Manager?.Services?.GetService(typeof(IServiceProvider)) as IServiceProvider;
                if (serviceProvider != null)
			    {
					var toastService = serviceProvider.GetService(typeof(IFWIToastService)) as IFWIToastService;
					if (toastService != null)
					{
						//Set Length
						var displayLength = ZALVATROToastLength.SHORT;
						if(!string.IsNullOrEmpty(length))
						{
							length = length.ToUpper();
							Enum.TryParse(length, out displayLength);
						}

						//Set Position
						var position = ZALVATROToastPosition.TOP;
						if(!string.IsNullOrEmpty(location))
						{
							if(String.Equals("Top", location, StringComparison.OrdinalIgnoreCase))
							{
								position = ZALVATROToastPosition.TOP;
							}
							else if(String.Equals("Bottom", location, StringComparison.OrdinalIgnoreCase))
							{
								position = ZALVATROToastPosition.BOTTOM;
							}
						}

						//Show toast
						toastService.ShowToast(message, position, displayLength);
					}
				}
			}
			// result is never set to true, so false is returned even when the toast is shown.
			return result;
		}

		public bool ShowNotification(string title, string message, bool showOverApp, string tag, string sound)
		{
		    var result = false;
			// Either a title or a message is enough to build a notification.
			if (!string.IsNullOrEmpty(message) || !string.IsNullOrEmpty(title))
			{
				//Get Notification Service
			    var serviceProvider =  PanelItem?.Manager?.Services?.GetService(typeof(IServiceProvider)) as IServiceProvider;
                if (serviceProvider != null)
			    {
					var notificationService = serviceProvider.GetService(typeof(IFWINotificationService)) as IFWINotificationService;
					
					if(notificationService != null)
					{
						//Show Notification
						var notification = new FCMNotification(title,message,showOverApp, tag, null, null, null, sound ,null);  
						notificationService.CreateNotification(notification); 
                    }
			    }
			}
			// As with ShowToast, false is returned even after the notification is created.
			return result;
		}

		public bool SetChannel(string channelId)
		{
			return SetChannel(channelId, null, null);
		}

        public bool SetChannel(string channelId, string durationString, string endTimeString)
        {
			if (String.IsNullOrEmpty(channelId))
			{ 
				return false;
			}
			var serviceProvider =  PanelItem?.Manager?.Services?.GetService(typeof(IServiceProvider)) as IServiceProvider;
			var service = serviceProvider?.GetService(typeof(IChannelService)) as IChannelService;

			if(service == null)
			{
				return false;
			}

			var result = false;
			// Duration takes precedence over end time; with neither, the channel is set without a
			// time limit.
			if (!String.IsNullOrEmpty(durationString))
			{
				int duration;
				if (Vars != null && Vars.TryParseDuration(durationString, out duration))
				{
					// The parsed duration is treated as milliseconds.
					result = service.SetChannelScriptCommand(channelId, TimeSpan.FromMilliseconds(duration));
				}
			}
			else if (!String.IsNullOrEmpty(endTimeString))
			{
				DateTime endTime;
				// End time is parsed in the current culture and read as local time when no zone is
				// given. If parsing fails, false is returned and the channel is not set.
				if (DateTime.TryParse(endTimeString, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out endTime))
				{
					result = service.SetChannelScriptCommand(channelId, endTime);
				}
			}
			else
			{
				result = service.SetChannelScriptCommand(channelId);
			}
				
			return result;
        }
        public bool RestartMainDeployment()
        {
			var serviceProvider =  PanelItem?.Manager?.Services?.GetService(typeof(IServiceProvider)) as IServiceProvider;
			var service = serviceProvider?.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
			service?.TriggerEvent("DSMTranslation_Main");
            // true is returned even when the event service is not available.
            return true;
        }
        #endregion

    }
}
