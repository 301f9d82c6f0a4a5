using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using RENRORIX;
using System.Collections.Generic;

namespace Common.Engine
{
    /// <summary>
    /// Enterprise class.
    /// Contains the various configurable settings related to a ZalvaTroEffect
    /// Loads the effects settings into a valid XNA effect object.
    /// </summary>
    public class ZalvaTroEffectHelper
    {
        //====================================================================
        //  Public Static Members
        //====================================================================
        public enum EffectIds { None, Blur, DropShadow, NotSet = None, NoEffect = None }


        //====================================================================
        //  Protected Members
        //====================================================================
        protected RENRORIXGameEngine _Engine; //Reference to an existing engine, stored in constructor.
        /// <summary>
        /// A single slot: index 0 holds the only effect used, and it stays null until SetEffectData
        /// or InitializeEffects fills it.
        /// </summary>
        protected Effect[] _ZalvatroEffects = new Effect[1]; //Empty effect collection.
        protected Matrix _WorldViewProj; //Last or current calculated world view projection for current target/component.
        protected EffectIds _EffectID = EffectIds.None;  //Last or current calculated effect type.
        protected IDictionary<string, string> _EffectDictionary = null; //Currently stored or just parsed effect-dictionary/hash.
        /// <summary>
        /// Derived from the Direction setting in degrees, for example 90 gives about 1.5708.
        /// </summary>
        public double DropShadowDirection = 0; //Radians
        protected Vector2 _DropShadowOffset; //Final 2d offset when creating a drop shadow
        protected int _TextureWidth; //width of render target.
        protected int _TextureHeight; //height of render target.
        //Last used parent screencomponent color.  Used to update drop shadow effect 
        private Color? _LastSetScreenComponentAlphaColor = null;

        //====================================================================
        //  Accessors
        //====================================================================
        /// <summary>
        /// Used to parsed the basic effect requirements to be able to render and manipulate a rendertarget (ScreenComponents) in 2D.
        /// </summary>
        public Matrix RenderTargetWorldViewProj
        {
            get { return this._WorldViewProj; }
        }

        /// <summary>
        /// Enumeration value to understand how to parse and render an ZalvatroEffect.
        /// </summary>
        public EffectIds EffectID
        {
            get { return this._EffectID; }
        }

        /// <summary>
        /// Returns the effect that should be rendered before other effects are added
        /// </summary>
        public Effect CurrentEffect
        {
            get
            {
                if (this._ZalvatroEffects == null)
                {
                    return null;
                }

                return this._ZalvatroEffects[0];
            }
        }

        public Effect[] ParsedEffects
        {
            get { return _ZalvatroEffects; }
        }

        //Drop Shadow Setable settings
        public Color DropShadowColor = Color.Black;
        public int DropShadowDepth = 5;
        public int DropShadowWeight = 5;

        //====================================================================
        //  Constructors
        //====================================================================
        public ZalvaTroEffectHelper(RENRORIXGameEngine engine)
        {
            this._Engine = engine;
        }
        
        //====================================================================
        //  Public Methods
        //====================================================================
        /// <summary>
        /// Accessor to get current effect dictionary.
        /// </summary>
        public virtual IDictionary<string, string> EffectDictionary
        {
            get { return _EffectDictionary; }
        }

        /// <summary>
        /// Initializes all of the relevant effect variables used to render.
        /// </summary>
        /// <param name="effectName">XmlData replacement effect type name.</param>
        /// <param name="effectDictionary">The data the specific effect will need to understand.</param>
        public bool SetEffectData(string effectName, IDictionary<string, string> effectDictionary)
        {
            var bEffectChange = false;

            // The engine's shared DefaultEffects instance is stored here, not a copy, so technique
            // and parameter changes affect every user of that instance.
            if(_ZalvatroEffects[0] == null)
            {
                _ZalvatroEffects[0] = _Engine.DefaultEffects;
            }

            // A missing name or dictionary clears all effect state and returns false.
            if (effectDictionary == null || string.IsNullOrEmpty(effectName))
            {
                this._EffectDictionary = null;
                this._ZalvatroEffects = new Effect[1];
                this._EffectID = EffectIds.None;
                return bEffectChange;
            }
            try
            {
                // Names are matched case-sensitively, and "Drop Shadow" contains a space; any
                // other name leaves the state unchanged and returns false.
                switch (effectName)
                {
                    case "Blur":
                        this._EffectDictionary = effectDictionary;
                        this.ConfigureBlurEffect();
                        bEffectChange = this._EffectID == EffectIds.Blur;
                        break;
                    case "Drop Shadow":
                        this._EffectDictionary = effectDictionary;
                        this.ConfigureDropShadowEffect();
                        bEffectChange = this._EffectID == EffectIds.DropShadow;
                        break;
                }
            }
            catch (Exception)
            {
                this._EffectDictionary = null;
                this._ZalvatroEffects = new Effect[1];
                this._EffectID = EffectIds.None;
            }
            return bEffectChange;
        }

