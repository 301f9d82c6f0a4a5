using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Contract a plugin game implements; the host calls Initialize, then LoadContent, then Start and
  /// Stop.
  /// </summary>
  public interface IMCPGameInterface
    {
        bool IsStarted
        {
            set;
            get;
        }

        string Description { get; }

        string FriendlyName { get; }

        List<string> RequiredPermissions { get; }

        /// <summary>
        /// Most lifecycle calls return an int status code rather than throwing.
        /// </summary>
        int Initialize(IPluginServices pluginServices);

        int LoadContent();

        int UnloadContent();

        int Reset();

        int Config();

        bool ContainsAdditionalMenu() ;

        IMenuBase GetMenu(IMCPGameEngine engine);

        Texture2D[] GetMenuAnimFrames();

        /// <summary>
        /// Denomination lists: totals are all that are supported, while actives are the subset
        /// currently enabled.
        /// </summary>
        uint[] GetTotalDenoms();

        uint[] GetActiveDenoms();

        int SetActiveDenoms(uint[] denoms);

        int Start();
               
        int Stop();
               
        void Pause();
               
        void Resume();

        /// <summary>
        /// Returns false when the plugin has no screen configuration of its own; the out values
        /// then carry no meaning.
        /// </summary>
        bool GetScreenConfig(out int width, out int height, out int horizAspect, out int vertAspect, out bool constrainProportions);
    }
}
