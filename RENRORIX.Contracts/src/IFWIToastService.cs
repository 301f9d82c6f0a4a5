using System;
using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Toast display service; it is disposable, so the owner must dispose it.
    /// </summary>
    public interface IFWIToastService : IDisposable
    {
        /// <summary>
        /// The return value reports whether the toast was shown.
        /// </summary>
        bool ShowToast(String text, ZALVATROToastPosition gravity);
        bool ShowToast(String text, ZALVATROToastPosition gravity, ZALVATROToastLength length);
        bool ShowToast(String text, ZALVATROToastPosition gravity, ZALVATROToastLength length, Vector2 offset);
    }
}
