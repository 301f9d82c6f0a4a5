using System;
using Android.OS;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Access to the last push message received, and local notifications built from it.
    /// </summary>
    public interface IPNService
    {
        string GetLastReceivedMessageSender { get; }
        Bundle GetLastReceivedMessage{ get; }
        /// <summary>
        /// Builds a local notification from a bundle or from explicit fields.
        /// </summary>
        void CreateLocalNotification( Bundle baseBundle );
        void CreateLocalNotification( string newtitle, string newbody, Android.Net.Uri newsound, string  newtag, int  newcolor, string  newclick_action);
    }
}
