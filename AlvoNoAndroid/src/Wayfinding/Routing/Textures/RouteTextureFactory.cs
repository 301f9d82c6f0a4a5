/*
 * Turns a TextureInfo into a texture by handing it to the first registered factory whose selector
 * accepts it. The static constructor uses reflection to find each ITextureFactory type in the
 * executing assembly and collects the value of its static FactoryRegistration property.
 * CreateTexture then tries the selectors in list order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using static Logging;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    public static class RouteTextureFactory
    {
        #region Variables

        private static readonly List<TextureFactoryRegistration> _Registrations;

        #endregion Variables

        #region Constructors

        static RouteTextureFactory()
        {
            _Registrations = new List<TextureFactoryRegistration>();

            var iFactoryType = typeof (ITextureFactory);
            // List order follows GetTypes, so when two selectors accept the same info, which
            // factory wins depends on that order.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => iFactoryType.IsAssignableFrom(t) && iFactoryType != t))
            {
                // Types without a FactoryRegistration property of this type, or whose value is
                // null, are skipped.
                var property = type.GetProperty("FactoryRegistration", typeof (TextureFactoryRegistration));
                var factoryRegistration = property?.GetValue(null) as TextureFactoryRegistration;
                if (null != factoryRegistration)
                {
                    _Registrations.Add(factoryRegistration);
                }
            }
        }

        #endregion Constructors

        #region Methods

        public static Texture2D CreateTexture(GraphicsDevice graphicsDevice, TextureInfo textureInfo)
        {
            if (null == graphicsDevice)
            {
                throw new ArgumentException("graphicsDevice");
            }

            if (null == textureInfo)
            {
                throw new ArgumentNullException("textureInfo");
            }

            Texture2D texture = null;

            // With no matching factory the error is logged and null is returned; a matching
            // factory may also return null.
            var factory = _Registrations.FirstOrDefault(r => r.FactorySelector(textureInfo))?.Factory;
            if (null != factory)
            {
                texture = factory.CreateTexture(graphicsDevice, textureInfo);
            }
            else
            {
                Logger.Error(
                    "RouteTextureFactory.CreateTexture: Texture(s) cannot be created.  Unable to find registered " +
                    string.Format("texture factory for specified '{0}' parameter of type '{1}'.", "textureInfo",
                        textureInfo.GetType().FullName));
            }

            return texture;
        }

        #endregion Methods
    }
}
