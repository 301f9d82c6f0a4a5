/*
 * Declares a text item subtype that adds and overrides nothing.
 */
using System.Xml.Serialization;
using ContentManager.Util;
using ContentManager.DataModel;

namespace ContentManager.DataModel
{
    public class FreeFormMarkupData : FreeFormTextData
    { }
}
