/*
 * Carries out script commands for a template panel. It builds a play command for one of its
 * regions and passes it to NotifyOfCommand, or restarts the panel through RestartPanel. Content
 * push and pop return false.
 */
using ZalvaTro.Contracts.Players;

using static Logging;

using RENRORIX.Contracts;
using RENRORIX.ContentItem;
using ContentManager.DataModel;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;

namespace RENRORIX.Behaviors.Players
  {
  public class TemplatePlayerImpl : PanelImpl, ITemplatePlayer
    {
    public TemplatePlayerImpl(IPanelCollectionItem panelItem)
      : base(panelItem)
      {
      }
    #region ITemplatePlayer Implementation

    public bool PushContent(string contentName, string regionName, string contentArgumentText)
      {
      return false;
      }
    public bool PopContent()
      {
      return false;
      }

    public void Restart()
      {
      RestartPanel();
      }

    public bool PlayContentFromScript(string regionName, string contentFriendlyName, string contentArgumentText)
      {
      // The region list holds this template's FormatGuid followed by regionName, and the content
      // is searched by its content name.
      IScriptStackCommand command = new PlayRegionContentCommand
        {
        RegionList = new string[] { FormatGuid, regionName },
        ContentName = contentFriendlyName,
        SearchType = PlayRegionCommand.SearchNameAttribute.ContentName
        };
      // Without a PanelItem, the command goes out with no arguments and true is still returned.
      if(PanelItem != null)
        {
        ((PlayRegionContentCommand)command).Arguments = PanelItem.ResolvedArguments(contentArgumentText);
        }
      NotifyOfCommand(command);

      return true;
      }
    #endregion


    }
  }
