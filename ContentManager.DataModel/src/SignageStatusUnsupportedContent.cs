#region Using

using System;

#endregion

namespace ContentManager.DataModel
{
    #region Types

    /// <summary>
    /// Encapsulates propertiesof a previously unsupportedcontent type observed by a player instance.
    /// </summary>
    [Serializable]
    public class SignageStatusUnsupportedContent
    {
        #region Constructor

        /// <summary>
        /// Intializes a new instance of the class.
        /// </summary>
        public SignageStatusUnsupportedContent() { }

        /// <summary>
        /// Intializes a new instance of the class.
        /// </summary>
        /// <param name="contentType">The type of the content.</param>
        public SignageStatusUnsupportedContent(string contentType)
        {
            // No check is made; a null content type is stored as is.
            _contentType = contentType;
        }

        #endregion
        #region Properties

        #region IContentSettings Members

        /// <summary>
        /// The type of the content.
        /// </summary>
        /// <remarks>
        /// <para>This property is overridden for XML serialization.</para>
        /// </remarks>
        public virtual string ContentType
        {
            get { return _contentType; }
            // Virtual so that a derived type can override it for XML serialization, as the remarks
            // state.
            set { _contentType = value; }
        }

        #endregion
        #endregion
        #region Member Variables

        /// <summary>
        /// The type of the content.
        /// </summary>
        private string _contentType;

        #endregion
    }
    #endregion
}
