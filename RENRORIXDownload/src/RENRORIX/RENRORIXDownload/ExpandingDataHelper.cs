using System;
using System.IO;
using System.Linq;
using System.Globalization;
using ContentManager.DataModel;
using ContentManager.WebServiceProxy;
using ZalvaTro.Download;
using Common.DataManagement;
using Common.Engine;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using static Logging;
using RENRORIX.RENRORIXDownload.Deployments;

namespace RENRORIX.RENRORIXDownload
{
	/// <summary>
	/// Class with the ability to read content from the presentation manifest and other items
	/// referencing items in the content database.
	/// </summary>
	public class ExpandingDataHelper : IExpandingDataHelper
	{
		#region Private Member Variables

		/// <summary>
		/// Prefix that marks an attribute value as a reference into the content database rather
		/// than a file path or web address.
		/// </summary>
		private const string ContentIndicatorString = "content://";
		/// <summary>
		/// Follows the content prefix to mark a variable reference; the two together give the
		/// offset where a variable name starts.
		/// </summary>
		private const string ContentVarIndicatorString = "_variable/";

		/// <summary>
		/// Prefix length of a content variable reference: 10 + 10 = 20 characters, so the variable
		/// name is the text after index 20.
		/// </summary>
		private readonly int _ContentVarStartLength;
		private readonly int _ContentItemStartLength;
		private readonly System.IServiceProvider _RenrorixServiceProvider;

		public string LocalContentLocation;

		protected IDataStore _Store;
		private CacheDeploymentInfo _DeploymentInfo;
		private IPlayerContext _ContentRetrieverContext;
		private IAssetDownloadManager _AssetDownloader;
		private ITextResolver _LocalTextResolver;
		protected IChannelService _ChannelService;

		protected string _ChannelReferenceId;

		public IVariableContainer Variables { get; set; }
		/// <summary>
		/// Falls back to the service provider on first read; a value set here takes precedence and
		/// is never replaced while it is non-null.
		/// </summary>
		public IDataStore DataStore
		{
			get
			{
				if (_Store == null && _RenrorixServiceProvider != null)
				{
					_Store = _RenrorixServiceProvider.GetService(typeof(IDataStore)) as IDataStore;
				}

				return _Store;
			}
			set
			{
				_Store = value;
			}
		}
		public IPlayerContext Context { get; protected set; }

		/// <summary>
		/// Reloads from the data store whenever the cached info or its data model is missing, so a
		/// deployment that lacked a model earlier is looked up again on the next access.
		/// </summary>
		private CacheDeploymentInfo Deployment
		{
			get
			{
				if (_DeploymentInfo?.DataModel == null)
				{
					_DeploymentInfo = GetDeploymentInfo();
				}

				return _DeploymentInfo;
			}
		}

		/// <summary>
		/// Only a BasicContext whose data helper is set, or can be set from the deployment model,
		/// is cached; otherwise null is returned and the lookup is retried next time.
		/// </summary>
		public IPlayerContext ContentRetrieverContext
		{
			get
			{
				if (_ContentRetrieverContext == null)
				{
					BasicContext context = Context as BasicContext;
					if (context != null)
					{
						if (context.DataHelper == null)
						{
							context.DataHelper = Deployment?.DataModel;
						}

						if (context.DataHelper != null)
						{
							_ContentRetrieverContext = context;
						}
					}
				}

				return _ContentRetrieverContext;
			}
		}

		protected IAssetDownloadManager AssetDownload
		{
			get
			{
				if (_AssetDownloader == null && _RenrorixServiceProvider != null)
				{
					_AssetDownloader = _RenrorixServiceProvider.GetService(typeof(IAssetDownloadManager)) as IAssetDownloadManager;
				}

				return _AssetDownloader;
			}
		}
		/// <summary>
		/// Built lazily over the current context with no current item (index -1); UpdatingItem
		/// clears it so the next read binds to the new context.
		/// </summary>
		public ITextResolver ItemTextResolver
		{
			get
			{
				ITextResolver resolver = _LocalTextResolver;
				if (resolver == null)
				{
					LiveDataContainer container = new LiveDataContainer(Context);
					container.CurrentIndex = -1;
					resolver = _LocalTextResolver = new RENRORIXTextResolver(container);
				}

				return resolver;
			}
		}

