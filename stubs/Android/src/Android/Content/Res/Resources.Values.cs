// Stands in for Android.Content.Res.Resources: the app's resources by id. An id is named by the Resource classes of
// the loaded assemblies (Resource.Drawable.Icon is drawable "Icon"); its value is read from the "res" folder beside
// the program, laid out as in an Android project (res/drawable/Icon.png, res/values/*.xml).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public partial class Resources
    {
        public partial class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        private static string ResourceFolder => Path.Combine(AppContext.BaseDirectory, "res");

        public int GetInteger(int id)
        {
            string value = GetValue(id, "integer");
            int result;
            if (value == null || !int.TryParse(value, out result))
            {
                throw new NotFoundException(string.Format("Resource ID #0x{0:x}", id));
            }
            return result;
        }

        public string GetString(int id)
        {
            string value = GetValue(id, "string");
            if (value == null)
            {
                throw new NotFoundException(string.Format("Resource ID #0x{0:x}", id));
            }
            return value;
        }

        /// <summary>
        /// The file of a file resource (a drawable), or null when there is none.
        /// </summary>
        public string GetResourceFile(int id)
        {
            string type, name;
            if (!TryGetResourceName(id, out type, out name))
            {
                return null;
            }
            string folder = Path.Combine(ResourceFolder, type);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
        }

        private static string GetValue(int id, string element)
        {
            string type, name;
            string folder = Path.Combine(ResourceFolder, "values");
            if (!TryGetResourceName(id, out type, out name) || !Directory.Exists(folder))
            {
                return null;
            }
            return Directory.GetFiles(folder, "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements(element))
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
        }

        /// <summary>
        /// Finds the constant with the id in a nested class of a class named Resource; the nested
        /// class names the type.
        /// </summary>
        private static bool TryGetResourceName(int id, out string type, out string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type nested in types.Where(t => t.DeclaringType != null && t.DeclaringType.Name == "Resource"))
                {
                    FieldInfo field = nested.GetFields(BindingFlags.Public | BindingFlags.Static)
                        .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
                    if (field != null)
                    {
                        type = nested.Name.ToLowerInvariant();
                        name = field.Name;
                        return true;
                    }
                }
            }
            type = name = null;
            return false;
        }
    }
}
