/*
 * Listens for multicast network messages through a receiver component and turns each message into
 * a global script event named after the data source. It can also fire a subscribed system event
 * for each message. The component is built lazily in ProcessSortedAttributes from the base item's
 * network settings, and it is rebuilt when RecreateComponent is set. DATASOURCE and
 * SOURCEIPADDRESSES are passed to the component if it already exists, or stored until it is made.
 * The item reports Done after the first matching message, while events keep firing for every
 * message.
 */
using RENRORIX.Component;
using RENRORIX.Contracts;
using CommonShared;
using System;
using System.Collections.Concurrent;
using RENRORIX.Contracts.BaseClasses;
using Lidgren.Network;
using System.Net.Sockets;
using static ContentManager.ContentRenderer;

namespace RENRORIX.ContentItem
{
	/// <summary>
	/// Content item that triggers events whenever a multicast message is received
	/// </summary>
	internal class MulticastDataReceiverItem : IOEventItem
	{
		protected float _Timeout = 0;
		public float Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; }
		}
		public string EventString => _EventToListen;
		protected MulticastDataReceiverComponent _MulticastDataReceiverComponent;
		protected IMCPSystemEvent _SystemEvent;
		string _SourceIpAddresses = string.Empty;
		string _EventToListen = string.Empty;
		protected string _DataSourceName = string.Empty;
		private bool _Done = false;

		public MulticastDataReceiverItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent, RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr contentMgr)
			: base(gameScreen, parent, notify, contentMgr)
		{
		}

		public override bool Done { get { return _Done; } }

		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			var ret = ParseAttributeStatus.NOT_PARSED;

			// Names other than the two handled here return NOT_FOUND, so the remaining attributes
			// are left to other handlers.
			if (!ValidAttributeValue(this.GetType().ToString(), name, attribute)) return ret;

			switch (name)
			{
				case "DATASOURCE":
					if (!string.IsNullOrEmpty(attribute.Value))
					{
						_DataSourceName = attribute.Value;

						// Subscribing under the data source name gives _SystemEvent, which
						// ProcessMessage fires for each received message. Without an event
						// notifier, no system event is raised.
						if (this.RENRORIXGameEngine.RENRORIXSystemEventNotify != null)
							this.RENRORIXGameEngine.RENRORIXSystemEventNotify.Subscribe(_DataSourceName, out _SystemEvent);

						// Before the first ProcessSortedAttributes there is no component yet; it is
						// given the data source when it is made.
						_MulticastDataReceiverComponent?.SetDataSource(attribute.Value);
						ret = ParseAttributeStatus.PARSED;
					}
					break;
				case "SOURCEIPADDRESSES":
					if (!string.IsNullOrEmpty(attribute.Value))
					{
						if (this._SourceIpAddresses.ToUpper() != attribute.Value)
						{
							this._SourceIpAddresses = attribute.Value;

							if (this._MulticastDataReceiverComponent != null)
							{
								this._MulticastDataReceiverComponent.SourceIpAddresses = this._SourceIpAddresses;
							}
						}
						
						ret = ParseAttributeStatus.PARSED;
					}
					break;

				default:
					ret = ParseAttributeStatus.NOT_FOUND;
					break;
			}
			return ret;
		}

		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			ParseAttributeStatus status = base.Initialize(attributelist);

			// This dereferences the component without a null check, so it must already exist by
			// the time base.Initialize returns.
			this._MulticastDataReceiverComponent.Initialized = true;

			return status;
		}

		public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			return base.Alter(attributelist);
		}

		/// <summary>
		/// The receiver shows nothing, so it has no transition.
		/// </summary>
		public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			return ParseAttributeStatus.UnSupported;
		}

		public override IMCPGameComponent GetComponent()
		{
			return this._MulticastDataReceiverComponent;
		}

		public override void Dispose()
		{
			if (this._MulticastDataReceiverComponent != null)
				this._MulticastDataReceiverComponent.Dispose();

			this._MulticastDataReceiverComponent = null;
			base.Dispose();
		}

		protected override void ResetSortedAttributes()
		{
			base.ResetSortedAttributes();

			// Clearing RecreateComponent on each reset means the existing component is rebuilt
			// only when the new attribute set asks for it again.
			RecreateComponent = false;
		}

		protected override void ProcessSortedAttributes()
		{
			base.ProcessSortedAttributes();

			if (RecreateComponent || _MulticastDataReceiverComponent == null)
			{
				if (_MulticastDataReceiverComponent != null)
				{
					_MulticastDataReceiverComponent.Dispose();
					_MulticastDataReceiverComponent = null;
				}

				// An Unknown message type is replaced with DebugMessage before the component is
				// constructed.
				if (MessageType == NetIncomingMessageType.Unknown)
					MessageType = NetIncomingMessageType.DebugMessage;

				_MulticastDataReceiverComponent = new MulticastDataReceiverComponent(AttachedScreen, _ContentMgr, Port, NetworkInterface, Timeout, MulticastIPAddress, UseEncryption, EncryptionAlgorithm, MessageType);
				this._MulticastDataReceiverComponent.SourceIpAddresses = this._SourceIpAddresses;
				if (!string.IsNullOrEmpty(_DataSourceName))
					_MulticastDataReceiverComponent.SetDataSource(_DataSourceName);

				// The callbacks are attached after the component is added to the default screen,
				// so messages arriving in between would not reach this item.
				_MulticastDataReceiverComponent.AddComponent(RENRORIXGameEngine.DefaultScreen);

				_MulticastDataReceiverComponent.OnMessageReceived = MessageReceived;
				_MulticastDataReceiverComponent.OnRawPacketReceived = MessageReceivedinBytes;

			}
		}

		public void MessageReceived(string message)
		{
			ProcessMessage(message);
		}

		public void MessageReceivedinBytes(byte[] messageInBytes)
		{
			// Bytes are decoded with the platform default encoding. A decoding failure is logged
			// and the packet is dropped without raising events.
			string stringMessage = string.Empty;
			try
			{
				stringMessage = System.Text.Encoding.Default.GetString(messageInBytes);
			}
			catch(Exception ex)
			{
				this._Log.Error("could not convert incoming packet to string", ex);
				return;
			}
			ProcessMessage(stringMessage);
		}

		/// <summary>
		/// Builds one global event named after the data source and triggers it for every message.
		/// When _EventToListen is empty, any message sets _Done; otherwise only a case-insensitive
		/// match does. _Done never resets in this item.
		/// </summary>
		private void ProcessMessage(string message)
		{
			ConcurrentBag<IScriptEventData> data = new ConcurrentBag<IScriptEventData>();
			data.Add(new ScriptEventDataImpl(ScopeType.GLOBAL)
			{
				Name = this._DataSourceName,
				Scope = ScopeType.GLOBAL
			});

			if (!_Done)
			{
				if (string.IsNullOrEmpty(this._EventToListen) || string.Equals(message, this._EventToListen, StringComparison.InvariantCultureIgnoreCase))
				{
					_Done = true;
				}
			}
			_Notify.TriggerEvents(data);

			if (_SystemEvent != null)
				_SystemEvent.TriggerEvent();

			_Log.Info(string.Format("Processing Receive Event: \"{0}\".", message));
		}

		/// <summary>
		/// STARTED and STOPPED both write an end record, and EXPANDED writes a start record, each
		/// only when content-play logging is on. The status is then passed to the base handler in
		/// every case.
		/// </summary>
		public override void StatusUpdateFunction(GameComponent gc)
		{
			if (gc is MulticastDataReceiverComponent)
			{
				switch (gc.StatusCode)
				{
					case MEDIA_STARTED:
					case MEDIA_STOPPED: //Needed to stop logging the content
						if (LogContentPlay)
							_ProofOfPlayLog.WriteItemEndLog(Name);
						break;

					case ContentManager.ContentRenderer.EXPANDED:
						if (LogContentPlay)
							_ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
						break;
				}
			}

			base.StatusUpdateFunction(gc);
		}
	}
}
