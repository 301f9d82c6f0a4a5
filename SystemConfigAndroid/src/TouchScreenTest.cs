/*
 * Full-screen touch test: while the pointer is held, it leaves a fading, shrinking trail of circle
 * sprites on a black background, with a one-line instruction under the header. Input calls
 * UpdateTouchCircleTest once per call, which shifts the fixed array of trail entries along and
 * writes a new head entry from the mouse state. Draw paints a black rectangle, then
 * DrawTouchCircleTest renders every entry with non-zero alpha between BeginDraw and EndDraw. The
 * trail array is the state shared between the input and draw paths.
 */
namespace SystemConfig
{
  using System.Collections.Generic;

  using Common.MenuCreation;
  using RENRORIX;
  using RENRORIX.Contracts;

  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input;
  
  /// <summary>
  /// Touch Screen test menu.
  /// </summary>
  public class TouchScreenTest : RENRORIX.MenuBase
  {
      #region Vars

      /// <summary>
      /// Number of trail slots: slot 0 holds the newest point and higher indices hold older ones.
      /// </summary>
      private const int MAX_TRAIL_CIRCLES = 120;
      /// <summary>
      /// Used only in the alpha formula applied on a fresh press.
      /// </summary>
      private const int PULSE_MAX = 360;

      private CircleTrail[] _CircleTrailArray;
      private Texture2D _TouchCircle;
      private SpriteFont _Font;

      /// <summary>
      /// A value type, so assigning one array element to another copies position, alpha and scale
      /// together.
      /// </summary>
      private struct CircleTrail
      {
          public Vector2 Position;
          public byte Alpha;
          public float Scale;
      }

    private enum TouchPos
    {
      TPLL,
      TPUR
    }

    #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="TouchScreenTest"/> class.
      /// </summary>
      /// <param name="serviceContainer">The service container object.</param>
      /// <param name="parentScreen">The parent game screen.</param>
      /// <param name="contentManager">The content manager.</param>
      /// <param name="panel">The parent panel.</param>
      public TouchScreenTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
          : base(serviceContainer, parentScreen, contentManager, panel, "LCD Test", 1920, 1080, true)
      {
          #region Background

          this.MenuBackgroundColor = Color.Black;

          #endregion

          #region Load assets

          _CircleTrailArray = new CircleTrail[MAX_TRAIL_CIRCLES];
          _TouchCircle = _ContentManager.Load<Texture2D>(this, "Touch Circle.xnb");
          _Font = _ContentManager.Load<SpriteFont>(this, "Open_Sans.xnb");

          // Every slot starts with alpha 0, so nothing is drawn before the first touch.
          for (int j = 0; j < MAX_TRAIL_CIRCLES; j++)
          {
              _CircleTrailArray[j].Scale = 1.0f;
              _CircleTrailArray[j].Alpha = 0;
          }

          #endregion

          #region Menu Settings

          this.BlocksDraw = true;
          this.BlocksInput = true;
          this.BlocksUpdate = true;
          // The base background is turned off; Draw fills the menu with its own black rectangle
          // instead.
          _DrawBackgroundInMenuBase = false;

          #endregion
      }

      #endregion

      #region Methods

      /// <summary>
      /// Handle input.
      /// </summary>
      public override void Input()
      {
          // The trail updates once per Input call, before the base input handling.
          UpdateTouchCircleTest();
          base.Input();
      }

      /// <summary>
      /// Draw the menu.
      /// </summary>
      /// <param name="doNotBlendList">The do not blend list.</param>
      /// <param name="renderType">Type of the render.</param>
      public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.Menu)
      {
          doNotBlendList = null;

          #region Screen setup

          // Drawing happens between BeginDraw and EndDraw; the black rectangle covers the menu's
          // full Width by Height at depth 0.99.
          this.BeginDraw(true);

          // Draw background behind graphic
          _Engine.DrawRectObject(this.Panel, Vector2.Zero, this.Width, this.Height, Color.Black, 0f, Vector2.Zero, Vector2.One, 0.99f,
              null, false,
              true, null);

          #endregion

          #region Touch Circle Test

          DrawTouchCircleTest();

          #endregion

          #region Tell engine to draw

          this.EndDraw();

          #endregion

          base.Draw(out doNotBlendList, renderType);
      }