        public Vector2 DropShadowOffset
        {
            get { return _DropShadowOffset; }
        }

        /// <summary>
        /// Values of zero or less are not passed to the effects; the texture size parameters are
        /// left as they were.
        /// </summary>
        public int TextureWidth { 
            get { 
                return _TextureWidth;  
            } 
            set {
                _TextureWidth = value;
            } 
        }

        public int TextureHeight { 
            get { 
                return _TextureHeight;  
            }
            set {
                _TextureHeight = value;
            } 
        }

        //====================================================================
        //  ZalvatroEffect Methods
        //====================================================================
        public void RefreshEffectData()
        {
            // The order matters: the default technique and matrices are reset first, then the
            // stored effect is applied again on top.
            this.InitializeEffects();
            this.ConfigureDefaultMatrixes();
            switch (EffectID)
            {
                case EffectIds.Blur:
                    this.ConfigureBlurEffect();              
                    break;
                case EffectIds.DropShadow:
                    this.ConfigureDropShadowEffect();   
                    break;
            }
        }

        /// <summary>
        /// Reset the effect values to the Default Effect.
        /// This step is always executed before setting hte rest of the effect requirements.
        /// </summary>
        protected void InitializeEffects()
        {
            // The array is replaced rather than cleared, so any array obtained earlier from
            // ParsedEffects no longer matches.
            this._ZalvatroEffects = new Effect[1];
            //Clears or resets all felt effects attached to the main engine.
            this._ZalvatroEffects[0] = this._Engine.DefaultEffects;
            this._ZalvatroEffects[0].CurrentTechnique = _ZalvatroEffects[0].Techniques["BasicEffect_Texture_VertexColor_NoFog"];
        }

        /// <summary>
        /// Sets the matrices from the RenderTarget to the effect parameters.
        /// Applied primarily to the RenderTarget that has been set as the currently active rendering target.
        /// </summary>
        protected void ConfigureDefaultMatrixes()
        {
            // Create an orthographic offcenter projection that matches the render target dimensions
            // Map 0,0 to the top left, and target width and height to the bottom left.
            var OrthographicUIResolution = Matrix.CreateOrthographicOffCenter(
                0, this.TextureWidth,
                -(this.TextureHeight), //This takes care of the flip the of the previous code. *-1
                0, 0, 1);

            // Create a Model
            var worldMatrix = Matrix.Identity;

            // Create a Flip Vertex. This compensates for MonoGames upside down
            // texture mapping issues.
            var flipVertices = new Matrix(1f, 0f, 0f, 0f,
                0f, -1f, 0f, 0f,
                0f, 0f, -1f, 0f,
                0f, 0f, 0f, 1f);

            //Multiple the world and the flip(Z) invert effect of the ortho projection.
            Matrix modelFlip;
            // The world matrix is the identity, so modelFlip equals flipVertices.
            Matrix.Multiply(ref worldMatrix, ref flipVertices, out modelFlip);

            //Finally Multiply the world/flip with the ortho projection.
            Matrix.Multiply(ref modelFlip,
                ref OrthographicUIResolution,
                out this._WorldViewProj);

            // These parameter lookups assume a BasicEffect-style effect; if a parameter is missing
            // the indexer returns null and SetValue throws.
            this._ZalvatroEffects[0].Parameters["EyePosition"].SetValue(Vector3.One);
            this._ZalvatroEffects[0].Parameters["DiffuseColor"].SetValue(Vector4.One);
            this._ZalvatroEffects[0].Parameters["FogColor"].SetValue(Vector3.One);
        }

        /// <summary>
        /// Transfers the configuration dictionaryparsed values to the valid settings on the blur effect.
        /// </summary>
        protected void ConfigureBlurEffect()
        {
            try
            {
                this._ZalvatroEffects[0].CurrentTechnique = _ZalvatroEffects[0].Techniques["Blur"];
                var blurWeight = 5f;
                // The dictionary indexer throws KeyNotFoundException when Radius is missing, which
                // sends this to the catch below.
                var textBlurWeight = this._EffectDictionary["Radius"];
                if (!String.IsNullOrEmpty(textBlurWeight))
                {
                    // TryParse writes 0 when it fails, so unparsable text gives a weight of 0
                    // rather than 5.
                    float.TryParse(textBlurWeight, out blurWeight);
                }
                _ZalvatroEffects[0].Parameters["BlurWeight"].SetValue(blurWeight);
                if (this.TextureWidth > 0 && this.TextureHeight > 0)
                {
                    _ZalvatroEffects[0].Parameters["TextureWidth"].SetValue((float)this.TextureWidth);
                    _ZalvatroEffects[0].Parameters["TextureHeight"].SetValue((float)this.TextureHeight);
                }
                this._EffectID = EffectIds.Blur;
            }
            catch (Exception)
            {
                // The failure path puts back the default technique and clears _EffectID.
                _ZalvatroEffects = null;
                this.InitializeEffects();
                this._EffectID = EffectIds.None;
            }
        }

