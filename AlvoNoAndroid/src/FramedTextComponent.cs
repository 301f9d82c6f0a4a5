/*
 * Draws a text component with an optional rectangular, square or circular frame behind it.
 * SetFrameStyle maps a label frame type to a FrameStyle. Update recomputes the frame geometry into
 * _RectFrame or _CircleFrame from the text's Position, Origin, Width, Height and
 * FrameBorderThickness, then runs the base update. Draw issues the frame background and border
 * through _Engine and then the base text draw. Draw reads only the geometry stored by the last
 * Update, so a style or size change shows after the next Update.
 */
using System;
using ContentManager.DataModel;
using AlvoNo;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.ContentItem;
using Microsoft.Xna.Framework;

namespace AlvoNo
{
  /// <summary>
  /// Text component that includes an optional rectangle or circular frame at its
  /// boundary.
  /// </summary>
  public class FramedTextComponent : TextComponent
  {
    #region Fields (2)

    /// <summary>
    /// Mutable structs held as fields, so Update can assign their members in place; turning them
    /// into properties would make those member assignments fail to compile.
    /// </summary>
    protected RectangleFrame _RectFrame;
    protected EllipseFrame _CircleFrame;

    #endregion Fields

    #region Constructors (1)

    public FramedTextComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
      : base(parentScreen, contentManager, panel)
    {
      SetForcedEnhancementMultiple(2.0f);
    }

    #endregion Constructors

    #region Properties (4)

    public FrameStyle FrameStyle { get; set; }

    public Color FrameBackgroundColor { get; set; }

    public Color FrameBorderColor { get; set; }
    
    public int FrameBorderThickness { get; set; }
    
    #endregion Properties

    #region Methods (3)

    /// <summary>
    /// Sets the style of the frame based on the frame type.
    /// </summary>
    /// <param name="frameType">Type of the frame.</param>
    public void SetFrameStyle(Type frameType)
    {
      // A null type means no frame and logs nothing; an unrecognized type also falls back to None
      // but logs a warning.
      if (frameType == null)
      {
        // no frame
        FrameStyle = FrameStyle.None;
        return;
      }
      if (frameType == typeof(RectangleLabelFrame))
        FrameStyle = FrameStyle.Rectangle;
      else if (frameType == typeof(SquareLabelFrame))
        FrameStyle = FrameStyle.Square;
      else if (frameType == typeof(CircleLabelFrame))
        FrameStyle = FrameStyle.Circle;
      else
      {
        FrameStyle = FrameStyle.None;
        if (_Log != null)
        {
          _Log.Warn(string.Format(
            "Unknown frame type '{0}'.  Setting frame style to '{1}'.",
            frameType, FrameStyle));
        }
      }
    }

    public override void Update(GameTime gameTime)
    {
      Vector2 framePosition;
      // With a zero Origin the anchor is shifted by half the text size; for example Position
      // (100,50), Width 80 and Height 20 give (140,60). A nonzero Origin leaves Position as the
      // anchor.
      if (Origin.Equals(Vector2.Zero))
      {
        framePosition = Vector2.Add(Position,
          new Vector2(Width / 2.0f, Height / 2.0f));
      }
      else
      {
        framePosition = Position;
      }
      switch (FrameStyle)
      {
        case FrameStyle.Rectangle:
        case FrameStyle.Square:
          _RectFrame.BackgroundPosition = framePosition;
          // Rectangle keeps the text's own size; Square uses the larger side for both, so 80x20
          // text gets an 80x80 frame. The frame origin is half that size.
          int width = FrameStyle == FrameStyle.Rectangle ? Width : Math.Max(Width, Height);
          int height = FrameStyle == FrameStyle.Rectangle ? Height : width;
          _RectFrame.Origin.X = width / 2.0f;
          _RectFrame.Origin.Y = height / 2.0f;
          _RectFrame.BackgroundSize.X = width;
          _RectFrame.BackgroundSize.Y = height;
          // The four border strips surround the background in the same unshifted coordinates as
          // BackgroundPosition and are drawn with the same Origin, so they stay aligned with it.
          // With anchor (140,60), size 80x20 and thickness 2: top at (138,58) 84x2, right at
          // (220,60) 2x20, bottom at (138,80) 84x2, left at (138,60) 2x20; top and bottom cover
          // the corners.
          _RectFrame.BorderTop.X = framePosition.X - FrameBorderThickness;
          _RectFrame.BorderTop.Y = framePosition.Y - FrameBorderThickness;
          _RectFrame.BorderTop.Width = width + 2*FrameBorderThickness;
          _RectFrame.BorderTop.Height = FrameBorderThickness;
          _RectFrame.BorderRight.X = framePosition.X + width;
          _RectFrame.BorderRight.Y = framePosition.Y;
          _RectFrame.BorderRight.Width = FrameBorderThickness;
          _RectFrame.BorderRight.Height = height;
          _RectFrame.BorderBottom.X = framePosition.X - FrameBorderThickness;
          _RectFrame.BorderBottom.Y = framePosition.Y + height;
          _RectFrame.BorderBottom.Width = width + 2*FrameBorderThickness;
          _RectFrame.BorderBottom.Height = FrameBorderThickness;
          _RectFrame.BorderLeft.X = framePosition.X - FrameBorderThickness;
          _RectFrame.BorderLeft.Y = framePosition.Y;
          _RectFrame.BorderLeft.Width = FrameBorderThickness;
          _RectFrame.BorderLeft.Height = height;
          break;
        case FrameStyle.Circle:
          _CircleFrame.Position = framePosition;
          // A thickness of 1 is widened to 1.5; any other value, including 0, is used unchanged.
          _CircleFrame.BorderThickness = FrameBorderThickness == 1
            ? 1.5f
            : FrameBorderThickness;
          // The circle's diameter is the larger text side and its origin is half of it, so 80x20
          // text gives diameter 80 and origin 40.
          _CircleFrame.BackgroundSize.X =
            _CircleFrame.BackgroundSize.Y =
              Math.Max(Width, Height);
          _CircleFrame.BackgroundOrigin.X =
            _CircleFrame.BackgroundOrigin.Y =
              _CircleFrame.BackgroundSize.X/2.0f;
          // The border ellipse adds the thickness on both sides and truncates to int: diameter 80
          // with thickness 1.5 gives (int)83 = 83 and an origin of 41.5.
          _CircleFrame.BorderSize.X = _CircleFrame.BorderSize.Y = (int)
            (_CircleFrame.BackgroundSize.X
            + 2*_CircleFrame.BorderThickness);
          _CircleFrame.BorderOrigin.X = _CircleFrame.BorderOrigin.Y =
            _CircleFrame.BorderSize.X/2f;
          break;
        case FrameStyle.None:
        default:
          break;
      }
      base.Update(gameTime);
    }

