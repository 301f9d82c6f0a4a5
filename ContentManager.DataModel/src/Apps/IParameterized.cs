/*
 * Contract for any type that exposes a settable map of string parameters.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel.Apps
{
    public interface IParameterized
    {
        IDictionary<string, string> Parameters { get; set; }
    }
}
