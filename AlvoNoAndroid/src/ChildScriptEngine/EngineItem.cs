/*
 * Ties a script content item to an EngineComponent that runs a child script engine. Initialize
 * creates the component first and then lets the base class process attributes. URL, SCALEMODE and
 * URLUPDATEINTERVAL are written through properties that forward to the component. A deployment URL
 * comes either from a URL attribute or from a channel subscription, and the two overwrite each
 * other. When the value depends on variables, a change handler is registered; it recomputes the
 * URL and asks the component to fetch the deployment again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.RENRORIXDownload;
using ContentManager.DataModel;
using ZalvaTro.Serialization;

using Common.Component;
using Common.DataManagement;
using Common.Engine;

namespace AlvoNo.ChildScriptEngine
{
	/// <summary>
	/// Script content item that exposes the engine component's URL and scaling as attributes.
	/// </summary>
	public class EngineItem : AlvoNoScreenContentItem
	{
		#region - Attributes -
		/// <summary>
		/// Writes the interval back as a string on the current Url; with no Url it is dropped and
		/// reads as 0.
		/// </summary>
		public int UrlUpdateInterval { get { return Url?.UpdateInterval ?? 0; } set { if (Url != null) { Url.UpdateIntervalString = value.ToString(); } } }
		public IAssetUrl Url { get { return _Component?.Url; } set { if (_Component != null) { _Component.Url = value; } } }
		public bool MaintainAspectRatio { get { return _Component?.MaintainAspectRatio ?? false; } set { if (_Component != null) { _Component.MaintainAspectRatio = value; } } }
		#endregion

		#region Constructor
		private EngineComponent _Component;
		private string _UrlAtributeString;
		private string _SubscriptionGuidAtributeString;
		private string _ChannelReferenceString;
		/// <summary>
		/// Set by either subscription attribute and consumed once in ProcessSortedAttributes.
		/// </summary>
		private bool _SubscriptionParamsChanged;

		public EngineItem(IGameScreen gameScreen,
										IContentItem parent,
										IContentItemNotify notify,
										IMCPContentMgr mgr) :
			base(gameScreen, parent, notify, mgr)
		{
		}
		#endregion

		#region  -  Properties  -
		public override RENRORIX.Contracts.IMCPGameComponent GetComponent()
		{
			return _Component;
		}

		/// <summary>
		/// NAME is upper-cased to form the component name, or empty if absent. The component is
		/// created before base.Initialize because the forwarding properties do nothing while it is
		/// null. 2020 and 1180 are passed as its starting width and height. It is attached to the
		/// item's screen, or the default screen if there is none, and fetches its deployment only
		/// after the data helper is set.
		/// </summary>
		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			string basename = string.Empty;
			IScriptAttribute nameobj;
			if (attributelist.TryGetValue("NAME", out nameobj) && (nameobj != null) && (false == string.IsNullOrEmpty(nameobj.Value)))
			{
				basename = nameobj.Value.ToUpper();
			}
			_Component = new EngineComponent(AttachedScreen, _ContentMgr, basename, AttachedScreen?.Scaler as PanelScaler, 2020, 1180);
			var parseStatus = base.Initialize(attributelist);

			if (_Component != null)
			{
				var screen = AttachedScreen;
				if (screen != null)
				{
					_Component.AddComponent(screen);
				}
				else
				{
					_Component.AddComponent(RENRORIXGameEngine.DefaultScreen);
				}
				_Component.Initialized = true;
				_Component.SetDataHelper(DataHelper);
				_Component.GetDeployment();
			}
			return parseStatus;
		}
		#endregion

		#region - Process Attributes-
		//Optional attributes
		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			var results = ParseAttributeStatus.Unknown;
			// An empty name returns Unknown, and so does an unparsable URLUPDATEINTERVAL value.
			if (string.IsNullOrEmpty(name))
			{
				return results;
			}

			// Exceptions from any handler are logged, and the status already set is returned.
			try
			{
				switch (name)
				{
					case "URL":
						ProcessUrlAttribute(attribute.Value);
						results = ParseAttributeStatus.Handled;
						break;

					case "URLUPDATEINTERVAL":
						int lUpdateInterval;
						if (VariableContainer.TryParseExpandedDuration(attribute.Value, out lUpdateInterval))
						{
							UrlUpdateInterval = lUpdateInterval;
							results = ParseAttributeStatus.Handled;
						}
						break;

					case "SCALEMODE":
						ProcessScaleMode(attribute.Value);
						results = ParseAttributeStatus.Handled;
						break;

					// The subscription attributes only record their values; resolving them waits
					// for ProcessSortedAttributes so both the GUID and the channel reference are
					// present, whichever order they arrive in.
					case "CHANNELSUBSCRIPTIONGUID":
						_SubscriptionGuidAtributeString = attribute.Value;
						_SubscriptionParamsChanged = true;
						results = ParseAttributeStatus.Handled;
						break;
					case "CHANNELREFERENCEID":
						_ChannelReferenceString = attribute.Value;
						_SubscriptionParamsChanged = true;
						break;
					default:
						results = ParseAttributeStatus.Unhandled;
						break;
				}
			}
			catch (Exception e)
			{
				_Log.Error($"Engine Item exception parsing: {name}.", e);
			}
			return results;
		}

		protected override void ProcessSortedAttributes()
		{
			if (_SubscriptionParamsChanged)
			{
				_SubscriptionParamsChanged = false;
				ProcessSubscriptionGuid();
			}

			base.ProcessSortedAttributes();
		}

		/// <summary>
		/// Clears the stored URL attribute, so a later URL-variable change will not overwrite the
		/// subscription. With no GUID, variables or data helper, Url is cleared. Otherwise the GUID
		/// is expanded only to collect the variable events it depends on, and the URL is taken from
		/// the channel service for the channel reference. If the service or channel is missing, Url
		/// is left null.
		/// </summary>
		private void ProcessSubscriptionGuid()
		{
			_UrlAtributeString = string.Empty;

			if (string.IsNullOrEmpty(_SubscriptionGuidAtributeString) || Variables == null || string.IsNullOrEmpty(_SubscriptionGuidAtributeString)
				|| DataHelper == null)
			{
				Url = null;
				return;
			}

			IMCPSystemEventCollection subscriptionExpandedEventList;
			ItemTextResolver.MarkupParser.Value(_SubscriptionGuidAtributeString, ItemTextResolver,  out subscriptionExpandedEventList);

			var serviceProvider = RENRORIXGameEngine.RENRORIXLocalServiceProvider?.GetService(typeof(IServiceProvider)) as IServiceProvider;
			var channelService = serviceProvider?.GetService(typeof(IChannelService)) as IChannelService;
			IAssetUrl newAsset = null;
			channelService?.TryGetWatchedChannelDeploymentUrl(_ChannelReferenceString, out newAsset);
			Url = newAsset;
			if (subscriptionExpandedEventList.Events.Any())
			{
				// Registers under the same "FilenameField" key as the URL path, so at most one of
				// the two handlers applies to the component.
				_Component?.ECHelper.Add("FilenameField", subscriptionExpandedEventList, OnSubscriptionVarChg);
			}
		}

		private void OnSubscriptionVarChg(IMCPSystemEventCollection collection)
		{
			ProcessSubscriptionGuid();
			_Component?.GetDeployment();
		}

		/// <summary>
		/// Accepts two forms. A value wrapped in dollar signs is looked up as an asset variable,
		/// and its events are collected. Any other value is expanded as markup and must then parse
		/// as JSON describing a DynamicUrl, which is merged into a copy of the current Url. Either
		/// form goes through DataHelper.ResolveUrl. If the lookup or the JSON parse fails, Url is
		/// unchanged, but change events are still registered.
		/// </summary>
		private void ProcessUrlAttribute(string attributeValue)
		{
			// A URL attribute replaces any subscription GUID, so a pending subscription does not
			// later override it.
			_SubscriptionGuidAtributeString = string.Empty;
			_UrlAtributeString = attributeValue;
			if (Variables == null || string.IsNullOrEmpty(attributeValue) || DataHelper == null)
			{
				return;
			}
			IMCPSystemEventCollection eventList = new Common.Engine.RENRORIXSystemEventCollection();
			if (attributeValue.StartsWith("$") && attributeValue.EndsWith("$"))
			{
				IAssetUrl asset;
				IMCPSystemEventCollection assetEvents;
				if (Variables.TryGetAsset(attributeValue, out asset, out assetEvents))
				{
					if (assetEvents != null && assetEvents.Events.Any())
					{
						eventList.Add(assetEvents);
					}
					var newAsset = DataHelper.ResolveUrl(eventList, ref asset);
					SetUrlFromAttribute(newAsset);
				}
			}
			else
			{
				DynamicUrl url;
				var valueString = ItemTextResolver.MarkupParser.Value(attributeValue, ItemTextResolver, out eventList);
				if (ZalvaTro.Serialization.JsonSerializer.TryParseJsonString(valueString, out url))
				{
					var uriAsset = new AssetUrl(Url);
					uriAsset.UpdatedUrl(url);
					IAssetUrl uriAssetUrl = uriAsset;
					var newAsset = DataHelper.ResolveUrl(eventList, ref uriAssetUrl);
					SetUrlFromAttribute(newAsset);
				}
			}
			if (eventList.Events.Any())
			{
				_Component?.ECHelper.Add("FilenameField", eventList, OnUrlVarChanged);
			}
		}

		/// <summary>
		/// A null asset leaves Url as it is. Retrieval is Managed when the upper-cased PathServer
		/// contains FWISERVICES, so the match ignores case, and Unmanaged otherwise.
		/// </summary>
		private void SetUrlFromAttribute(IAssetUrl asset)
		{
			if (asset == null)
			{
				return;
			}

			var pathserver = asset.PathServer?.ToUpper();
			if (!string.IsNullOrEmpty(pathserver) && pathserver.Contains("FWISERVICES"))
			{
				asset.Retrieval = RetrievalType.Managed;
			}
			else
			{
				asset.Retrieval = RetrievalType.Unmanaged;
			}
			Url = asset;
		}

		private void OnUrlVarChanged(IMCPSystemEventCollection collection)
		{
			ProcessUrlAttribute(_UrlAtributeString);
			_Component?.GetDeployment();
		}

		/// <summary>
		/// Matches enum names ignoring case. CropToFill, ScaleToFill, Fit and FitNoEnlarge keep the
		/// aspect ratio. Stretch, NativeSize, an empty value and any unknown value fill the area.
		/// </summary>
		public void ProcessScaleMode(string attributeValue)
		{
			if (string.IsNullOrEmpty(attributeValue))
			{
				MaintainAspectRatio = false;
				return;
			}

			//CropToFill
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.CropToFill), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = true;
				return;
			}

			//Stretch
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.Stretch), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = false;
				return;
			}

			//ScaleToFill
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.ScaleToFill), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = true;
				return;
			}

			//NativeSize
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.NativeSize), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = false;
				return;
			}

			//Fit
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.Fit), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = true;
				return;
			}

			//FitNoEnlarge
			if (attributeValue.Equals(Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.FitNoEnlarge), StringComparison.InvariantCultureIgnoreCase))
			{
				MaintainAspectRatio = true;
				return;
			}

			MaintainAspectRatio = false;
		}
		#endregion

		#region - Transitions -
		public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			return ParseAttributeStatus.Unhandled;
		}
		#endregion

		#region IDisposable interface

		/// <summary>
		/// Disposes the component before the base item, so the engine it hosts is released while
		/// the item still exists.
		/// </summary>
		public override void Dispose()
		{
			_Component?.Dispose();
			_Component = null;
			base.Dispose();
		}

		#endregion
		/// <summary>
		/// Always false.
		/// </summary>
		public override bool Done { get { return false; } }
	}
}
