/*
 * Wraps a progressive receiver component as a scriptable content item. Script attributes are
 * parsed into fields first, and values a live receiver can take at once are also pushed to it,
 * while a changed TIMEOUT sets RecreateComponent instead. ProcessSortedAttributes then obtains a
 * receiver from a ProgressiveComponentFactory when none exists or a rebuild is flagged, releasing
 * the old listener first, and copies the stored settings onto it. GetComponent returns that
 * receiver, so Done and the other base-class state follow it, and Dispose releases the listener
 * and then the factory once its count is zero or less.
 */
using System;
using RENRORIX;
using RENRORIX.Contracts;
using System.Collections.Concurrent;

namespace AlvoNo
{
  public class ZalvaTroProgressiveItem : IOEventProgressiveItem
  {
    /// <summary>
    /// Created on the first CreateProgressiveComponent call and kept for the item's life; it
    /// supplies the receiver and is disposed only when its Count reaches zero.
    /// </summary>
    private ProgressiveComponentFactory _ProgressiveReceiversFactory;
    protected ProgressiveReceiverComponent _ProgressiveReceiver;
    protected float _Timeout;
    /// <summary>
    /// Seeded from the plugin config at construction and overridable by STALETIMEOUT; it reaches
    /// the receiver as MulticastTimeout.
    /// </summary>
    protected uint _StaleTimeout;

    public float Timeout
    {
      get { return _Timeout; }
      set { _Timeout = value; }
    }

    public uint StaleTimeout
    {
      get { return _StaleTimeout; }
      set { _StaleTimeout = value; }
    }
    /// <summary>
    /// Both strings are kept here and applied to each new receiver in ProcessSortedAttributes, so
    /// values parsed before a receiver exists still take effect.
    /// </summary>
    string _ProgressiveRules = String.Empty;
    string _SourceIpAddresses = String.Empty;

    /// <summary>
    /// Description
    /// This is the AlvoNoContentItem X contructor.
    /// </summary>
    /// <param name="gameScreen"></param>
    /// <param name="parent"></param>
    /// <param name="notify"></param>
    /// <param name="mgr"></param>
    public ZalvaTroProgressiveItem(RENRORIX.Contracts.IGameScreen gameScreen, RENRORIX.Contracts.IContentItem parent,
        RENRORIX.Contracts.IContentItemNotify notify, RENRORIX.Contracts.IMCPContentMgr mgr)
        : base(gameScreen, parent, notify, mgr)
    {
      GetValuesFromConfigFile();
    }

    private void GetValuesFromConfigFile()
    {
      if (GameInterface.AlvoNoConfigInfo != null)
      {
        StaleTimeout = GameInterface.AlvoNoConfigInfo.StaleTimeout;
      }
    }

    public override RENRORIX.Contracts.IMCPGameComponent GetComponent()
    {
      return _ProgressiveReceiver;
    }

    /// <summary>
    /// ParseCustomAttribute - parse the script attribute to configure this item
    /// </summary>
    /// <param name="name"></param>
    /// <param name="attribute"></param>
    /// <returns></returns>
    public override RENRORIX.Contracts.ParseAttributeStatus ParseCustomAttribute(string name, RENRORIX.Contracts.IScriptAttribute attribute)
    {
      RENRORIX.Contracts.ParseAttributeStatus status = RENRORIX.Contracts.ParseAttributeStatus.NotHandled;
      String thisMethod = this.GetType().ToString();
      // ValidAttributeValue rejects only a null or empty value, so an empty attribute returns
      // NotHandled before any case runs.
      if (!ValidAttributeValue(thisMethod, name, attribute))
        return status;
      switch (name)
      {

        case "SOURCEIPADDRESSES":
          if (!string.IsNullOrEmpty(attribute.Value))
          {
            // The stored value is upper-cased for the check but the incoming one is not: with
            // stored "a", an incoming "A" counts as unchanged and is skipped, while an incoming
            // "a" is reapplied.
            if (_SourceIpAddresses.ToUpper() != attribute.Value)
            {
              _SourceIpAddresses = attribute.Value;
              if (_ProgressiveReceiver != null)
              {
                _ProgressiveReceiver.SourceIpAddresses = _SourceIpAddresses;
              }
            }
          }
          status = RENRORIX.Contracts.ParseAttributeStatus.Success;
          break;

        case "TIMEOUT":
          uint hVal;
          // The value must parse as a uint: "30" becomes 30.0 in the float Timeout, while "-1" or
          // "1.5" fail and leave NotHandled. A changed value flags a rebuild because Timeout
          // reaches the factory only when a receiver is created.
          if (uint.TryParse(attribute.Value, out hVal))
          {
            if (this.Timeout != hVal)
            {
              this.Timeout = hVal;
              this.RecreateComponent = true;
            }
            status = RENRORIX.Contracts.ParseAttributeStatus.Success;
          }
          break;

        case "STALETIMEOUT":
          uint staleVal;
          if (uint.TryParse(attribute.Value, out staleVal))
          {
            if (this.StaleTimeout != staleVal)
            {
              this.StaleTimeout = staleVal;
            }
            status = RENRORIX.Contracts.ParseAttributeStatus.Success;
            // Unlike TIMEOUT, a new stale timeout is pushed straight to the live receiver, so no
            // rebuild is needed.
            if (_ProgressiveReceiver != null)
            {
              _ProgressiveReceiver.MulticastTimeout = this.StaleTimeout;
            }
          }
          break;

        case "TRIGGERWINS":
          // With no receiver yet the win trigger is dropped, but Success is still returned.
          if (_ProgressiveReceiver != null)
          {
            _ProgressiveReceiver.TriggerWins(attribute.Value);
          }
          status = RENRORIX.Contracts.ParseAttributeStatus.Success;
          break;

        case "PROGRESSIVERULES":
          // Only stored here, and the status stays NotHandled; the rules reach the receiver
          // through SetRules when ProcessSortedAttributes runs.
          _ProgressiveRules = attribute.Value;
          break;
        case "DURATION": // Duration is provided by the IOEventProgressiveItem base; don't report it as invalid.
          break;
        default:
          status = RENRORIX.Contracts.ParseAttributeStatus.Invalid;
          break;
      }
      return status;
    }

