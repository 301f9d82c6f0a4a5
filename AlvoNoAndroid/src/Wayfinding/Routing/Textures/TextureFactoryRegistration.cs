using System;
using ContentManager.DataModel.Wayfinding;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Encompasses a <see cref="ITextureFactory" /> instance and a function used to determine
    ///     if the factory should be used given specified <see cref="TextureInfo" /> features. 
    /// </summary>
    public class TextureFactoryRegistration
    {
        #region Properties

        public ITextureFactory Factory { get; }

        public Func<TextureInfo, bool> FactorySelector { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Both arguments are required; null throws.
        /// </summary>
        public TextureFactoryRegistration(ITextureFactory factory, Func<TextureInfo, bool> factorySelector)
        {
            if (null == factory)
            {
                throw new ArgumentNullException("factory");
            }

            if (null == factorySelector)
            {
                throw new ArgumentNullException("factorySelector");
            }

            Factory = factory;
            FactorySelector = factorySelector;
        }

        #endregion Constructors
    }
}
