/*
 * Builds an AssetUrl from a set of script attribute key/value pairs by matching each key against
 * five known names and copying its value into the matching property. The two overloads do the same
 * work: one reads each value from IScriptAttribute.Value, the other from a plain string. Keys that
 * match no name are ignored. Retrieval and additional-resource values that fail to parse leave
 * that property as the new AssetUrl had it.
 */
using System;
using System.Collections.Concurrent;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
    public class AssetFactory
    {

        /// <summary>
        /// Get the URL name parameters from a script
        /// </summary>
        public static AssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            AssetUrl theAssetUrl = new AssetUrl();

            foreach(var row in attributelist)
            {
                // Upper-casing the key makes matching case-insensitive, so "Name" and "NAME" both
                // match. If both spellings are present, whichever the dictionary enumerates last
                // wins.
                switch (row.Key.ToUpper())
                {
                    case "NAME":
                        theAssetUrl.Name = row.Value.Value;
                        break;
                    case "UPDATEINTERVAL":
                        theAssetUrl.UpdateIntervalString = row.Value.Value;
                        break;
                    case "RETRIEVAL":
                        RetrievalType retrieveType;
                        // Enum.TryParse here is case-sensitive and also accepts numeric text such
                        // as "2". On failure Retrieval keeps its existing value.
                        if(!string.IsNullOrEmpty(row.Value.Value) && Enum.TryParse<RetrievalType>(row.Value.Value, out retrieveType))
                            theAssetUrl.Retrieval = retrieveType;
                        break;
                    case "ADDITIONALRESOURCE":
                        bool isResource;
                        // bool.TryParse accepts only "true" or "false" in any letter case, so text
                        // such as "yes" or "1" leaves IsResource unchanged.
                        if(bool.TryParse(row.Value.Value, out isResource))
                            theAssetUrl.IsResource = isResource;
                        break;
                    case "DYNAMICURL":
                        theAssetUrl.DynamicUrlString = row.Value.Value;
                        break;
                }
            }
            return theAssetUrl;
        }

        /// <summary>
        /// Same key mapping as the overload above, for attributes held as plain strings.
        /// </summary>
        public static AssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, string> list)
        {
            AssetUrl theAssetUrl = new AssetUrl();

            foreach (var row in list)
            {
                switch (row.Key.ToUpper())
                {
                    case "NAME":
                        theAssetUrl.Name = row.Value;
                        break;
                    case "UPDATEINTERVAL":
                        theAssetUrl.UpdateIntervalString = row.Value;
                        break;
                    case "RETRIEVAL":
                        RetrievalType retrieveType;
                        if (!string.IsNullOrEmpty(row.Value) && Enum.TryParse<RetrievalType>(row.Value, out retrieveType))
                            theAssetUrl.Retrieval = retrieveType;
                        break;
                    case "ADDITIONALRESOURCE":
                        bool isResource;
                        if (bool.TryParse(row.Value, out isResource))
                            theAssetUrl.IsResource = isResource;
                        break;
                    case "DYNAMICURL":
                        theAssetUrl.DynamicUrlString = row.Value;
                        break;
                }
            }
            return theAssetUrl;
        }
    }
}
