namespace PushNotificationPluginAndroid.Behaviors.Players
{
    /// <summary>
    /// Script player of a push notification item. The item has no media or map of its own, so the
    /// engine's content player answers every command without an item to act on.
    /// </summary>
    public class ContentPlayerImpl : RENRORIX.Behaviors.Players.ContentPlayerImpl
    {
        public ContentPlayerImpl() : base(null)
        {
        }
    }
}