		protected IChannelService ChannelServiceImpl
		{
			get
			{
				// Looks for the channel service directly first, then through a nested service
				// provider registered inside the first one.
				if (_ChannelService == null && _RenrorixServiceProvider != null)
				{
					_ChannelService = _RenrorixServiceProvider.GetService(typeof(IChannelService)) as IChannelService;
					if (_ChannelService == null)
					{
						var serviceProvider = _RenrorixServiceProvider.GetService(typeof(System.IServiceProvider)) as System.IServiceProvider;
						_ChannelService = serviceProvider?.GetService(typeof(IChannelService)) as IChannelService;
					}
				}

				return _ChannelService;
			}
		}

		/// <summary>
		/// The GUID for the deployment
		/// </summary>
		protected string DeploymentChannelId
		{
			get
			{
				string channelId;
				// Returns null when the variable is absent; callers must tolerate a missing
				// deployment id.
				if (!Variables.TryGet("DeployMachineDeploymentId", out channelId))
				{
					channelId = null;
				}

				return channelId;
			}
		}

		/// <summary>
		/// Unique identifier (GUID) that identifies this instance of this channel.
		/// This identifier is critical to mapping the received file data back
		/// to this instance of this channel
		/// </summary>
		protected string ChannelReferenceId
		{
			get
			{
				// Caches the id once it is non-empty; an empty or missing value is looked up again
				// on each read.
				if (string.IsNullOrEmpty(_ChannelReferenceId))
				{
					if (!Variables.TryGet("ChannelReferenceId", out _ChannelReferenceId))
					{
						_ChannelReferenceId = null;
					}
				}

				return _ChannelReferenceId;
			}
		}

		/// <summary>
		/// Check if the deployment uses Zalvatro services (web or Optima data services)
		/// </summary>
		protected bool ZalvatroServicesDeployment
		{
			get
			{
				string isZalvatroDeployment;
				bool isZalvatro = false;
				// Missing variable means false; an unparseable value also leaves false.
				if (Variables.TryGet("DeployMachineIsZalvatroDeployment", out isZalvatroDeployment) &&
				    !VariableContainer.TryGetBoolean(isZalvatroDeployment, out isZalvatro))
				{
					isZalvatro = false;
				}

				return isZalvatro;
			}
		}

		/// <summary>
		/// Allow the contents of a packing list to be expanded or just report the existence of a packing list
		/// </summary>
		public bool AllowExpandToContent { get; set; }

		#endregion

		#region Public Functions

		/// <summary>
		/// Simple constructor for a data helper class
		/// </summary>
		/// <param name="renrorixServiceProvider">RENRORIX service provider instance</param>
		/// <param name="context">Player context instance</param>
		/// <param name="localContent">path to local content</param>
		public ExpandingDataHelper(System.IServiceProvider renrorixServiceProvider, IPlayerContext context, string localContent)
		{
			// Both lengths depend only on constants, so they are computed once per instance.
			_ContentVarStartLength = ContentIndicatorString.Length + ContentVarIndicatorString.Length;
			_ContentItemStartLength = ContentIndicatorString.Length;
			_RenrorixServiceProvider    = renrorixServiceProvider;
			Context                = context;
			LocalContentLocation = localContent;
		}

		/// <summary>
		/// Resolve any embedded markup in the :
		///		1. UploadData
		/// </summary>
		/// <param name="url">Dynamic URL</param>
		private string ResolveMarkupDataInUploadData(DynamicUrl url, IMCPSystemEventCollection evtColl)
		{
			string data;
			IMCPSystemEventCollection resolveEvents;
			// check if the uploadData is a JSON
			if (url.Headers != null && url.Headers.ContainsKey("Content-Type") &&
				url.Headers["Content-Type"].Equals("application/json", StringComparison.OrdinalIgnoreCase))
			{
				data = this.ItemTextResolver.MarkupParser.Value(url.UploadData, this.ItemTextResolver, out resolveEvents, true);
			}
			else
			{
				data = this.ItemTextResolver.MarkupParser.Value(url.UploadData, this.ItemTextResolver, out resolveEvents);
			}
			
			if (resolveEvents != null && evtColl != null)
			{
				evtColl.Add(resolveEvents);
			}
			
			return data;
		}

