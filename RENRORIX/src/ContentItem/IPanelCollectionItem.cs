/*
 * Describes a panel item's layout as the players read it: position, origin, size, depth and
 * rotation, along with argument resolution, its behavior manager and its text resolver.
 */
using System;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;

namespace RENRORIX.ContentItem
  {
  public interface IPanelCollectionItem : IContentItem, IDisposable
    {
    #region properties

    Vector2 Position { get; }
    int Width { get; }
    int Height { get; }
    Vector2 Origin { get; }
    float Depth { get; }
    /// <summary>
    /// RegionPlayerPropertySet converts this with MathHelper.ToDegrees, treating it as radians.
    /// </summary>
    float Rotation { get; }
    IExpandingDataHelper DataHelper { get; }

    #endregion properties

    #region methods

    string ResolvedArguments(string contentArgumentText);
    IBehaviorManager Manager { get; }
    ITextResolver ItemTextResolver { get; }

    #endregion methods
    }
  }
