// Stands in for Android.Content.Intent: a copy of an intent with the extras of a fill-in intent added.
namespace Android.Content
{
    public partial class Intent
    {
        internal Intent FillIn(Intent fillIn)
        {
            var copy = new Intent { Action = Action, Flags = Flags, ComponentType = ComponentType, Data = Data, Type = Type };
            foreach (Intent source in new[] { this, fillIn })
            {
                if (source?.Extras == null)
                    continue;
                foreach (string key in source.Extras.KeySet())
                {
                    copy.Put(key, source.Extras.Get(key));
                }
            }
            return copy;
        }
    }
}
