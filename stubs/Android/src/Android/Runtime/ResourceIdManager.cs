// Stands in for Android.Runtime.ResourceIdManager (Xamarin.Android): the library Resource classes call it so
// that the application's Resource.UpdateIdValues copies the application's resource ids into them, once.
using System;
using System.Reflection;

namespace Android.Runtime
{
    public static partial class ResourceIdManager
    {
        private static readonly object _Lock = new object();
        private static bool _IdsUpdated;

        public static void UpdateIdValues()
        {
            lock (_Lock)
            {
                if (_IdsUpdated)
                {
                    return;
                }
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types;
                    }
                    foreach (var type in types)
                    {
                        // Only the application's Resource class carries the static UpdateIdValues method.
                        var update = type?.Name == "Resource"
                            ? type.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)
                            : null;
                        if (update != null)
                        {
                            // Set first: the copy touches the library Resource classes, which call back here.
                            _IdsUpdated = true;
                            update.Invoke(null, null);
                            return;
                        }
                    }
                }
            }
        }
    }
}
