using ContentManager.Util;
using static Logging;
using RENRORIX;
using RENRORIX.RENRORIXDownload;
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace AlvoNo.Wayfinding.Routing
{
    /// <summary>
    /// Base class for defining the visual appearance of a <see cref="WayfindingRoutePath"/> component
    /// such as its <see cref="RouteElbowComponent"/>.
    /// </summary>
    public abstract class RouteComponentAppearance : ICloneable
    {
        #region Object Clone :: Member Variables

        /// <summary>
        /// Used to syncronize access to <see cref="_Color"/>.
        /// </summary>
        private readonly object _ColorSync = new object();

        /// <summary>
        /// Contains internal storage for the <see cref="Color"/> property.
        /// </summary>
        private Color _Color = DefaultColor;

        #endregion

        #region Default Properties

        /// <summary>
        /// The default value for <see cref="Color"/>.
        /// </summary>
        private static readonly Color DefaultColor = Color.Lime;

        #endregion

        #region Public Properties

        #region Miscellaneous

        /// <summary>
        /// Gets or sets the <see cref="Color"/> of the component.
        /// </summary>
        [JsonConverter(typeof(JsonColorConverter))]
        public Color Color
        {
            get
            {
                // The lock makes each read and write of the Color struct atomic with respect to
                // other threads using this property.
                lock (_ColorSync)
                {
                    return _Color;
                }
            }
            set
            {
                lock (_ColorSync)
                {
                    _Color = value;
                }
            }
        }

        #endregion
        #endregion

        #region object Overrides

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            RouteComponentAppearance other = obj as RouteComponentAppearance;
            if (other == null)
                return false;

            // The == here compares references, because no operator overload is declared.
            if (this == other)
                return true;

            return Color.Equals(other.Color);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Only Color is hashed, which matches the single field this Equals compares.
            return HashHelper.GetHashCode<object>(Color);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public abstract object Clone();

        /// <summary>
        /// Attempts to deserialize the JSON values specified in the <paramref name="json"/> parameter,
        /// to the type specified in the <see cref="RouteComponentAppearance"/> type parameter.
        /// </summary>
        /// <param name="json">The JSON to deserialize. Deserialization will not be attempted if this is null.</param>
        /// <param name="componentAppearance">Upon successful deserialization, returns an instance of type
        /// <see cref="RouteComponentAppearance"/> deserailized from <paramref name="json"/>.</param>
        /// <returns>True if the JSON was successfully serialized, otherwise false.</returns>
        public static bool TryParseJson<T>(string json, out T componentAppearance)
            where T : RouteComponentAppearance
        {
            componentAppearance = default(T);
            bool success = false;
            // Null, empty or whitespace input returns false without attempting to deserialize and
            // without logging.
            if (string.IsNullOrWhiteSpace(json))
            {
                return success;
            }

            try
            {
                // JSON text that is the literal null deserializes to null, which is reported as
                // failure, not success.
                componentAppearance = JsonConvert.DeserializeObject<T>(json);
                success = componentAppearance != null;
            }
            catch (Exception ex)
            {
                // The nameof(T) expression yields the literal text "T", not the concrete type
                // name.
                Logger.Error(string.Format("RouteComponentAppearance.TryParseJson: Error deserializing JSON string to '{0}' instance. ", nameof(T)) +
                            string.Format("Params: '{0}'='{1}'", nameof(json), json), ex);
            }

            return success;
        }

        #endregion
    }
}
