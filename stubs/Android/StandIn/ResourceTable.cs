// Stand-in internals: the app's resources, found through its [assembly: Android.Runtime.ResourceDesigner] class and the
// "Resources" folder copied beside the app assembly (layout/, values*/, menu/, xml/, drawable/, anim/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    public static class ResourceTable
    {
        static readonly Dictionary<string, string> _classes = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["array"] = "Array", ["color"] = "Color", ["dimen"] = "Dimension", ["drawable"] = "Drawable",
            ["id"] = "Id", ["integer"] = "Integer", ["layout"] = "Layout", ["menu"] = "Menu", ["string"] = "String",
            ["style"] = "Style", ["xml"] = "Xml"
        };
        static Dictionary<int, (string Type, string Name)> _names;
        static Dictionary<(string, string), int> _ids;
        static Dictionary<string, Dictionary<(string, string), XElement>> _values;

        public static string Dir => Path.Combine(Path.GetDirectoryName(Device.App.Location), "Resources");

        static void Load()
        {
            if (_names != null)
                return;
            var names = new Dictionary<int, (string, string)> { [Android.Resource.Id.Home] = ("id", "home") };
            var attr = Device.App.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            var designer = attr == null ? null : Device.App.GetType(attr.FullName);
            foreach (var c in _classes)
                foreach (var f in designer?.GetNestedType(c.Value)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                    if (f.FieldType == typeof(int))
                        names[(int)f.GetValue(null)] = (c.Key, f.Name);
            _ids = names.ToDictionary(p => p.Value, p => p.Key);
            _names = names;
        }

        internal static void Reset()
        {
            _names = null;
            _values = null;
        }

        public static string NameOf(int id)
        {
            Load();
            return _names.TryGetValue(id, out var n) ? n.Name : null;
        }

        internal static string TypeOf(int id)
        {
            Load();
            return _names.TryGetValue(id, out var n) ? n.Type : null;
        }

        public static int IdOf(string type, string name)
        {
            Load();
            return _ids.TryGetValue((type, name), out var id) ? id : 0;
        }

        public static string FileOf(int id)
        {
            Load();
            if (!_names.TryGetValue(id, out var n) || !Directory.Exists(Dir))
                return null;
            return Directory.GetDirectories(Dir).Where(d => Path.GetFileName(d).Split('-')[0] == n.Type)
                .OrderBy(d => d.Length)
                .SelectMany(d => Directory.GetFiles(d, "*.xml"))
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), n.Name, StringComparison.OrdinalIgnoreCase));
        }

        public static string Text(Android.Content.Context ctx, string value)
        {
            var id = value != null && value.StartsWith("@string/") ? Ref(value) : 0;
            return id == 0 ? value : (ctx?.Resources ?? Device.AppContext.Resources).GetString(id);
        }

        public static int Ref(string value)
        {
            if (value == null || !value.StartsWith("@"))
                return 0;
            var parts = value.TrimStart('@', '+').Split('/');
            if (parts.Length != 2)
                return 0;
            if (parts[0] == "android:id")
                return parts[1] == "home" ? Android.Resource.Id.Home : 0;
            return IdOf(parts[0], parts[1]);
        }

        // values*/*.xml: every named element by (type, name) per folder; string-array and integer-array are "array".
        internal static XElement Value(string type, string name, Java.Util.Locale locale)
        {
            if (_values == null)
            {
                var values = new Dictionary<string, Dictionary<(string, string), XElement>>();
                foreach (var d in Directory.Exists(Dir) ? Directory.GetDirectories(Dir, "values*") : new string[0])
                {
                    var table = values[Path.GetFileName(d)] = new Dictionary<(string, string), XElement>();
                    foreach (var f in Directory.GetFiles(d, "*.xml"))
                        foreach (var e in XDocument.Load(f).Root.Elements())
                        {
                            var t = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            table[(t.EndsWith("-array") ? "array" : t, (string)e.Attribute("name"))] = e;
                        }
                }
                _values = values;
            }
            foreach (var folder in new[] { "values-" + locale?.Language + "-r" + locale?.Country, "values-" + locale?.Language, "values" })
                if (_values.TryGetValue(folder, out var t) && t.TryGetValue((type, name), out var e))
                    return e;
            return null;
        }

        // The text of a value: references followed, Android's escapes and surrounding quotes undone.
        internal static string Resolve(XElement e, Java.Util.Locale locale)
        {
            var v = e.Value.Trim();
            if (v.StartsWith("@") && v.Contains('/'))
            {
                var p = v.TrimStart('@').Split('/');
                var r = Value(p[0], p[1], locale);
                return r == null ? v : Resolve(r, locale);
            }
            if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"')
                v = v.Substring(1, v.Length - 2);
            return v.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\\\", "\\");
        }
    }
}
