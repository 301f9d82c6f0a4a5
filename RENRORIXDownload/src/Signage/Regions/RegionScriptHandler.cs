/*
 * Bridges script statements to one region. Execute matches a statement's method name against a
 * fixed set of commands, checks the argument count and forwards each command to the region player.
 * Names it doesn't recognize go to the player's own script event. The constructor registers this
 * handler with its template under the region's friendly name, and Dispose removes that
 * registration; after Dispose, Execute returns false and AddContent ignores new content. Content
 * handlers are tracked by name, each stamped with an increasing instance number so
 * ActiveContentPlayer can pick the most recently added one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Contracts.Players;
using static Logging;

namespace Signage.Regions {
  public class RegionScriptHandler : IRegionScriptHandler {
    /// <summary>
    /// Content handlers keyed by content name. A later AddContent with the same name replaces the
    /// entry, and RemoveContent only drops an entry whose stored handler matches the caller's.
    /// </summary>
    private readonly ConcurrentDictionary<string, ContentHolder> _Contents = new ConcurrentDictionary<string, ContentHolder>();
    /// <summary>
    /// Incremented on every AddContent call, including calls rejected after disposal, so instance
    /// numbers grow with call order but may have gaps.
    /// </summary>
    private int _ContentInstanceCounter;
    /// <summary>
    /// Set by Dispose, and checked by Execute and AddContent so they refuse work once the region is
    /// torn down.
    /// </summary>
    private bool _IsDisposed;
    private IRegionPlayer _Player;
    protected ITemplateScriptHandler _TemplatePlayer;

    public IRegionPlayer RegionPlayer {
      get { return _Player; }
    }

    public ITemplateScriptHandler TemplatePlayer {
      get { return _TemplatePlayer; }
    }

    /// <summary>
    ///   Get the currently active content player. May return null if no content is active.
    /// </summary>
    public IContentScriptHandler ActiveContentPlayer {
      get {
        ContentHolder activeHolder = null;
        try {
          if (_Contents.Any()) {
            // We have had reports of the region to sometimes select the wrong content as being active, so we are going to sort the contents according to when they were 
            // initialized, and then select the last one created as the active content
            ContentHolder[] allInstances = _Contents.Values.ToArray();
            // ContentHolder.CompareTo negates the id comparison, so the sort is descending.
            // Holders with ids 0, 3 and 5 end up ordered 5, 3, 0, and index 0 is the holder with
            // the highest instance number.
            Array.Sort(allInstances);
            activeHolder = allInstances[0];

          }
        } catch(Exception) {
        }

        // Null when there is no content, or when anything in the lookup throws, because the
        // exception is swallowed.
        return activeHolder == null ? null : activeHolder.Handler;
      }
    }

    /// <summary>
    /// The region is registered with the template only when both the template and the region are
    /// given; Dispose guards the matching removal with the same two checks.
    /// </summary>
    public RegionScriptHandler(ITemplateScriptHandler template, IRegionPlayer region) {
      _Player = region;
      _TemplatePlayer = template;

      if (_TemplatePlayer != null && _Player != null)
        _TemplatePlayer.AddRegion(_Player.FriendlyName, this);
    }
        
    /// <summary>
    /// Returns false without logging when the region has no player or has been disposed, since
    /// Dispose clears the player reference. Otherwise each branch returns the player's own result,
    /// or false after a warning when the argument count is wrong.
    /// </summary>
    public bool Execute(IScriptStatement statement) {
      if (_Player == null || _IsDisposed)
        return false;
            
      if (statement.MethodEquals("PlayContent")) {
        if (statement.ArgCountEquals(1) || statement.ArgCountEquals(2)) {
          // The optional second argument is forwarded as the content's argument text; with a
          // single argument it is passed as null.
          string arg2 = statement.ArgCountEquals(2) ? statement.Args[1] : null;
          return PlayContentFromScript(statement.Args[0], arg2);

        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to PlayContent.");
          return false;
        }

      } else if (statement.MethodEquals("Seek")) {
        return ExecuteSeek(statement);

      } else if (statement.MethodEquals("SetCanZoom")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetCanZoom(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanZoom.");
          return false;
        }

      } else if (statement.MethodEquals("SetCanRotate")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetCanRotate(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanRotate.");
          return false;
        }

      } else if (statement.MethodEquals("SetCanSize")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetCanSize(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanSize.");
          return false;
        }

      } else if (statement.MethodEquals("SetCanDrag")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetCanDrag(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetCanDrag.");
          return false;
        }

      } else if (statement.MethodEquals("SetLeft")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetLeft(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetLeft.");
          return false;
        }

      } else if (statement.MethodEquals("SetOriginLeft")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetOriginLeft(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetOriginLeft.");
          return false;
        }

      } else if (statement.MethodEquals("SetRight")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetRight(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetRight.");
          return false;
        }

      } else if (statement.MethodEquals("SetTop")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetTop(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetTop.");
          return false;
        }

      } else if (statement.MethodEquals("SetOrigin")) {
        // Unlike the single-value setters, SetOrigin takes named arguments in any order, such as
        // OriginLeft=10 and OriginTop=20. A name that is not supplied reaches the player as null.
        if (statement.Args != null && statement.Args.Length >= 1) {
          return _Player.SetOrigin(
            FindMatchingArgumentValue(statement.Args, "OriginLeft"),
            FindMatchingArgumentValue(statement.Args, "OriginTop"));
                    
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments to AnimateTo. Need at least 1");
          return false;
        }

      } else if (statement.MethodEquals("SetOriginTop")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetOriginTop(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetOriginTop.");
          return false;
        }

      } else if (statement.MethodEquals("SetBottom")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetBottom(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetBottom.");
          return false;
        }

      } else if (statement.MethodEquals("SetWidth")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetWidth(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetWidth.");
          return false;
        }

      } else if (statement.MethodEquals("SetHeight")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetHeight(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetHeight.");
          return false;
        }

      } else if (statement.MethodEquals("SetAngle")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetAngle(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetAngle.");
          return false;
        }

      } else if (statement.MethodEquals("SetLinearVelocity")) {
        // The only setter that takes two positional values; any other count is rejected.
        if (statement.ArgCountEquals(2)) {
          return _Player.SetLinearVelocity(statement.Args[0], statement.Args[1]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetLinearVelocity.");
          return false;
        }

      } else if (statement.MethodEquals("SetAngularVelocity")) {
        if (statement.ArgCountEquals(1)) {
          return _Player.SetAngularVelocity(statement.Args[0]);
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to SetAngularVelocity.");
          return false;
        }

      } else if (statement.MethodEquals("ClearLeft")) {
        // The clear commands return nothing, so success is reported as true once the call returns.
        if (statement.ArgCountEquals(0)) {
          _Player.ClearLeft();
          return true;
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearLeft.");
          return false;
        }

      } else if (statement.MethodEquals("ClearTop")) {
        if (statement.ArgCountEquals(0)) {
          _Player.ClearTop();
          return true;
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearTop.");
          return false;
        }

      } else if (statement.MethodEquals("ClearWidth")) {
        if (statement.ArgCountEquals(0)) {
          _Player.ClearWidth();
          return true;
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearWidth.");
          return false;
        }

      } else if (statement.MethodEquals("ClearHeight")) {
        if (statement.ArgCountEquals(0)) {
          _Player.ClearHeight();
          return true;
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearHeight.");
          return false;
        }

      } else if (statement.MethodEquals("ClearAngle")) {
        if (statement.ArgCountEquals(0)) {
          _Player.ClearAngle();
          return true;
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments passed to ClearAngle.");
          return false;
        }

      } else if (statement.MethodEquals("AnimateTo")) {
        // Every property is optional. With the arguments Left=100 and Duration=500, Left gets
        // "100" and Duration gets "500", while Top, Width, Height, Angle and Easing are passed as
        // null. At least one argument is still required.
        if (statement.Args != null && statement.Args.Length >= 1) {
          return _Player.AnimateTo(
            FindMatchingArgumentValue(statement.Args, "Left"),
            FindMatchingArgumentValue(statement.Args, "Top"),
            FindMatchingArgumentValue(statement.Args, "Width"),
            FindMatchingArgumentValue(statement.Args, "Height"),
            FindMatchingArgumentValue(statement.Args, "Angle"),
            FindMatchingArgumentValue(statement.Args, "Duration"),
            FindMatchingArgumentValue(statement.Args, "Easing"));
                    
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments to AnimateTo. Need at least 1");
          return false;
        }

      } else if (statement.MethodEquals("AnimateBy")) {
        // Uses the same named-argument lookup as AnimateTo, passing the same seven values in the
        // same order to the player's AnimateBy.
        if (statement.Args != null && statement.Args.Length >= 1) {
          return _Player.AnimateBy(
            FindMatchingArgumentValue(statement.Args, "Left"),
            FindMatchingArgumentValue(statement.Args, "Top"),
            FindMatchingArgumentValue(statement.Args, "Width"),
            FindMatchingArgumentValue(statement.Args, "Height"),
            FindMatchingArgumentValue(statement.Args, "Angle"),
            FindMatchingArgumentValue(statement.Args, "Duration"),
            FindMatchingArgumentValue(statement.Args, "Easing"));
                    
        } else {
          Logger.Warn("RegionPlayer: Incorrect number of arguments to AnimateBy. Need at least 1");
          return false;
        }

      } else if (statement.MethodEquals("CenterOrigin"))        
        return _Player.CenterOrigin();

      else if (statement.MethodEquals("Start")) {
        return _Player.StartRegion();

      } else if (statement.MethodEquals("End")) {
        return _Player.StopRegion();

      } else {
        // Any other method name is offered to the region player's script event. Its return value
        // decides both whether a warning is logged and what Execute returns.
        bool instanceHandled = _Player.RaiseScriptRequested(statement);
                
        if (!instanceHandled)
          Logger.WarnFormat("Region player didn't understand script invocation \"{0}\".", statement.Method);

        return instanceHandled;
      }
    }

    /// <summary>
    /// Finds a named argument by prefix, ignoring case, and returns the text after the first '='.
    /// For the key "Top" and the arguments "left=5" and "top=7", the second one matches and "7" is
    /// returned. Only the first argument that starts with the key is examined. An earlier match
    /// without '=' therefore makes the result null even if a later argument has a value, and a key
    /// that is absent also yields null.
    /// </summary>
    private string FindMatchingArgumentValue(string[] arguments, string argumentKey) {
      string argumentValue = null;
            
      if (arguments != null && !string.IsNullOrEmpty(argumentKey)) {
        argumentValue = arguments.FirstOrDefault(a => a.StartsWith(argumentKey, StringComparison.InvariantCultureIgnoreCase));

        if (!string.IsNullOrEmpty(argumentValue) && argumentValue.Contains("="))
          argumentValue = argumentValue.Substring(argumentValue.IndexOf('=') + 1);
        else
          argumentValue = null;
      }

      return argumentValue;
    }

    /// <summary>
    /// The first argument picks the direction, and any later arguments may carry wrap=true or
    /// wrap=false.
    /// </summary>
    private bool ExecuteSeek(IScriptStatement statement) {
      if (statement.ArgCountEquals(0)) {
        Logger.Warn("RegionPlayer: Incorrect number of arguments passed to Seek.");
        return false;
      }

      string seekArg = statement.Args[0];

      bool? wrapOption = null;

      // Every wrap= argument is parsed in turn, so the last valid one wins. An unparsable value is
      // logged and leaves the earlier value in place.
      foreach (string seekArgument in statement.Args.Skip(1)) {
        if (seekArgument.StartsWith("wrap=", StringComparison.CurrentCultureIgnoreCase)) {
          string argValue = seekArgument.Substring("wrap=".Length);
          bool tmpOpt;

          if (bool.TryParse(argValue, out tmpOpt))
            wrapOption = tmpOpt;
          else
            Logger.Warn("Region player Seek: Didn't understand wrap argument \"" + argValue + "\". Using default value.");
        }
      }

      // Without a valid wrap argument, rewind and advance wrap around by default.
      if (wrapOption == null)
        wrapOption = true;
            
      // Direction names are matched case-insensitively. "first" restarts the sequence and ignores
      // wrap, and "last" is refused the same way as an unknown name.
      switch (seekArg.ToLowerInvariant()) {
        case "first":
          _Player.RestartSequence();
          return true;

        case "last":
          Logger.WarnFormat("RegionPlayer: Didn't understand Seek argument \"{0}\". Ignoring request.", seekArg);
          return false;

        case "prev":
        case "back":
        case "rew":
          _Player.Rewind(wrapOption.Value);
          return true;

        case "next":
        case "forth":
        case "ff":
          _Player.Advance(wrapOption.Value);
          return true;

        default:
          Logger.WarnFormat("RegionPlayer: Didn't understand Seek argument \"{0}\". Ignoring request.", seekArg);
          return false;
      }
    }

    /// <summary>
    ///   Request that a piece of content is played in this region.
    ///   WARNING: This method will leave the region in an un-known state if the content is of a non-renderable type.
    /// </summary>
    /// <param name="contentFriendlyName"></param>
    /// <param name="contentArgumentText"></param>
    /// <returns></returns>
    public bool PlayContentFromScript(string contentFriendlyName, string contentArgumentText) {
      return _Player.PlayContentFromScript(contentFriendlyName, contentArgumentText);
    }

    public void AddContent(string name, IContentScriptHandler contentHandler) {
      // The instance number is taken before the disposed check, so a rejected call still advances
      // the counter.
      ContentHolder holder = new ContentHolder(contentHandler, name, _ContentInstanceCounter++);

      if (_IsDisposed) {
        Logger.WarnFormat("Unable to add content with name \"{0}\" in the current region \"{1}\" since the region is disposed. Ignoring script command.",
          name,
          _Player != null ? _Player.Name : string.Empty);

        return;
      }

      // When the name is already present, the old entry is removed and the add is retried. The
      // newer handler then replaces the older one and carries its newer instance number. The
      // warning is logged only if the same name is inserted again between the removal and the
      // retry.
      if (!_Contents.TryAdd(name, holder)) {
        ContentHolder tmpContentHolder;

        _Contents.TryRemove(name, out tmpContentHolder);

        if (!_Contents.TryAdd(name, holder))
          Logger.WarnFormat("Unable to add content with name \"{0}\" in the current region \"{1}\". Ignoring script command.", name,
           _Player != null ? _Player.Name : string.Empty);
      }
    }

    public void RemoveContent(string name, IContentScriptHandler contentHandler) {
      ContentHolder holder;

      // The stored handler must be the same reference as the caller's, so a handler whose name has
      // since been taken over by newer content cannot remove its replacement. A null handler or an
      // unknown name does nothing.
      if (contentHandler != null && _Contents.TryGetValue(name, out holder))
        if (holder.Handler == contentHandler && !_Contents.TryRemove(name, out holder))
          Logger.DebugFormat("Unable to remove content with name \"{0}\" in the current region \"{1}\". Ignoring script command.", name,
           _Player != null ? _Player.Name : string.Empty);
    }

    /// <summary>
    /// The flag is set first so Execute and AddContent refuse work. The region is then unregistered
    /// from the template while the references that call needs still exist, and only after that are
    /// they cleared.
    /// </summary>
    public void Dispose() {
      _IsDisposed = true;
      _Contents.Clear();

      if (_TemplatePlayer != null && _Player != null)
        _TemplatePlayer.RemoveRegion(_Player.FriendlyName);

      _TemplatePlayer = null;
      _Player = null;
    }

    public void ResetItemDefaults() {
      RegionPlayer.ResetRegionDefaults();
    }

    /// <summary>
    /// Pairs a content handler with its instance number; ordering compares instance numbers only.
    /// </summary>
    private class ContentHolder : IComparable {
      public readonly IContentScriptHandler Handler;
      private int _InstanceId;
      private string Name;

      public ContentHolder(IContentScriptHandler h, string name, int instance) {
        Handler = h;
        Name = name;
        _InstanceId = instance;
      }

      public int CompareTo(object obj) {
        // Multiplying by -1 reverses the natural order, so higher, newer instance numbers sort
        // first. The cast throws if a holder is compared with anything other than another
        // ContentHolder.
        return _InstanceId.CompareTo(((ContentHolder)obj)._InstanceId) * -1;
      }
    }
  }
}
