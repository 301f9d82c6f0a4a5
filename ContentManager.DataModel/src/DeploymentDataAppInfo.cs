using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Serializable app info (duplicative with AppKey from Adhoc, but serializable).
    /// </summary>
    [Serializable]
    public class DeploymentDataAppInfo
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeploymentDataAppInfo()
        {
        }

        /// <summary>
        /// Gets or sets the app Id (as string, not a guid; leave the formatting to the UI)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the human readable name of the app (for rendering purposes).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id of the first template (as string, not a guid).
        /// </summary>
        public string FirstTemplateId { get; set; }

        /// <summary>
        /// Gets or sets whether the BarCode are Regular Expressions or strings.
        /// </summary>
        public bool IsBarCodeRegularExpression { get; set; }

        /// <summary>
        /// Gets or sets the bar codes that identifies a content item.
        /// </summary>
        public string[] BarCodes { get; set; }
    }
}
