using System;

#if ANDROID
using Microsoft.Xna.Framework.Content;
#endif
using log4net;

namespace RENRORIX.Contracts
{
    public interface IMCPContentMgr
    {
        string RootDirectory { get; set; }

        T Load<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName);

        T LoadNoRecurse<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName);

        void Unload();

        void UnloadAsset(IDisposable asset);

        void Unload(string assetName);
    }
}