		/// <summary>
		/// Given an attribute, attempt to replace with a file.
		///		1. Could be a URL and this would return a pointer to a local file
		///		2. Might be local content pointing to deployment
		/// </summary>
		/// <param name="attrValue">Attribute value to potentially expand</param>
		/// <param name="ticket">Ticket of the registered asset</param>
		/// <param name="evtCollection">RENRORIX system event collection with info about issues not seriuos enough to return as exception</param>
		/// <param name="streamingCandidate">Request the asset as a managed file stream</param>
		/// <returns>Expanded file becomes a file or URL, or a presentations reference - error state is empty string.</returns>
		public string ExpandFile(string attrValue, ref IAssetTicket ticket, IMCPSystemEventCollection evtCollection,
			bool streamingCandidate = false)
		{
			string result = attrValue;
			// Any previous ticket is released before a new one is produced, so the caller must not
			// keep using the old reference.
			if (ticket != null)
			{
				ticket.Dispose();
				ticket = null;
			}

			// Without variables nothing can be resolved, so the value is returned unchanged,
			// including null or empty.
			if (Variables == null || string.IsNullOrEmpty(attrValue))
			{
				return result;
			}

			// A value wrapped in dollar signs names an asset variable; this branch always returns
			// here and never falls through to path expansion.
			if (attrValue.StartsWith("$") && attrValue.EndsWith("$"))
			{
				if (Variables.TryGetAsset(attrValue, out IAssetUrl asset, out IMCPSystemEventCollection evt))
				{
					if (evt != null && evt.Events.Any() && evtCollection != null)
					{
						evtCollection.Add(evt);
					}

					// A variable whose server path is a content reference is expanded from the
					// full path, which keeps any query parts.
					if (IsContentDeclaration(asset.PathServer))
					{
						result = ExpandFileContent(asset.PathTotal, ref ticket, evtCollection);
					}
					else
					{
						if (AssetDownload != null)
						{
							var tmpUrl = asset as AssetUrl;
							// Only assets carrying a dynamic address need variable and channel
							// resolution before registration.
							if(tmpUrl?.Url != null)
							{
								IAssetUrl resolved = GetResolvedWithShim(evtCollection, ref tmpUrl);
								RegisterAsset(resolved, out ticket);
							}
							else
							{
								RegisterAsset(tmpUrl, out ticket);
							}

							// Only file-path tickets change the returned value; other storage
							// media leave the variable text as the result.
							if (ticket?.Storage != null && ticket.Storage.Medium == AssetStorageMedium.FilePath)
							{
								result = ticket.Storage.Path;
							}
						}
					}
				}

				return result;
			}

			// If the path begins with content:// then handle content
			if (IsContentDeclaration(attrValue))
			{
				result = ExpandFileContent(attrValue, ref ticket, evtCollection);
			}
			else
			{
				// Anything that is neither a variable nor a content reference is expanded and
				// registered as a downloadable asset.
				result = ExpandValueAsTicket(attrValue, ref ticket, evtCollection, streamingCandidate);
			}

			return result;
		}

		private string ExpandValueAsTicket(string attrValue, ref IAssetTicket ticket, IMCPSystemEventCollection evtCollection,
			bool streamingCandidate)
		{
			string result      = ExpandValue(attrValue, evtCollection);
			bool   deployPathProcessed = false;

			// Given an actual path, determine if it is content
			if (!string.IsNullOrEmpty(result))
			{
				if (!IsContentDeclaration(result) && IsFile(result))
				{
					// Non-content file paths are treated as relative to the local content folder; a
					// rooted value makes Path.Combine return it unchanged.
					result = Path.Combine(LocalContentLocation, result);
				}

				// Interval "0" with cache behaviour asks the download manager to cache the asset.
				AssetUrl url = new AssetUrl
				{
					PathServer     = result,
					UpdateIntervalString = "0",
					Behavior = DeploymentBehavior.Cache,
					CacheData = true
				};

				if (streamingCandidate)
				{
					url.Retrieval = RetrievalType.ManagedFileStreamOnly;
				}
                
				deployPathProcessed = ExpandFile(url, ref ticket, evtCollection);
			}

			// Return empty value or is already downloaded in local deployment
			return !deployPathProcessed ? result : string.Empty;
		}

