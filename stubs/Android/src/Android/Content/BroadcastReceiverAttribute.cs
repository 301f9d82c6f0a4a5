// Stands in for Android.Content.BroadcastReceiverAttribute: the manifest entry of a broadcast receiver.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }
}
