// Stands in for the Android resource table: maps the app's generated Resource consts to the names of
// the files and values under Resources/ in the app's output folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    internal static class Res
    {
        private static Dictionary<string, Dictionary<string, int>> byName;
        private static Dictionary<string, Dictionary<int, string>> byValue;
        private static Dictionary<string, string> values;

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The app's const of that kind ("Layout", "Id", "drawable"...) and name; 0 when there is none.</summary>
        internal static int Id(string kind, string name)
        {
            var map = Kind(kind, true);
            return map != null && name != null && map.TryGetValue(name, out var id) ? id : 0;
        }

        internal static string Name(string kind, int id)
        {
            Load();
            return byValue != null && byValue.TryGetValue(kind, out var map) && map.TryGetValue(id, out var name) ? name : null;
        }

        /// <summary>The path of Resources/FOLDER/NAME.xml (exact name first, then ignoring case), or null.</summary>
        internal static string File(string folder, string name)
        {
            // Only the unqualified folder is searched; Android picks among variants such as
            // layout-land by device configuration.
            var dir = Path.Combine(Folder, folder);
            var path = Path.Combine(dir, name + ".xml");
            if (System.IO.File.Exists(path) || !Directory.Exists(dir))
            {
                return System.IO.File.Exists(path) ? path : null;
            }
            return Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A layout or menu file by its resource id, or NotFoundException.</summary>
        internal static XElement Xml(string kind, string folder, int id)
        {
            var name = Name(kind, id);
            var path = name == null ? null : File(folder, name);
            if (path == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} ({kind} {name})");
            }
            return XDocument.Load(path).Root;
        }

        /// <summary>A value from Resources/values/*.xml, e.g. ("string", "buy").</summary>
        internal static string Value(string kind, string name)
        {
            lock (typeof(Res))
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    // Only Resources/values is read, so qualified folders such as values-ru are
                    // ignored; a name found in two files keeps whichever file is read last.
                    var dir = Path.Combine(Folder, "values");
                    if (Directory.Exists(dir))
                    {
                        foreach (var e in Directory.GetFiles(dir, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
                        {
                            values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
                        }
                    }
                }
            }
            return values.TryGetValue(kind + "/" + name, out var value) ? value : null;
        }

        /// <summary>A literal, or the value a reference like @string/name points to.</summary>
        internal static string Resolve(string text)
        {
            if (text != null && text.StartsWith("@") && text.Contains("/"))
            {
                var parts = text.Substring(1).Split('/');
                text = Value(parts[0], parts[1]) ?? throw new Android.Content.Res.Resources.NotFoundException(text);
                return Resolve(text);
            }
            return text?.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        /// <summary>#RGB, #RRGGBB or #AARRGGBB as an ARGB int.</summary>
        internal static int ParseColor(string text)
        {
            var hex = text.Trim().TrimStart('#');
            if (hex.Length == 3)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Unlike Android resources, four-digit #ARGB is not expanded: "#F00F" parses as
            // 0x0000F00F.
            return (int)(hex.Length == 6 ? value | 0xFF000000 : value);
        }

        private static Dictionary<string, int> Kind(string kind, bool ignoreCase)
        {
            Load();
            if (byName == null)
            {
                return null;
            }
            return byName.TryGetValue(kind, out var map) ? map
                : ignoreCase ? byName.FirstOrDefault(p => string.Equals(p.Key, kind, StringComparison.OrdinalIgnoreCase)).Value : null;
        }

        /// <summary>Reads the app's generated Resource class (not Android.Resource) once it is loaded.</summary>
        private static void Load()
        {
            lock (typeof(Res))
            {
                if (byName != null)
                {
                    return;
                }
                var type = Types.AllTypes().FirstOrDefault(t => t.Name == "Resource" && t.Namespace != "Android"
                    && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null);
                if (type == null)
                {
                    return;
                }
                byName = new Dictionary<string, Dictionary<string, int>>();
                byValue = new Dictionary<string, Dictionary<int, string>>();
                foreach (var nested in type.GetNestedTypes())
                {
                    var fields = nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToList();
                    byName[nested.Name] = fields.ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                    byValue[nested.Name] = new Dictionary<int, string>();
                    foreach (var f in fields)
                    {
                        byValue[nested.Name][(int)f.GetValue(null)] = f.Name;
                    }
                }
            }
        }
    }
}
