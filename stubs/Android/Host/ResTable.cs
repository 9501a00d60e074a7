// Stand-in for Android's resource table: ids come from the app's generated Resource class and
// map back to names; files are read from the app's Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Host
{
    static class ResTable
    {
        static readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
        static readonly Dictionary<(string, int), string> names = new Dictionary<(string, int), string>();
        static Dictionary<string, string> colors;
        static string label;

        internal static Assembly App;
        internal static string Root => AppContext.BaseDirectory;

        internal static void Load(Assembly app)
        {
            App = app;
            Type resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (Type kind in resource.GetNestedTypes()) {
                foreach (FieldInfo f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))) {
                    ids[(kind.Name, f.Name)] = (int)f.GetValue(null);
                    names[(kind.Name, (int)f.GetValue(null))] = f.Name;
                }
            }
        }

        internal static int Id(string kind, string name) => ids.TryGetValue((kind, name), out int id) ? id : 0;

        internal static string Name(string kind, int id)
        {
            // Android throws Resources.NotFoundException for an unknown id; this stub throws a
            // plain RuntimeException.
            return names.TryGetValue((kind, id), out string name) ? name : throw new Java.Lang.RuntimeException("Resource ID #0x" + id.ToString("x") + " not found");
        }

        internal static string File(string folder, string kind, int id)
        {
            return Directory.GetFiles(Path.Combine(Root, "Resources", folder), Name(kind, id) + ".*").First();
        }

        internal static string AppLabel => label ??= XDocument.Load(Path.Combine(Root, "Properties", "AndroidManifest.xml")).Root
            .Element("application").Attributes().First(a => a.Name.LocalName == "label").Value;

        internal static Android.Graphics.Color Color(int id)
        {
            colors ??= XDocument.Load(Path.Combine(Root, "Resources", "values", "colors.xml")).Root.Elements("color")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Trim());
            string value = colors[Name("Color", id)];
            return value.StartsWith("@color/") ? Color(Id("Color", value.Substring(7))) : Android.Graphics.Color.ParseColor(value);
        }
    }
}
