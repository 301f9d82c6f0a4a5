using System;

namespace ZalvaTro.Contracts.Players
{
    /// <summary>
    /// Runs the script statements aimed at one player; returns whether the statement succeeded.
    /// </summary>
    public interface IScriptHandler : IDisposable
    {
        bool Execute(IScriptStatement statement);
    }

    /// <summary>
    /// Script handler of one content player.
    /// </summary>
    public interface IContentScriptHandler : IScriptHandler
    {
    }

    /// <summary>
    /// Script handler of a region; it keeps the handlers of the content playing in it.
    /// </summary>
    public interface IRegionScriptHandler : IScriptHandler
    {
        IRegionPlayer RegionPlayer { get; }
        ITemplateScriptHandler TemplatePlayer { get; }

        void AddContent(string name, IContentScriptHandler contentHandler);
        void RemoveContent(string name, IContentScriptHandler contentHandler);
    }

    /// <summary>
    /// Script handler of a template; it keeps the handlers of its regions.
    /// </summary>
    public interface ITemplateScriptHandler : IScriptHandler
    {
        IPlaylistScriptHandler PlaylistPlayer { get; }

        void AddRegion(string name, IRegionScriptHandler region);
        void RemoveRegion(string name);
    }

    /// <summary>
    /// Script handler of the playlist; it keeps the handlers of its templates.
    /// </summary>
    public interface IPlaylistScriptHandler : IScriptHandler
    {
        bool ExecuteCommand(string[] args);
        void AddTemplate(string name, ITemplateScriptHandler template);
        void RemoveTemplate(string name);
    }
}