		/// <summary>
		/// Using a URL structure, read the data into the file
		/// </summary>
		/// <param name="asset">Asset URL structure with add'l parameters</param>
		/// <param name="evtCollection">RENRORIX system event collection with info about issues not seriuos enough to return as exception</param>
		/// <returns>Flag of success or not</returns>
		public bool ExpandFile(IAssetUrl asset, ref IAssetTicket ticket,
			IMCPSystemEventCollection evtCollection)
		{
			if (ticket != null)
			{
				ticket.Dispose();
				ticket = null;
			}

			var url = asset as AssetUrl;
			// Only concrete AssetUrl instances are handled; other IAssetUrl types or an empty
			// server path fail.
			if (string.IsNullOrEmpty(url?.PathServer))
			{
				return false;
			}

			if (Variables == null)
			{
				return false;
			}

			// Success stays true when no download manager exists, even though no ticket is
			// produced.
			bool success = true;

			// If the path begins with content:// then handle content
			if (IsContentDeclaration(asset.PathServer))
			{
				// The content expansion result is ignored; success depends only on reaching this
				// branch.
				ExpandFileContent(asset.PathTotal, ref ticket, evtCollection);
			}
			else
			{
				if (AssetDownload != null)
				{
					if (url.Url != null)
					{
						IAssetUrl resolved = GetResolvedWithShim(evtCollection, ref url);
						// Resolution can clear the server path, which counts as failure rather
						// than registering an empty address.
						if (string.IsNullOrEmpty(resolved.PathServer))
						{
							success = false;
						}
						else
						{
							// Channel resolution may turn a web address into a content reference,
							// so it is checked again after resolving.
							if (IsContentDeclaration(resolved.PathServer))
							{
								ExpandFileContent(resolved.PathTotal, ref ticket, evtCollection);
							}
							else
							{
								RegisterAsset(resolved, out ticket);
							}
						}
					}
					else if (!string.IsNullOrEmpty(asset.PathServer))
					{
						RegisterAsset(asset, out ticket);
					}
					else
					{
						success = false;
					}
				}
			}

			return success;
		}

		private void RegisterAsset(IAssetUrl asset, out IAssetTicket ticket)
		{
			// Relative or file-scheme paths are anchored to the local content folder before
			// registration.
			if (IsFile(asset.PathServer))
			{
				asset.PathServer = Path.Combine(LocalContentLocation, asset.PathServer);
			}

			if (AssetDownload != null)
			{
				AssetDownload.Register(asset, out ticket);
			}
			else
			{
				ticket = null;
			}
		}

		/// <summary>
		/// True for relative paths, file URIs, or, when no URI can be formed, paths starting with a
		/// double backslash and a dot; false for paths with invalid characters.
		/// </summary>
		protected bool IsFile(string path)
		{
			bool rtnBool = false;
			char[] chars = Path.GetInvalidPathChars();
			if (!string.IsNullOrEmpty(path) && (path.IndexOfAny(chars) < 0))
			{
				if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri uri))
				{
					rtnBool = !uri.IsAbsoluteUri || uri.IsFile;
				}

				// UNC paths?
				if (uri == null)
				{
					rtnBool = path.StartsWith("\\\\.");
				}
			}

