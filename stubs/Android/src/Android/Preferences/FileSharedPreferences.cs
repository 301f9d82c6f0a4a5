// Part of the Android stand-in: shared preferences kept in an XML file under the app data folder,
// in the form Android uses (<map><string name="key">value</string>...</map>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Android.Content;

namespace Android.Preferences
{
    internal partial class FileSharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, FileSharedPreferences> _Open = new Dictionary<string, FileSharedPreferences>();

        private readonly string _Path;
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        private FileSharedPreferences(string path)
        {
            _Path = path;
            if (File.Exists(path))
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements())
                {
                    string key = (string)element.Attribute("name");
                    string value = (string)element.Attribute("value");
                    switch (element.Name.LocalName)
                    {
                        case "string": _Values[key] = element.Value; break;
                        case "boolean": _Values[key] = bool.Parse(value); break;
                        case "int": _Values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "long": _Values[key] = long.Parse(value, CultureInfo.InvariantCulture); break;
                        case "float": _Values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                    }
                }
            }
        }

        /// <summary>
        /// The folder is "shared_prefs" under the user's application data folder.
        /// </summary>
        public static FileSharedPreferences Get(string name)
        {
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "shared_prefs", name + ".xml");
            lock (_Open)
            {
                FileSharedPreferences preferences;
                if (!_Open.TryGetValue(path, out preferences))
                {
                    preferences = new FileSharedPreferences(path);
                    _Open[path] = preferences;
                }
                return preferences;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_Values)
            {
                object value;
                return _Values.TryGetValue(key, out value) && value is string text ? text : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        /// <summary>
        /// Applies removals and then puts, and rewrites the file.
        /// </summary>
        private bool Apply(List<string> removals, Dictionary<string, object> puts)
        {
            lock (_Values)
            {
                foreach (string key in removals)
                {
                    _Values.Remove(key);
                }
                foreach (KeyValuePair<string, object> put in puts)
                {
                    _Values[put.Key] = put.Value;
                }

                var map = new XElement("map");
                foreach (KeyValuePair<string, object> entry in _Values)
                {
                    map.Add(ToElement(entry.Key, entry.Value));
                }

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_Path));
                    string temp = _Path + ".tmp";
                    new XDocument(map).Save(temp);
                    File.Move(temp, _Path, true);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private static XElement ToElement(string key, object value)
        {
            switch (value)
            {
                case string text: return new XElement("string", new XAttribute("name", key), text);
                case bool flag: return new XElement("boolean", new XAttribute("name", key), new XAttribute("value", flag ? "true" : "false"));
                default:
                    string kind = value is int ? "int" : value is long ? "long" : "float";
                    return new XElement(kind, new XAttribute("name", key),
                        new XAttribute("value", Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
        }

        internal partial class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly FileSharedPreferences _Owner;
            private readonly List<string> _Removals = new List<string>();
            private readonly Dictionary<string, object> _Puts = new Dictionary<string, object>();

            public Editor(FileSharedPreferences owner)
            {
                _Owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is kept as a put; Android treats it as Remove.
                _Puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                // Removals run before all puts, so Remove after Put of the same key keeps the put;
                // on Android the later call wins.
                _Removals.Add(key);
                return this;
            }

            public bool Commit()
            {
                return _Owner.Commit(_Clear, _Removals, _Puts);
            }
        }
    }
}
