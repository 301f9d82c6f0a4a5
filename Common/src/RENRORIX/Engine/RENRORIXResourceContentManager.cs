#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

#endregion Using

namespace RENRORIX.Engine
{
    public class RENRORIXResourceContentManager : ResourceContentManager
    {
        #region Class Fields & Construction & Accessors

        protected string _BaseResourceName = null;
		private System.Reflection.Assembly _ExecutingAssembly = null;
        protected Dictionary<string, string> _CaseInsensitiveResourceNameMap = null;

        public RENRORIXResourceContentManager(GameServiceContainer contentServices, Assembly assembly, ResourceManager resourceManager)
            : base(contentServices, resourceManager)
        {
            // The trailing dot lets asset names be added directly to the base name to form
            // manifest names.
            _BaseResourceName = resourceManager.BaseName + ".";

			if (assembly == null)
			{
				_ExecutingAssembly = Assembly.GetExecutingAssembly();
			}
			else
			{
				_ExecutingAssembly = assembly;
			}

			// Cache the manifest resource names for efficient resource loading.
			string[] resName = _ExecutingAssembly.GetManifestResourceNames();

			if (resName.Length > 0)
			{
				_CaseInsensitiveResourceNameMap = new Dictionary<string, string>(resName.Length);


				// Each name is stored uppercased so lookups ignore case; on collisions the first
				// name found wins.
				for (int i = 0; i < resName.Length; ++i)
				{
					var changedFirstAppearance = resName[i];
					var upper = changedFirstAppearance.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
					if (!_CaseInsensitiveResourceNameMap.ContainsKey(upper))
					{
						_CaseInsensitiveResourceNameMap.Add(upper, changedFirstAppearance);
					}

					//This is done very specifically in case of where people use the Resource Namespace as the first "directory" in an XNB content path...
					int j = 1;
					int numdots = 0;
					for (; j < upper.Length + 1; j++)
					{
						if (upper[(upper.Length - j)] == '.')
						{
							if (++numdots == 2)
							{
								j--; break;
							}
						}
					}

					if (numdots == 2)
					{
						upper = upper.Substring(upper.Length - j);
						if (!_CaseInsensitiveResourceNameMap.ContainsKey(upper))
						{
							_CaseInsensitiveResourceNameMap.Add(upper, changedFirstAppearance);
						}
					}
				}
			}
        }
        
        #endregion Class Fields & Construction & Accessors

        #region Class Methods

        /// <summary>
        /// A texture asked for with its true image size is read as a plain texture of that size.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(Common.Engine.Texture2DEnhanced))
            {
                Microsoft.Xna.Framework.Graphics.Texture2D texture = base.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(assetName);
                return (T)(object)new Common.Engine.Texture2DEnhanced(texture, texture.Width, texture.Height);
            }
            return base.Load<T>(assetName);
        }

        /// <summary>
        /// Attempts to open the stream to the XNB content.
        /// 
        /// The stream is actually accessed on the first content Load.
        /// </summary>
        /// <param name="assetName">The name of the embedded XNB without the file extension (.xnb)</param>
        /// <returns>
        /// The stream on embedded file or null if unable to load stream.
        /// </returns>
        protected override Stream OpenStream(string assetName)
        {
            // Add content extension if none is specified...
            if (string.IsNullOrEmpty(Path.GetExtension(assetName)))
            {
                assetName = string.Format("{0}.xnb", assetName);
            }

            // Convert directory separators to dots, as in manifest resource names...
            assetName = assetName.Replace("/", ".").Replace("\\", ".");

            // Nothing to look up.
            if (string.IsNullOrEmpty(assetName) || _CaseInsensitiveResourceNameMap == null)
            {
                return null;
            }
      
            string oneOffAssetName;
            // Names starting with '@' skip the map and use the uppercased name directly as the
            // manifest name.
            if (assetName[0] == '@')
            {
                oneOffAssetName = assetName.ToUpper();
                return _ExecutingAssembly.GetManifestResourceStream(oneOffAssetName);
            }

            string fullPathEmbeddedResourceName = null;

            // The base-prefixed name is tried first, then the bare name, which may match the short
            // forms added in the constructor.
            string finalFullPathEmbeddedResourceName = (_BaseResourceName + assetName).ToUpper();
            if (_CaseInsensitiveResourceNameMap.TryGetValue(finalFullPathEmbeddedResourceName, out fullPathEmbeddedResourceName))
            {
                return _ExecutingAssembly.GetManifestResourceStream(fullPathEmbeddedResourceName);
            }
             else if (_CaseInsensitiveResourceNameMap.TryGetValue(assetName.ToUpper(), out fullPathEmbeddedResourceName))
            {
                return _ExecutingAssembly.GetManifestResourceStream(fullPathEmbeddedResourceName);
            }            
        
            return null;
        }

        #endregion Class Methods
    }
}