      /// <summary>
      /// Draws the touch circle test.
      /// </summary>
      private void DrawTouchCircleTest()
      {
          // The source rectangle is the whole texture. pos, half its width and height, is passed
          // in the origin slot so that each circle centres on its stored point and scales about
          // its centre.
          Rectangle destination = new Rectangle(0, 0, _TouchCircle.Width, _TouchCircle.Height);
          Vector2 pos = new Vector2(destination.Width / 2, destination.Height / 2);
          Vector2 textPos = new Vector2(640, 400);

          int t;
          // Draws from the oldest slot down to slot 0, skipping fully transparent entries.
          for (t = (MAX_TRAIL_CIRCLES - 1); t > -1; t--)
          {
              Color circColor = Color.White;
              circColor.A = _CircleTrailArray[t].Alpha;
              if (circColor.A > 0)
                  _Engine.DrawSpriteObject(this.Panel, _TouchCircle, _CircleTrailArray[t].Position,
                      destination, circColor, 0.0f, pos, new Vector2(_CircleTrailArray[t].Scale), SpriteEffects.None,
                      0.0f, null, false, false, true, null);
          }

          // The instruction text sits 10 pixels below the header at half scale and is skipped when
          // _Font is null.
          if (_Font != null)
              _Engine.DrawStringObject(this.Panel, _Font, "Click/Drag anywhere below to test the touch.", new Vector2(10, (GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y + 10)),
                  CustomColors.Background_Light, 0.0f, Vector2.Zero, new Vector2(0.5f, 0.5f), SpriteEffects.None,
                      0.0f, null, false, true, null);
      }

      /// <summary>
      /// Updates the touch circle test.
      /// </summary>
      private int UpdateTouchCircleTest()
      {
          int ret = 0;
          // Reads the pointer as mouse state; this method returns 0 in every case.
          MouseState ms = _Engine.InputMgr.GetCurrentMouseState(this);

          // A fresh press resets every slot to the press point, so no old trail is joined to the
          // new touch.
          if (_Engine.InputMgr.IsNewLeftMousePress())
          {
              // fills trails with new circles
              for (int j = 0; j < MAX_TRAIL_CIRCLES; j++)
              {
                  _CircleTrailArray[j].Position.X = (float)(ms.X);
                  _CircleTrailArray[j].Position.Y = (float)(ms.Y);
                  // For slot 0 this is 255 × (180 / 180) = 255.
                  _CircleTrailArray[j].Alpha = (byte)(255.0f * (((PULSE_MAX / 2) / (float)(PULSE_MAX / 2 - j))));
                  _CircleTrailArray[j].Scale = 1.0f;
              }
          }
          else if (ms.LeftButton == ButtonState.Pressed)
          {
              // updates trails
              for (int j = MAX_TRAIL_CIRCLES - 1; j > 0; j--)
              {
                  // Each entry moves one slot older and loses 2% of its scale and alpha. An alpha
                  // of 255 becomes 249 after the byte cast, and after k moves the scale is 0.98^k.
                  _CircleTrailArray[j] = _CircleTrailArray[j - 1];
                  _CircleTrailArray[j].Scale *= 0.98f;
                  _CircleTrailArray[j].Alpha = (byte)(_CircleTrailArray[j].Alpha * 0.98f);
                  _CircleTrailArray[j].Position = _CircleTrailArray[j - 1].Position;
              }

              // points new circle to current mouse position
              _CircleTrailArray[0].Scale = 1.0f;
              // While the button is held, the head is a fully opaque, full-size circle at the
              // current pointer position.
              _CircleTrailArray[0].Alpha = 255;
              _CircleTrailArray[0].Position.X = (float)ms.X;
              _CircleTrailArray[0].Position.Y = (float)ms.Y;
          }
          else
          {
              // updates trails
              for (int j = MAX_TRAIL_CIRCLES - 1; j > 0; j--)
              {
                  _CircleTrailArray[j] = _CircleTrailArray[j - 1];
                  _CircleTrailArray[j].Scale *= 0.98f;
                  _CircleTrailArray[j].Alpha = (byte)(_CircleTrailArray[j].Alpha * 0.98f);
                  _CircleTrailArray[j].Position = _CircleTrailArray[j - 1].Position;
              }

              // points new circle to current mouse position
              _CircleTrailArray[0].Scale = 1.0f;
              // After release the head is transparent, so the visible trail drains out of the
              // array. After 120 updates with the button up, every slot holds alpha 0 and nothing
              // is drawn.
              _CircleTrailArray[0].Alpha = 0;
              _CircleTrailArray[0].Position.X = 0;
              _CircleTrailArray[0].Position.Y = 0;
          }

          return ret;
      }

      #endregion
  }
}
