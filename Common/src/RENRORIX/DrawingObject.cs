/*
 * Describes one queued draw request as a plain data record. The base class carries the shared
 * placement, colour, depth and shader settings, and each subclass adds the fields for one kind of
 * drawing. Each subclass also stamps its kind into DrawType from its constructor, so a consumer
 * can switch on DrawType to learn which subclass it holds and cast to it. No type here checks its
 * fields; whoever builds the request fills them in directly.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX
{
    public class DrawingObject: Contracts.IDrawingObject
    {
        /// <summary>
        /// Each subclass constructor sets one of these values. A bare DrawingObject keeps the enum
        /// default, Sprite.
        /// </summary>
        public enum DrawObjectType
        {
            Sprite,
            Text,
            Rect,
            Model3D,
            Ellipse,
            Sprite2,
            Video
        }

        public float layerDepth;
        public DrawObjectType DrawType;
        public PanelScaler Panel;
        public bool PremultipliedAlpha;
        public bool IgnoreWorldViewProj;
        public DepthStencilState StencilState;

        public Color color;
        public Vector2 position;
        public float rotation;
        public Vector2 origin;
        /// <summary>
        /// Vector2 defaults to zero, so a request starts with a scale of (0, 0) unless its builder
        /// sets one. SpriteObject2 is the only subclass that starts at Vector2.One.
        /// </summary>
        public Vector2 scale;
        public Effect shaderEffects;
    }

    public class VideoObject : DrawingObject
    {
        public RENRORIX.Contracts.IVideoTextureRetriever retriever;
        public Nullable<RENRORIX.Contracts.RectangleF> sourceRectangle;
        public SpriteEffects effects;

        //wordaround for SampleState BUG
        public bool DoNotBlend;

        public VideoObject()
        {
            DrawType = DrawObjectType.Video;
        }
    }

    public class Model3DObject: DrawingObject
    {
        public Matrix view;
        public Matrix projection;
        public Model3DComponent component;
        public Effect lightingEffects;
        public int width;
        public int height;
        public bool clearZBuffer;

        //wordaround for SampleState BUG
        public bool DoNotBlend;

        public Model3DObject()
        {
            DrawType = DrawObjectType.Model3D;
        }
    }

    public class SpriteObject : DrawingObject
    {
        public Texture2D texture;
        public Nullable<RENRORIX.Contracts.RectangleF> sourceRectangle;
        public SpriteEffects effects;

        //wordaround for SampleState BUG
        public bool DoNotBlend;

        /// <summary>
        /// Clip is the only flag in this class that starts true; SaveGraphicsState and
        /// FeatherScreenEdge start false.
        /// </summary>
        public bool Clip = true;
        public bool SaveGraphicsState;
        public bool FeatherScreenEdge;

        public SpriteObject()
        {
            DrawType = DrawObjectType.Sprite;
        }
    }

    /// <summary>
    /// The SpriteObject constructor runs first and sets Sprite; this class's constructor then
    /// overwrites it with Sprite2.
    /// </summary>
    public class SpriteObject2 : SpriteObject
    {
        public float Width;
        public float Height;
        public SpriteObject2()
        {
            DrawType = DrawObjectType.Sprite2;
            scale = Vector2.One;
        }
    }

    public class TextObject: DrawingObject
    {
        public SpriteFont spriteFont;
        public String text;
        public SpriteEffects effects;
        //wordaround for SampleState BUG
        public bool DoNotBlend;

        public TextObject()
        {
            DrawType = DrawObjectType.Text;
        }
    }

    public class RectObject: DrawingObject
    {
        public int Width;
        public int Height;
        //wordaround for SampleState BUG
        public bool DoNotBlend;
        public RectObject()
        {
            DrawType = DrawObjectType.Rect;
        }
    }

    public class EllipseObject : DrawingObject
    {
        public float Width;
        public float Height;
        public float lineThickness;
        public bool filled;

        //wordaround for SampleState BUG
        public bool DoNotBlend;

        public uint PartialEllipse;
        public EllipseObject()
        {
            DrawType = DrawObjectType.Ellipse;
        }
    }
}
