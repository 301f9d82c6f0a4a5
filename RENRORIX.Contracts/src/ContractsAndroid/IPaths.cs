using System.Collections.Generic;

namespace ContractsAndroid
{
    /// <summary>
    /// Where the player looks for its SystemConfig.xml: the preferred path first, then the
    /// alternatives.
    /// </summary>
    public interface IPaths
    {
        string PreferredSystemConfigPath { get; set; }
        List<string> AltConfigPaths { get; set; }
        string CurrentConfigPath { get; }

        IPaths GetCopy();
        bool Save(string filename);
    }
}