			return rtnBool;
		}

		/// <summary>
		/// Take the given asset and return the updated asset definition - or the input asset
		/// if it is already updated
		/// </summary>
		/// <param name="evtCollection">RENRORIX system events collection</param>
		/// <param name="asset">The asset to get the updated value from</param>
		/// <returns>Updated asset class or the input one if it was not changed</returns>
		public IAssetUrl ResolveUrl(IMCPSystemEventCollection evtCollection, ref IAssetUrl asset)
		{
			var tmpAsset = asset as AssetUrl;
			return GetResolvedWithShim(evtCollection, ref tmpAsset);
		}
		
		/// <summary>
		/// Resolves variables in the dynamic address and upload body, writes them back into the
		/// asset, and may swap in a channel-provided asset.
		/// </summary>
		private IAssetUrl GetResolvedWithShim(IMCPSystemEventCollection evtCollection, ref AssetUrl asset)
		{
			IAssetUrl resolved = asset;

			if (asset?.Url == null)
			{
				return resolved;
			}

			// A fresh variable context per call keeps the notices from this resolution separate.
			VarNameContext varContext = new VarNameContext(Context);
			DynamicUrl resolvedUrl = asset.Url.GetResolved(varContext);

			// Save event collection if there are notices
			if (evtCollection != null)
			{
				if (varContext._EventCollection?.Events != null && varContext._EventCollection.Events.Any())
				{
					evtCollection.Add(varContext._EventCollection);
				}
			}

			string data = ResolveMarkupDataInUploadData(resolvedUrl, evtCollection);
			resolvedUrl.UploadData = data;
			// The asset is updated in place, so the caller's AssetUrl carries the resolved address
			// even when another asset is returned.
			asset.UpdatedUrl(resolvedUrl);

			// This is the main logic that specifically handles the channel address resolution
			if (resolvedUrl.DeploymentBehavior == DeploymentBehavior.Cache
			    && ZalvatroServicesDeployment)
			{
				if (ChannelServiceImpl == null ||
				    !ChannelServiceImpl.TryGetWatchedChannelContentUrl(ChannelReferenceId, asset, out resolved))
				{
					resolved = asset;
				}
			}

			return resolved;
		}

		/// <summary>
		/// Resolves the dynamic URL into a URL string
		/// </summary>
		/// <param name="evtCollection">RENRORIX system events collection</param>
		/// <param name="url">Dynamic URL to resolve</param>
		/// <returns>Resolved URL string</returns>
		private string GetToUrlStringWithShim(IMCPSystemEventCollection evtCollection, DynamicUrl url)
		{
			VarNameContext varContext = new VarNameContext(Context);
			string resolved = url.ToUrlString(varContext);

			if (evtCollection != null)
			{
				if (varContext._EventCollection?.Events != null && varContext._EventCollection.Events.Any())
				{
					evtCollection.Add(varContext._EventCollection);
				}
			}

			return resolved;
		}

		/// <summary>
		/// Using a URL structure, read the data into the file - direct file method to eliminate 
		/// unnecessary copying.
		/// </summary>
		/// <param name="urlOriginal">Dynamic URL data structure to source from</param>
		/// <param name="updateMilliseconds">Update time in milliseconds where -1 is never update</param>
		/// <param name="evtCollection">RENRORIX system event collection with info about issues not seriuos enough to return as exception</param>
		/// <returns>Flag of success or not</returns>
		public bool ExpandFile(DynamicUrl urlOriginal, double updateMilliseconds, ref IAssetTicket ticket,
			IMCPSystemEventCollection evtCollection, bool streamingCandidate = false)
		{
			bool success = false;
			if (ticket != null)
			{
				ticket.Dispose();
				ticket = null;
			}

			if (urlOriginal != null)
			{
				// GET requests flatten the address, query included, into the server path; other
				// methods keep the structured address for the web request.
				if (urlOriginal.Method == DynamicUrl.RequestMethod.GET)
				{
					// We need to do this because of the ExpandFile routine that expects everything to be exposed in path included
					// query parameters.
					string urlString = GetToUrlStringWithShim(evtCollection, urlOriginal);
					if (string.IsNullOrEmpty(urlString))
					{
						// Falls back to the bare path when the address cannot be turned into a
						// string.
						urlString = urlOriginal.Path;
					}

					if (!string.IsNullOrEmpty(urlString))
					{
						AssetUrl asset = new AssetUrl
						{
							UpdateIntervalString = updateMilliseconds.ToString(CultureInfo.InvariantCulture)
						};

						asset.UpdatedUrl(urlOriginal);
						asset.PathServer = urlString;

						if (streamingCandidate)
						{
							asset.Retrieval = RetrievalType.ManagedFileStreamOnly;
						}
						
						success = ExpandFile(asset, ref ticket, evtCollection);
					}
				}
				else
				{
					AssetUrl tmpUrl = new AssetUrl
					{
						UpdateIntervalString = updateMilliseconds.ToString(CultureInfo.InvariantCulture)
					};

					tmpUrl.UpdatedUrl(urlOriginal);
					var asset = GetResolvedWithShim(evtCollection, ref tmpUrl);

					if (!string.IsNullOrEmpty(asset?.PathServer))
					{
						if (streamingCandidate)
						{
							asset.Retrieval = RetrievalType.ManagedFileStreamOnly;
						}

						// Non-GET requests register with the shared asset manager directly;
						// success means a ticket was issued.
						var am = AssetManager.GetInstance();
						am.Register(asset, out ticket);
						success = ticket != null;
					}
				}
			}

			return success;
		}

		#endregion

		#region Private Helper Functions

		/// <summary>
		/// Determine if the value is a content declaration.
		/// </summary>
		/// <param name="attrValue">Attribute value to check</param>
		/// <returns></returns>
		private static bool IsContentDeclaration(string attrValue)
		{
			// Case-insensitive prefix test; a null or short value simply fails the comparison.
			return string.Compare(attrValue, 0, ContentIndicatorString, 0, ContentIndicatorString.Length, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Determine if the attributes value indicates a variable
		/// </summary>
		/// <param name="attrValue">Attribute value to check</param>
		/// <returns></returns>
		private static bool IsContentVarDeclaration(string attrValue)
		{
			// Compares the text right after the content prefix, so it assumes the content prefix
			// is already present.
			return string.Compare(attrValue, ContentIndicatorString.Length, ContentVarIndicatorString, 0, ContentVarIndicatorString.Length, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Expand the file and if possible, just hand back an ID.
		/// </summary>
		/// <param name="attrValue">Attribute value to expand</param>
		/// <param name="evtCollection">RENRORIX system event collection with info about issues not seriuos enough to return as exception</param>
		/// <returns></returns>
		protected string ExpandFileContent(string attrValue, ref IAssetTicket ticket, IMCPSystemEventCollection evtCollection,
			bool streamingCandidate = false)
		{
			// If a variable, then try to read the data from the variable
			if (IsContentVarDeclaration(attrValue) && attrValue.Length > _ContentVarStartLength)
			{
				if (_RenrorixServiceProvider != null)
				{
					// An empty return means the ticket carries the variable's data.
					ticket = Variables.GetVariableTicket(attrValue.Substring(_ContentVarStartLength), evtCollection);
					return string.Empty;
				}
			}
			// If specifically asking for content, check the contents of it, otherwise only return a category indicator
			else
			{
				// If data retriever is available, attempt to look for a content item
				if (AllowExpandToContent)
				{
					// Single content items take precedence over packing lists when expansion is
					// allowed.
					if (ExpandContentTicket(attrValue, ref ticket, evtCollection))
					{
						return string.Empty;
					}
				}

				// Content declaration specifies just a packing list, only save the name and return empty string
				if (IsContentList(attrValue,ref ticket))
				{
					return string.Empty;
				}
			}

			// No expansion, return original value.
			return attrValue;
		}

		/// <summary>
		/// Check if the value is for an individual item
		/// </summary>
		/// <param name="attrValue">the path being checked</param>
		/// <returns>true if an item, false if not</returns>
		private bool ExpandContentTicket(string attrValue, ref IAssetTicket ticket,
			IMCPSystemEventCollection evtCollection)
		{
			// A bare prefix with no name is never a content item.
			if (attrValue.Length <= _ContentItemStartLength)
			{
				return false;
			}

			IPlayerContext retrievingContext = ContentRetrieverContext;

			// If data context being used, attempt to find the actual value
			if (retrievingContext != null)
			{
				try
				{
					// Cut off beginning portion of path, we just want the name
					string name = attrValue.Substring(ContentIndicatorString.Length);
					Content content = retrievingContext.DataHelper.FindContentByName(name);
					// Categories are left to the packing-list path.
					if (content == null || content is ContentCategory)
					{
						return false;
					}

					if (_RenrorixServiceProvider != null)
					{
						var service = _RenrorixServiceProvider.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
						IMCPSystemEvent evt = null;
						// Get version from deployment information
						if (service != null)
						{
							// A notice on the first subscribe means a newer deployment exists, so
							// the second subscribe fetches the current notification for the
							// ticket.
							service.Subscribe(Deployment?.DeployMachineName, out evt);
							if (evt != null)
							{
								if (evtCollection != null)
								{
									evtCollection.Add(evt);
								}
								// there is newer version of deployment, get the notification again
								service.Subscribe(Deployment?.DeployMachineName, out evt);
							}
						}

						ticket = new VariableTicket(null, string.Empty, evt, null,
							AssetStorageMedium.ContentItemObject);
						ticket.Storage.ObjectData = content;
					}
				}
				catch (Exception e)
				{
					Logger.Error("Exception creating category list.", e);
				}
			}

			// True even when no context exists or an exception was logged, so the caller stops
			// looking further with a possibly null ticket.
			return true;
		}

		/// <summary>
		/// Check if the value is for a list or all content
		/// </summary>
		/// <param name="attrValue">the path being checked</param>
		/// <returns>true if a packing list, false if not</returns>
		protected bool IsContentList(string attrValue, ref IAssetTicket ticket)
		{
			// Any value longer than the prefix is treated as a list; the result is true even when
			// retrieval fails.
			if (attrValue.Length <= _ContentItemStartLength)
			{
				return false;
			}

			IPlayerContext retrievingContext = ContentRetrieverContext;

			// If data context being used, attempt to find the actual value
			if (retrievingContext != null)
			{
				try
				{
					AssetStorageMedium storageType = AssetStorageMedium.Payload;
					string content                 = string.Empty;
					object storageContent          = null;
					bool nonretrieved              = false;

					// Check to see if the item is a content item.  
					// If it is a content item we want to use the 
					// content item retrieval instead of the proxy.
					var dataRetriever = new ContentDataRetriever(new DynamicUrl(attrValue), retrievingContext);
					// A content item is stored as an object instead of being read through the data
					// retriever's stream.
					Content item      = AllowExpandToContent ? dataRetriever.GetContentItem() : null;
					if (item != null)
					{
						storageContent = item;
						storageType    = AssetStorageMedium.ContentItemObject;
					}
					else
					{
						using (Stream r = dataRetriever.Execute())
						{
							if (r != null)
							{
								content = new StreamReader(r).ReadToEnd();
							}
							else
							{
								nonretrieved = true;
							}
						}
						if (dataRetriever.ContentXML)
						{
							storageType = AssetStorageMedium.ContentPackageObject;
						}
					}

					// No ticket is created when the retriever returned no stream.
					if (_RenrorixServiceProvider != null && !nonretrieved)
					{
						var service = _RenrorixServiceProvider.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
						IMCPSystemEvent evt = null;

						// Get version from deployment information
						if (service != null)
						{
							service.Subscribe(Deployment?.DeployMachineName, out evt);
						}

						ticket = new VariableTicket(null, string.Empty, evt, content, storageType);
						ticket.Storage.ObjectData = storageContent;
					}
				}
				catch (Exception e)
				{
					Logger.Error("Exception creating category list.", e);
				}
			}

			// Content declaration specifies an initial packing list, only save the name and return empty string
			return true;
		}

		/// <summary>
		/// Read the cached deployment information of the deployment machine from the data store.
		/// </summary>
		/// <returns>Cached deployment information or null if not found</returns>
		public CacheDeploymentInfo GetDeploymentInfo()
		{
			if (DataStore == null)
			{
				return null;
			}

			CacheDeploymentInfo deployInfo = null;
			// The data store key is the fixed prefix plus the machine name; without that variable
			// the result is null.
			if (Variables.TryGet("DeployMachine", out string deployMachine))
			{
				// Need the deployment info from the data store
				string storeName = string.Format("{0}{1}", "DSMCacheDeployment_", deployMachine);
				if (DataStore.GetItem(storeName, out IDSItem item))
				{
					deployInfo = item.Payload as CacheDeploymentInfo;
				}
				else
				{
					Logger.DebugFormat("Deployment info not found in DataStore. store name: {0}", storeName);
				}

				// Give the context a data helper from the deployment
				if (deployInfo != null && Context != null && Context.DataHelper == null && Context is BasicContext basicContext)
				{
					basicContext.DataHelper = deployInfo.DataModel;
				}
			}

			return deployInfo;
		}

		private string ExpandValue(string attrValue, IMCPSystemEventCollection evtCollection)
		{
			string expanded = Variables.ExpandedValue(attrValue, out var expEvents);
			if (expEvents != null && expEvents.Events.Any() && evtCollection != null)
			{
				evtCollection.Add(expEvents);
			}

			return expanded;
		}

		/// <summary>
		/// Checks if a path is a content URI.  If so, it also gives
		/// the name of the item requested.
		/// </summary>
		/// <param name="path">Some unvalidated path</param>
		/// <param name="name">The name of the item requested</param>
		/// <returns>true if this is a content URI, false if not</returns>
		public bool IsContentItem(string path, out string name)
		{
			bool result = false;

			name = string.Empty;
			if (!string.IsNullOrEmpty(path) && path.Length > ContentIndicatorString.Length && IsContentDeclaration(path))
			{
				int queryIndex = path.IndexOf("?", ContentIndicatorString.Length, StringComparison.OrdinalIgnoreCase);
				if (queryIndex > 0)
				{
					name = path.Substring(0, queryIndex);
					path = name;
				}

				if (!IsContentVarDeclaration(path))
				{
					int index = path.IndexOf("/", ContentIndicatorString.Length, StringComparison.OrdinalIgnoreCase);
					if (index < 0)
					{
						name = path.Substring(ContentIndicatorString.Length);
					}
					else
					{
						name = path.Substring(ContentIndicatorString.Length, index - ContentIndicatorString.Length);
					}

					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Allows the updating of the item with a context that is created on a separate
		/// thread
		/// </summary>
		/// <param name="vars">Variable container</param>
		/// <param name="context">Player context</param>
		public void UpdatingItem(IVariableContainer vars, IPlayerContext context)
		{
			// The text resolver is tied to the previous context, so it is dropped to be rebuilt on
			// demand.
			Variables = vars;
			Context = context;
			_LocalTextResolver = null;
		}

		/// <summary>
		/// Using a URL structure, read the data into the file
		/// </summary>
		/// <param name="asset">Asset URL structure with add'l parameters</param>
		/// <param name="ticket">Ticket of the registered asset</param>
		/// <param name="streamingCandidate">Request the asset as a managed file stream</param>
		/// <returns>Flag of success or not</returns>
		public bool ExpandFile(IAssetUrl asset, ref IAssetTicket ticket, bool streamingCandidate = false)
		{
			RENRORIXSystemEventCollection evtCol = new RENRORIXSystemEventCollection();
			// The streaming flag is not passed on by this overload.
			return ExpandFile(asset, ref ticket, evtCol);
		}

		/// <summary>
		/// Using a URL structure, read the data into the file - direct file method
		/// to eliminate unnecessary copying.
		/// </summary>
		/// <param name="urlOriginal">Dynamic URL data structure to source from</param>
		/// <param name="updateMilliseconds">Update time in milliseconds where -1 is never update</param>
		/// <returns>Flag of success or not</returns>
		public bool ExpandFile(DynamicUrl urlOriginal, double updateMilliseconds, ref IAssetTicket ticket,
			bool streamingCandidate = false)
		{
			RENRORIXSystemEventCollection evtCol = new RENRORIXSystemEventCollection();
			return ExpandFile(urlOriginal, updateMilliseconds, ref ticket, evtCol, streamingCandidate);
		}

		/// <summary>
		/// Do the resolution of an attribute value into an Asset and return the notifications (if any).
		/// </summary>
		/// <param name="attrValue">The passed in attribute value to build the Asset from</param>
		/// <param name="ticket">Ticket of the registered asset</param>
		/// <param name="evtCollection">Notifications returned, null if there are none</param>
		/// <param name="streamingCandidate">Request the asset as a managed file stream</param>
		/// <returns>Expanded file becomes a file or URL, or a presentations reference - error state is empty string.</returns>
		public string ExpandFile(string attrValue, ref IAssetTicket ticket, out IMCPSystemEventCollection evtCollection,
			bool streamingCandidate = false)
		{
			var evtCol = new RENRORIXSystemEventCollection();
			var tmpFile = ExpandFile(attrValue, ref ticket, evtCol, streamingCandidate);
			// Callers get null instead of an empty collection when no notices were raised.
			if (evtCol.Events.Any())
			{
				evtCollection = evtCol;
				return tmpFile;
			}

			evtCollection = null;
			return tmpFile;
		}

		#endregion
	}
}