        /// <summary>
        /// This update any effect calls for the parent arg to set for the drop shadow effect.
        /// In this this effect is a direct call to reset the opacity for the drop shadow direction only
        /// </summary>
        /// <param name="screenComponentColor"></param>
        /// <param name="force"></param>
        public void UpdateFinalParentRenderColor(Color screenComponentColor, bool force = false)
        {
            // Nullable comparison: the first call always passes because the stored value starts
            // null.
            if (_LastSetScreenComponentAlphaColor != screenComponentColor || force)
            {
                _LastSetScreenComponentAlphaColor = screenComponentColor;
                if (this._EffectID == EffectIds.DropShadow)
                {
                    var blurOpacity = 1f;

                    // _EffectDictionary is only read when the effect is DropShadow, so it is
                    // non-null here; a missing Opacity key still throws.
                    var textShadowOpacity = this._EffectDictionary["Opacity"];
                    if (!String.IsNullOrEmpty(textShadowOpacity))
                    {
                        float.TryParse(textShadowOpacity, out blurOpacity);
                    }
                    // Example: an opacity of 0.8 with a component alpha of 128 gives 0.8 ×
                    // 128/255, about 0.40.
                    var alphaLevel = (float)screenComponentColor.A / 255;
                    blurOpacity *= alphaLevel;
                    _ZalvatroEffects[0].Parameters["ShadowOpacity"].SetValue(blurOpacity);
                }
            }
        }

        /// <summary>
        /// Transfers the configuration dictionaryparsed values to the valid settings on the drop shadow effect.
        /// </summary>
        protected void ConfigureDropShadowEffect()
        {
            try
            {
                this._ZalvatroEffects[0].CurrentTechnique = _ZalvatroEffects[0].Techniques["DropShadow"];
                var dropShadowBlur = 5f;

                var textShadowColor = this._EffectDictionary["Color"];
                if (!String.IsNullOrEmpty(textShadowColor))
                {
                    // Colour text that fails to parse leaves DropShadowColor as it was.
                    GraphicalUtilities.ConvertColorRGBtoBGR(textShadowColor, ref this.DropShadowColor);
                }

                var textShadowDepth = this._EffectDictionary["ShadowDepth"];
                if (!String.IsNullOrEmpty(textShadowDepth))
                {
                    // A failed parse sets DropShadowDepth to 0, which reduces the offset to zero.
                    Int32.TryParse(textShadowDepth, out this.DropShadowDepth);
                }

                var textShadowWeight = this._EffectDictionary["BlurRadius"];
                if (!String.IsNullOrEmpty(textShadowWeight))
                {
                    float.TryParse(textShadowWeight, out dropShadowBlur);
                }
                _ZalvatroEffects[0].Parameters["ShadowWeight"].SetValue(dropShadowBlur);

                var textDirection = this._EffectDictionary["Direction"];
                if (!String.IsNullOrEmpty(textDirection))
                {
                    Int32 dir;
                    Int32.TryParse(textDirection, out dir);
                    // Degrees to radians, with whole degrees only; 45 gives about 0.785.
                    DropShadowDirection = ((2 * Math.PI) * dir / 360);
                    // Y is negated for screen coordinates, where Y grows downward; for example a
                    // direction of 90 with depth 5 gives the offset (0, -5).
                    _DropShadowOffset = new Vector2(
                        (float)(Math.Cos(DropShadowDirection) * DropShadowDepth),
                        (float)-(Math.Sin(DropShadowDirection) * DropShadowDepth));
                }
                if (this.TextureWidth > 0 && this.TextureHeight > 0)
                {
                    _ZalvatroEffects[0].Parameters["TextureWidth"].SetValue((float)this.TextureWidth);
                    _ZalvatroEffects[0].Parameters["TextureHeight"].SetValue((float)this.TextureHeight);
                }

                this._EffectID = EffectIds.DropShadow;
                // Forced so that ShadowOpacity is written even when the colour matches the last
                // one set.
                this.UpdateFinalParentRenderColor(Color.White, true);
            }
            catch (Exception)
            {
                _ZalvatroEffects = null;
                this.InitializeEffects();
                this._EffectID = EffectIds.None;
            }
        }

    }

  
}