    public override RENRORIX.Contracts.ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
    {
      var retVal = base.Initialize(attributelist);
      // The receiver is marked initialized only after base initialization; with no receiver yet
      // nothing is flagged.
      if (_ProgressiveReceiver != null)
      {
        _ProgressiveReceiver.Initialized = true;
      }

      return retVal;
    }

    /// <summary>
    /// ZalvaTroProgressiveItem supports the same sort of stuff as the base <see cref="IOEventProgressiveItem"/>, so delegate to base.Alter.
    /// </summary> 
    public override RENRORIX.Contracts.ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
    {
      return base.Alter(attributelist);
    }

    /// <summary>
    /// The item draws nothing, so there is nothing to transition.
    /// </summary>
    public override RENRORIX.Contracts.ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
    {
      return RENRORIX.Contracts.ParseAttributeStatus.Success;
    }

    protected override void ResetSortedAttributes()
    {
      base.ResetSortedAttributes();

      // Clears the rebuild flag so only a TIMEOUT change parsed after this reset can force a new
      // receiver.
      this.RecreateComponent = false;
    }

    /// <summary>
    /// ProcessSortedAttributes is used when we have received an <A NAME= line
    /// that defines the Start of this Content Item.  It is overridden in derived
    /// classes to perform specific functions for that type of item.
    /// </summary>
    protected override void ProcessSortedAttributes()
    {
      base.ProcessSortedAttributes();

      // The old receiver is released before a new one is requested, so two receivers are never
      // live on the same port.
      if (RecreateComponent || _ProgressiveReceiver == null)
      {
        if (_ProgressiveReceiver != null)
        {
          // The listener is removed under the old receiver's AppIdentifier; the null-conditional
          // chain passes a null key instead of throwing when the config is missing.
          _ProgressiveReceiversFactory?.RemoveListener(_ProgressiveReceiver?._Config?.AppIdentifier);
          _ProgressiveReceiver = null;
        }

        CreateProgressiveComponent();

        // If creation failed the receiver stays null and the next ProcessSortedAttributes call
        // tries again.
        if (_ProgressiveReceiver != null)
        {
          // Attaches the receiver to the engine's default screen and copies across the stored
          // source addresses, stale timeout, rules, notify target, text resolver and data helper.
          _ProgressiveReceiver.SourceIpAddresses = _SourceIpAddresses;
          _ProgressiveReceiver.AddComponent(RENRORIXGameEngine.DefaultScreen);
          _ProgressiveReceiver.MulticastTimeout = this.StaleTimeout;
          _ProgressiveReceiver.SetRules(_ProgressiveRules);
          _ProgressiveReceiver.SetScriptHandler(this._Notify, this.ItemTextResolver);

          _ProgressiveReceiver.DataHelper = this.DataHelper;
        }
      }
    }

    private void CreateProgressiveComponent()
    {
      _Log.Info("Progressive Receiver Component - trying to find one in factory");

      try
      {
        // One factory per item, bound to the screen and content manager given at construction.
        if (_ProgressiveReceiversFactory == null)
        {
          _ProgressiveReceiversFactory = new ProgressiveComponentFactory(this.AttachedScreen, _ContentMgr);
        }

        // Port, network interface, Timeout, multicast address and message type come from the base
        // item; the factory then exposes the resulting receiver through ProgressiveComponent.
        _ProgressiveReceiversFactory.AddProgressiveComponent(this.Port, this.NetworkInterface, this.Timeout, this.MulticastIPAddress, this.MessageType);
        _ProgressiveReceiver = _ProgressiveReceiversFactory.ProgressiveComponent;
      }
      catch (System.Exception excep)
      {
        // Any exception is logged with the network interface and leaves the receiver null.
        _Log.Error(String.Format("Could not find or create a progressive receiver component. Probably bad configuration. NetworkInterface: {0}", this.NetworkInterface), excep);
        _ProgressiveReceiver = null;
      }
    }

    public override void Dispose()
    {
      // Only an item that both created a factory and holds a receiver releases its listener.
      if (_ProgressiveReceiversFactory != null && _ProgressiveReceiver != null)
      {
        this._ProgressiveReceiversFactory.RemoveListener(_ProgressiveReceiver?._Config?.AppIdentifier);

        // The factory is disposed once its Count is zero or less; while listeners remain it is
        // left alive.
        if (_ProgressiveReceiversFactory?.Count <= 0)
        {
          this._ProgressiveReceiversFactory?.Dispose();
        }
      }

      base.Dispose();
    }
  }
}
