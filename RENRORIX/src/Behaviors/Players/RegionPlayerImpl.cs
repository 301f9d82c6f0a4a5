/*
 * Carries out script commands aimed at one region. Text arguments are parsed, and unreadable ones
 * are logged as script warnings. Valid values become one of three things: a single attribute
 * passed to SendAttribute, an attribute dictionary applied through PanelItem.Alter or
 * PanelItem.Transition, or a region command handed to NotifyOfCommand. A RegionPlayerPropertySet
 * supplied by the caller holds the snapshot that the Clear methods restore and the manipulation
 * flags that the SetCan methods change. Setters that move the origin also shift Left or Top by the
 * same amount, so the gap between position and origin is kept.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;

using ZalvaTro.Contracts.Players;

using static Logging;

using RENRORIX.Contracts;
using RENRORIX.ContentItem;
using ContentManager.DataModel;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;

using Microsoft.Xna.Framework;

namespace RENRORIX.Behaviors.Players
  {
  public class RegionPlayerImpl : PanelImpl, IRegionPlayer
    {
    //===========================
    //===== public properties ======
    //===========================
    readonly RegionPlayerPropertySet _RuntimeProperties;
    /// <summary>
    /// Returns the same instance passed to the constructor, so anyone holding it sees the Can flag
    /// changes made by the setters below.
    /// </summary>
    public RegionPlayerPropertySet RuntimeProperties
      {
      get
        {
        return _RuntimeProperties;
        }
      }

    //===========================
    //======== public methods ==========
    //===========================

    public void ResetRegionDefaults()
      {
      // Retakes the snapshot from PanelItem's current geometry, so later Clear calls restore to
      // this moment rather than to the earlier snapshot.
      _RuntimeProperties.ResetDefaults(PanelItem);
      }

    //==========================
    //====== constructors ========
    //==========================

    public RegionPlayerImpl(RegionPlayerPropertySet runtimeProperties, IPanelCollectionItem panelItem)
      : base(panelItem)
      {
      // Keeps the caller's instance and takes no snapshot of its own, so the Original values are
      // whatever the set captured when it was built or last reset.
      _RuntimeProperties = runtimeProperties;
      }
    //==========================
    //==== IRegionPlayer Implementation ===
    //==========================
    public bool SetCanRotate(string argValue)
      {
      bool rValue;
      // Boolean.TryParse accepts only "true" or "false" in any letter case, with surrounding
      // whitespace allowed; "1" or "yes" fails and leaves the flag unchanged.
      if (!Boolean.TryParse(argValue, out rValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set CanRotate. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // Only the flag in the shared property set changes; no attribute is sent, so the effect
      // depends on code that reads CanRotate.
      _RuntimeProperties.CanRotate = rValue;
      return true;
      }
    public bool SetCanDrag(string argValue)
      {
      bool rValue;
      if (!Boolean.TryParse(argValue, out rValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set CanDrag. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      _RuntimeProperties.CanDrag = rValue;
      return true;
      }
    public bool SetCanZoom(string argValue)
      {
      bool rValue;
      if (!Boolean.TryParse(argValue, out rValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set CanZoom. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      _RuntimeProperties.CanZoom = rValue;
      return true;
      }
    public bool SetCanSize(string argValue)
      {
      bool rValue;
      if (!Boolean.TryParse(argValue, out rValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set CanSize. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      _RuntimeProperties.CanSize = rValue;
      return true;
      }
    public bool SetLeft(string argValue)
      {
      double doubleValue;
      // Parsing follows the current culture, while the outgoing text always uses the invariant
      // culture's '.' separator.
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Left. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // The script value goes through AdjustOriginX before it becomes the Left attribute, so the
      // stored Left can differ from the script's number.
      doubleValue = AdjustOriginX(doubleValue);

      // The result of the send is the result of the call.
      return SendAttribute(AttriLeft, doubleValue.ToString(CultureInfo.InvariantCulture));
      }
    public bool SetOriginLeft(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set OriginLeft. Argument value \"{0}\" not understood.", argValue));
        return false;
        }

      // Note: Left is a property of an element not the origin.
      // So when we change the left relative to the origin, we need to adjust the left to cancel out the change.
      // left = x - origin.X. 
      // new = x - newOrigin.X
      // delta.left = new - left = newOrigin.X - origin.X
      // new.left = left + delta.left

      // if the current origin.x is 50, and the left is 100 and we need to change the origin to 75.
      // the new left would have to be 125. That way, x - 75 = x - 50
      var deltaLeft = doubleValue - PanelItem.Origin.X;
      // Built from the stored Position.X directly and does not pass through AdjustOriginX, unlike
      // SetLeft.
      var newLeft = PanelItem.Position.X + deltaLeft;
      // Left is sent before OriginLeft, and only the OriginLeft send decides the return value; the
      // result of this send is dropped.
      SendAttribute(AttriLeft, newLeft.ToString(CultureInfo.InvariantCulture));

      return SendAttribute(AttriOriginLeft, doubleValue.ToString(CultureInfo.InvariantCulture));
      }
    public void ClearLeft()
      {
      // Restores the Left captured in the property set, sent as stored and not through
      // AdjustOriginX; the send result is discarded.
      SendAttribute(AttriLeft, _RuntimeProperties.OriginalLeft.ToString(CultureInfo.InvariantCulture));
      }

    public bool SetRight(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Right. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // With no PanelItem, nothing is sent and the call still returns true.
      if (PanelItem != null)
        {
        var parentItem = PanelItem.ParentItem as IPanelCollectionItem;
        // Right needs the parent's width, so a parent that is not an IPanelCollectionItem fails
        // the call.
        if (parentItem == null)
          {
          Logger.Warn(string.Format("Script error. Unable to set Right since no parent. Argument value \"{0}\" not set.", argValue));
          return false;
          }
        // Right is measured from the parent's right edge: a parent width of 800, an own width of
        // 200 and a right of 50 give a left of 550 before AdjustOriginX.
        double adjustedLeft = parentItem.Width - PanelItem.Width - doubleValue;

        adjustedLeft = AdjustOriginX(adjustedLeft);

        // The send result is ignored; once a parent is found, the method returns true.
        SendAttribute(RegionPlayerImpl.AttriLeft, adjustedLeft.ToString(CultureInfo.InvariantCulture));
        }

      return true;
      }

    public bool SetTop(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Top. Argument value \"{0}\" not understood.", argValue));
        return false;
        }

      doubleValue = AdjustOriginY(doubleValue);

      return SendAttribute(AttriTop, doubleValue.ToString(CultureInfo.InvariantCulture));
      }
    public bool SetOriginTop(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set OriginTop. Argument value \"{0}\" not understood.", argValue));
        return false;
        }

      // Note: See OriginLeft for how this works out. That is, when we change the 
      // origin, the top has to be changed to account for the change in the origin.

      var deltaTop = doubleValue - PanelItem.Origin.Y;
      var newTop = PanelItem.Position.Y + deltaTop;
      // As in SetOriginLeft, Top is sent first and only the OriginTop send decides the return
      // value.
      SendAttribute(AttriTop, newTop.ToString(CultureInfo.InvariantCulture));

      return SendAttribute(AttriOriginTop, doubleValue.ToString(CultureInfo.InvariantCulture));
      }
    public void ClearTop()
      {
      SendAttribute(AttriTop, _RuntimeProperties.OriginalTop.ToString(CultureInfo.InvariantCulture));
      }

    public bool SetBottom(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Bottom. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      if (PanelItem != null)
        {
        var parentItem = PanelItem.ParentItem as IPanelCollectionItem;
        if (parentItem == null)
          {
          Logger.Warn(string.Format("Script error. Unable to set Bottom since no parent. Argument value \"{0}\" not set.", argValue));
          return false;
          }
        // Mirrors SetRight: a parent height of 600, an own height of 100 and a bottom of 20 give a
        // top of 480 before AdjustOriginY.
        double adjustedTop = parentItem.Height - PanelItem.Height - doubleValue;

        adjustedTop = AdjustOriginY(adjustedTop);

        SendAttribute(AttriTop, adjustedTop.ToString(CultureInfo.InvariantCulture));
        }
      return true;
      }

    public bool SetWidth(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Width. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // The number is only checked; the script's original text, not the parsed value, is what gets
      // sent.
      return SendAttribute(AttriWidth, argValue);
      }
    public void ClearWidth()
      {
      SendAttribute(AttriWidth, _RuntimeProperties.OriginalWidth.ToString(CultureInfo.InvariantCulture));
      }

    public bool SetHeight(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Height. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // As in SetWidth, the unconverted text is forwarded.
      return SendAttribute(AttriHeight, argValue);
      }
    public void ClearHeight()
      {
      SendAttribute(AttriHeight, _RuntimeProperties.OriginalHeight.ToString(CultureInfo.InvariantCulture));
      }

    public bool SetAngle(string argValue)
      {
      double doubleValue;
      if (!Double.TryParse(argValue, out doubleValue))
        {
        Logger.Warn(string.Format("Script error. Unable to set Angle. Argument value \"{0}\" not understood.", argValue));
        return false;
        }
      // Sent as the rotation attribute in the script's own units; ClearAngle sends OriginalAngle,
      // which ResetDefaults stores in degrees.
      return SendAttribute(AttriRotation, argValue);
      }
    public void ClearAngle()
      {
      SendAttribute(AttriRotation, _RuntimeProperties.OriginalAngle.ToString(CultureInfo.InvariantCulture));
      }

    public bool SetLinearVelocity(string argX, string argY)
      {
      return true;
      }
    public bool SetAngularVelocity(string argValue)
      {
      return true;
      }

    public bool SetZIndex(string argValue)
      {
      return true;
      }
    public void ClearZIndex()
      {
      }

    public void ResetSequence()
      {
      // ResetSequence and RestartSequence both call RestartPanel and behave the same.
      RestartPanel();
      }
    public void RestartSequence()
      {
      RestartPanel();
      }
    public void Advance(bool canWrap)
      {
      // The region list holds only this region's FormatGuid, so the command targets this region
      // alone; CanWrap is passed through as given.
      IScriptStackCommand command = new AdvanceRegionContentCommand
        {
        RegionList = new string[] { FormatGuid },
        CanWrap = canWrap
        };
      NotifyOfCommand(command);
      }
    public void Rewind(bool canWrap)
      {
      // Same shape as Advance, with a rewind command.
      IScriptStackCommand command = new RewindRegionContentCommand
        {
        RegionList = new string[] { FormatGuid },
        CanWrap = canWrap
        };
      NotifyOfCommand(command);
      }
    public bool RaiseScriptRequested(IScriptStatement statement)
      {
      return false;
      }
    public bool PlayContentFromScript(string contentName, string contentArgumentText)
      {
      // Content is looked up by its content name among this region's content.
      IScriptStackCommand command = new PlayRegionContentCommand
        {
        RegionList = new string[] { FormatGuid },
        ContentName = contentName,
        SearchType = PlayRegionCommand.SearchNameAttribute.ContentName
        };
      // The cast is needed because command is typed as the interface. Without a PanelItem,
      // Arguments stays unset, and the command is still sent and true returned.
      if (PanelItem != null)
        {
        ((PlayRegionContentCommand)command).Arguments = PanelItem.ResolvedArguments(contentArgumentText);
        }
      NotifyOfCommand(command);

      return true;
      }
    public bool StartRegion()
      {
      // Start and Stop send single-region commands and return true whatever becomes of the command
      // after NotifyOfCommand.
      IScriptStackCommand command = new StartRegionCommand() 
        {
        RegionList = new string[] { FormatGuid }
        };
      NotifyOfCommand(command);

      return true;
      }

    public bool StopRegion()
      {
      IScriptStackCommand command = new StopRegionCommand()
      {
        RegionList = new string[] { FormatGuid }
      };
      NotifyOfCommand(command);

      return true;
      }

    public bool SetOrigin(string originLeft, string originTop)
      {
      if (PanelItem == null)
        return false;

      // All changes go into one dictionary, so PanelItem.Alter receives origin and position
      // together in one call.
      var alteredAttributes = new ConcurrentDictionary<string, IScriptAttribute>();

      Vector2 deltaBetweenRotationCenters = Vector2.Zero;

      // Each axis is independent: an empty or unreadable value leaves that axis's origin and
      // position untouched.
      if (!string.IsNullOrEmpty(originLeft))
        {
        double doubleValue;
        if (double.TryParse(originLeft, out doubleValue))
          {
          IScriptAttribute oLeft = new ScriptAttribute();
          // The attribute keeps the script's original text, not the parsed number.
          oLeft.SetAttribute(AttriOriginLeft, originLeft);

          alteredAttributes[AttriOriginLeft] = oLeft;

          // Example: origin (50,40), position (100,80) and originLeft "75" give a delta of (25,0),
          // so Left becomes 125 and the gap between Left and the origin stays 50.
          deltaBetweenRotationCenters = new Vector2((float)doubleValue, PanelItem.Origin.Y) - PanelItem.Origin;

          var newPosition = new Vector2(PanelItem.Position.X + deltaBetweenRotationCenters.X, PanelItem.Position.Y + deltaBetweenRotationCenters.Y);

          IScriptAttribute left = new ScriptAttribute();
          // Formatted with the current culture, unlike the invariant text used by SetLeft.
          left.SetAttribute(AttriLeft, string.Format("{0}", newPosition.X));

          alteredAttributes[AttriLeft] = left;
          }
        }

      if (!string.IsNullOrEmpty(originTop))
        {
        double doubleValue;
        if (double.TryParse(originTop, out doubleValue))
          {
          IScriptAttribute oTop = new ScriptAttribute();
          oTop.SetAttribute(AttriOriginTop, originTop);

          alteredAttributes[AttriOriginTop] = oTop;

          // Recomputed from the current origin for Y alone, so its X part is zero and only Top is
          // written.
          deltaBetweenRotationCenters = new Vector2(PanelItem.Origin.X, (float)doubleValue) - PanelItem.Origin;

          var newPosition = new Vector2(PanelItem.Position.X + deltaBetweenRotationCenters.X, PanelItem.Position.Y + deltaBetweenRotationCenters.Y);

          IScriptAttribute top = new ScriptAttribute();
          top.SetAttribute(AttriTop, string.Format("{0}", newPosition.Y));

          alteredAttributes[AttriTop] = top;
          }
        }


      // Alter runs even when neither value parsed, with an empty dictionary.
      PanelItem.Alter(alteredAttributes);

      return true;
      }

    public bool CenterOrigin()
      {
      if (PanelItem == null)
        return false;

      var alteredAttributes = new ConcurrentDictionary<string, IScriptAttribute>();

      // Example: a 200x100 item with origin (0,0) at position (10,20) gets origin (100,50) and
      // position (110,70), so Left and Top shift by the same amount as the origin.
      Vector2 deltaBetweenRotationCenters = new Vector2(PanelItem.Width / 2.0f, PanelItem.Height / 2.0f) - PanelItem.Origin;

      IScriptAttribute oLeft = new ScriptAttribute();
      // The division is done in float, so an odd width such as 201 gives 100.5.
      oLeft.SetAttribute(AttriOriginLeft, string.Format("{0}", (PanelItem.Width / 2.0f)));

      alteredAttributes[AttriOriginLeft] = oLeft;

      IScriptAttribute oTop = new ScriptAttribute();
      oTop.SetAttribute(AttriOriginTop, string.Format("{0}", (PanelItem.Height / 2.0f)));

      alteredAttributes[AttriOriginTop] = oTop;

      var newPosition = new Vector2(PanelItem.Position.X + deltaBetweenRotationCenters.X, PanelItem.Position.Y + deltaBetweenRotationCenters.Y);

      IScriptAttribute left = new ScriptAttribute();
      left.SetAttribute(AttriLeft, string.Format("{0}", newPosition.X));

      alteredAttributes[AttriLeft] = left;

      IScriptAttribute top = new ScriptAttribute();
      top.SetAttribute(AttriTop, string.Format("{0}", newPosition.Y));

      alteredAttributes[AttriTop] = top;

      PanelItem.Alter(alteredAttributes);

      return true;
      }

    public bool AnimateBy(string left, string top, string width, string height, string angle, string duration, string easing)
      {
      if (PanelItem == null)
        return false;

      // If every argument is empty or unreadable, the dictionary is empty, nothing starts and
      // false is returned; an easing alone is enough to start a transition.
      var transition = BuildAnimationDictionary(left, top, width, height, angle, duration, easing);

      if (transition != null && transition.Any())
        {
        IScriptAttribute animateMethod = new ScriptAttribute();
        // ANIMATEMETHOD is the only entry that differs between AnimateBy and AnimateTo.
        animateMethod.SetAttribute("ANIMATEMETHOD", "ANIMATEBY");

        transition["ANIMATEMETHOD"] = animateMethod;


        IScriptAttribute effect = new ScriptAttribute();
        effect.SetAttribute("EFFECT", "ANIMATE");

        // Both animate methods add EFFECT set to ANIMATE before handing the dictionary to
        // Transition.
        transition["EFFECT"] = effect;

        PanelItem.Transition(transition);

        return true;
        }

      return false;
      }

    public bool AnimateTo(string left, string top, string width, string height, string angle, string duration, string easing)
      {
      if (PanelItem == null)
        return false;

      var transition = BuildAnimationDictionary(left, top, width, height, angle, duration, easing);

      if (transition != null && transition.Any())
        {
        IScriptAttribute animateMethod = new ScriptAttribute();
        animateMethod.SetAttribute("ANIMATEMETHOD", "ANIMATETO");

        transition["ANIMATEMETHOD"] = animateMethod;

        IScriptAttribute effect = new ScriptAttribute();
        effect.SetAttribute("EFFECT", "ANIMATE");

        transition["EFFECT"] = effect;

        PanelItem.Transition(transition);

        return true;
        }

      return false;
      }

    /// <summary>
    /// Each entry stores the script's text unchanged, keyed by the attribute name; a null or
    /// unreadable argument fails its TryParse and is left out.
    /// </summary>
    private ConcurrentDictionary<string, IScriptAttribute> BuildAnimationDictionary(string left, string top, string width, string height, string angle, string duration, string easing)
      {
      var rValue = new ConcurrentDictionary<string, IScriptAttribute>();
      IScriptAttribute setAttribute;

      float dVar;

      if (float.TryParse(left, out dVar))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute(AttriLeft, left);
        rValue[AttriLeft] = setAttribute;
        }

      if (float.TryParse(top, out dVar))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute(AttriTop, top);
        rValue[AttriTop] = setAttribute;
        }

      int width_height;

      // Width, Height and Duration must parse as int, so "120.5" is skipped, while Left, Top and
      // Angle accept any float text.
      if (int.TryParse(width, out width_height))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute(AttriWidth, width);
        rValue[AttriWidth] = setAttribute;
        }

      if (int.TryParse(height, out width_height))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute(AttriHeight, height);
        rValue[AttriHeight] = setAttribute;
        }

      if (float.TryParse(angle, out dVar))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute("ANGLE", angle);
        rValue["ANGLE"] = setAttribute;
        }

      int idVar;
      if (int.TryParse(duration, out idVar))
        {
        setAttribute = new ScriptAttribute();
        setAttribute.SetAttribute("DURATION", duration);
        rValue["DURATION"] = setAttribute;
        }

      setAttribute = new ScriptAttribute();
      // Easing is any non-empty text; its value is not checked.
      if (!string.IsNullOrEmpty(easing))
        {
        setAttribute.SetAttribute("EASING", easing);
        rValue["EASING"] = setAttribute;
        }

      return rValue;
      }
    }
  }
