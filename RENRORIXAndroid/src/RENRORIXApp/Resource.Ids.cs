namespace RENRORIXApp
{
    /// <summary>
    /// The resource ids the app reads, with the values of its generated resource table.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int Icon = 2130837526;
            public const int Icon_Small = 2130837527;
        }

        public partial class Integer
        {
            public const int RENRORIXRevision = 2130968578;
        }

        public partial class String
        {
            public const int ApplicationLabel = 2131034139;
        }
    }
}
