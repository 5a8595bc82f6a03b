// Stand-in internals: the app's resources, found through its [assembly: Android.Runtime.ResourceDesigner] class and the
// "Resources" folder copied beside the app assembly (layout/, values/, menu/, xml/, drawable/, anim/).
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
        static Dictionary<(string, string), XElement> _values;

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
            // Of the framework's android:id references, only home resolves here. Any other
            // @android:id/ name gives 0, whereas on Android each one names a framework id.
            if (parts[0] == "android:id")
                return parts[1] == "home" ? Android.Resource.Id.Home : 0;
            return IdOf(parts[0], parts[1]);
        }

        // values/*.xml: every named element by (type, name); string-array and integer-array are "array".
        internal static XElement Value(string type, string name)
        {
            if (_values == null)
            {
                var values = new Dictionary<(string, string), XElement>();
                var d = Path.Combine(Dir, "values");
                foreach (var f in Directory.Exists(d) ? Directory.GetFiles(d, "*.xml") : new string[0])
                    foreach (var e in XDocument.Load(f).Root.Elements())
                    {
                        var t = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                        values[(t.EndsWith("-array") ? "array" : t, (string)e.Attribute("name"))] = e;
                    }
                _values = values;
            }
            return _values.TryGetValue((type, name), out var v) ? v : null;
        }

        // The text of a value: references followed, Android's escapes and surrounding quotes undone.
        internal static string Resolve(XElement e)
        {
            var v = e.Value.Trim();
            if (v.StartsWith("@") && v.Contains('/'))
            {
                var p = v.TrimStart('@').Split('/');
                var r = Value(p[0], p[1]);
                return r == null ? v : Resolve(r);
            }
            if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"')
                v = v.Substring(1, v.Length - 2);
            return v.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\\\", "\\");
        }
    }
}
