/*
 * Shared string keys; as const fields they are compiled into every referencing assembly.
 */
namespace ContentManager.DataModel
{
    public static class Constants
    {
        public const string AlternateContentKey = "Alternate";
        public const string AssociatedContentKey = "Event List";
        public const string DetailKey = "Detail";
    }
}
