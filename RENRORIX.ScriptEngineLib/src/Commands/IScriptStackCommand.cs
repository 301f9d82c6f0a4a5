using System.Collections.Generic;

using RENRORIX.Contracts;

namespace RENRORIX.ScriptEngineLib.Commands
{
  /// <summary>
  /// Commands of this kind act on the region stack assigned through Stack.
  /// </summary>
  public interface IScriptStackCommand : IScriptEngineCommand // Command make changes to a region or it's items.
  {
    RegionStack Stack { get; set; }
  }
}
