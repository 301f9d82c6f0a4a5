// Stands in for Android.Content.IntentFilter: the actions and categories an intent must match, with a priority.
using System.Collections.Generic;

namespace Android.Content
{
    public partial class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _Actions = new List<string>();
        private readonly List<string> _Categories = new List<string>();

        public IntentFilter(string action)
        {
            _Actions.Add(action);
        }

        public int Priority { get; set; }

        public IEnumerable<string> Actions => _Actions;

        public IEnumerable<string> Categories => _Categories;

        public void AddCategory(string category)
        {
            _Categories.Add(category);
        }
    }
}