    public override void Draw()
    {
      switch (FrameStyle)
      {
        case FrameStyle.Rectangle:
        case FrameStyle.Square:
          // A fully transparent background color skips the fill call; the border needs both a
          // positive thickness and a nonzero alpha.
          if (FrameBackgroundColor.A != 0)
          {
            _Engine.DrawRectObject(Panel,
              _RectFrame.BackgroundPosition,
              _RectFrame.BackgroundSize.X,
              _RectFrame.BackgroundSize.Y,
              FrameBackgroundColor,
              0,
              _RectFrame.Origin,
              Scale,
              Depth);
          }
          if (FrameBorderThickness > 0 && FrameBorderColor.A != 0)
          {
            // The strip sizes are already whole numbers, since width, height and thickness are
            // ints, so the int casts lose nothing.
            _Engine.DrawRectObject(Panel,
              _RectFrame.BorderTop.Location,
              (int)_RectFrame.BorderTop.Width,
              (int)_RectFrame.BorderTop.Height,
              FrameBorderColor,
              0,
              _RectFrame.Origin,
              Scale,
              Depth);
            _Engine.DrawRectObject(Panel,
              _RectFrame.BorderRight.Location,
              (int)_RectFrame.BorderRight.Width,
              (int)_RectFrame.BorderRight.Height,
              FrameBorderColor,
              0,
              _RectFrame.Origin,
              Scale,
              Depth);
            _Engine.DrawRectObject(Panel,
              _RectFrame.BorderBottom.Location,
              (int)_RectFrame.BorderBottom.Width,
              (int)_RectFrame.BorderBottom.Height,
              FrameBorderColor,
              0,
              _RectFrame.Origin,
              Scale,
              Depth);
            _Engine.DrawRectObject(Panel,
              _RectFrame.BorderLeft.Location,
              (int)_RectFrame.BorderLeft.Width,
              (int)_RectFrame.BorderLeft.Height,
              FrameBorderColor,
              0,
              _RectFrame.Origin,
              Scale,
              Depth);
          }
          break;
        case FrameStyle.Circle:
          if (FrameBackgroundColor.A != 0)
          {
            // Fill and outline are separate ellipse calls: the fill uses the background size, a
            // zero thickness argument and a true final flag; the outline uses the border size and
            // thickness with a false flag.
            _Engine.DrawEllipseObject(Panel,
              _CircleFrame.Position,
              _CircleFrame.BackgroundSize.X,
              _CircleFrame.BackgroundSize.Y,
              FrameBackgroundColor,
              0f,
              0f,
              _CircleFrame.BackgroundOrigin,
              Scale,
              Depth,
              null,
              true);
          }
          if (FrameBorderThickness > 0 && FrameBorderColor.A != 0)
          {
            _Engine.DrawEllipseObject(Panel,
              _CircleFrame.Position,
              _CircleFrame.BorderSize.X,
              _CircleFrame.BorderSize.Y,
              FrameBorderColor,
              0f,
              _CircleFrame.BorderThickness,
              _CircleFrame.BorderOrigin,
              Scale,
              Depth,
              null,
              false);
          }
          break;
        case FrameStyle.None:
        default:
          break;
      }
      // The frame calls are issued before the base text draw, all at the same Depth.
      base.Draw();
    }
    #endregion Methods

    #region Nested Classes (1)

    /// <summary>
    /// Stores the field frame if it is a rectangle or square.
    /// </summary>
    protected struct RectangleFrame
    {
      #region Fields (7)

      public RectangleF BorderTop;
      public RectangleF BorderBottom;
      public RectangleF BorderRight;
      public RectangleF BorderLeft;
      public Point BackgroundSize;
      public Vector2 BackgroundPosition;
      public Vector2 Origin;

      #endregion Fields
    }
    
    /// <summary>
    /// Stores the field frame if it is a circle or ellipse.
    /// </summary>
    protected struct EllipseFrame
    {
      #region Fields (6)

      public Point BorderSize;
      /// <summary>
      /// Float so that the 1.5 used in place of a 1-pixel border can be stored.
      /// </summary>
      public float BorderThickness;
      public Vector2 BorderOrigin;
      public Point BackgroundSize;
      public Vector2 BackgroundOrigin;
      public Vector2 Position;
      #endregion Fields
    }
    #endregion Nested Classes
  }
}
