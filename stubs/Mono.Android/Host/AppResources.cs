// Stands in for Android's resource system, which cannot run here: the app's Resource class names the ids, and its XML is read from the output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace AndroidHost
{
    internal static class AppResources
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, Dictionary<string, int>> ids;

        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

        internal static string PackageName => (string)Manifest.Attribute("package");

        internal static string Label => (string)Manifest.Element("application")?.Attribute(AndroidNs + "label") ?? PackageName;

        internal static string ProviderAuthority => (string)Manifest.Descendants("provider").FirstOrDefault()?.Attribute(AndroidNs + "authorities");

        // The constants of the app's Resource class (named by its ResourceDesigner attribute) and of Android.Resource, by kind and name.
        static Dictionary<string, Dictionary<string, int>> Ids
        {
            get
            {
                if (ids == null)
                {
                    var designer = Device.Current.App.GetType().Assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                    var resource = Device.Current.App.GetType().Assembly.GetType(designer.FullName);
                    ids = new Dictionary<string, Dictionary<string, int>>();
                    foreach (var kind in resource.GetNestedTypes().Concat(typeof(Android.Resource).GetNestedTypes()))
                    {
                        var prefix = kind.DeclaringType == typeof(Android.Resource) ? "android:" : "";
                        if (!ids.TryGetValue(prefix + kind.Name.ToLowerInvariant(), out var names))
                        {
                            ids[prefix + kind.Name.ToLowerInvariant()] = names = new Dictionary<string, int>();
                        }
                        foreach (var constant in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                        {
                            names[constant.Name] = (int)constant.GetRawConstantValue();
                        }
                    }
                }
                return ids;
            }
        }

        internal static int Id(string kind, string name)
        {
            return Ids.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id) ? id : 0;
        }

        internal static string Name(string kind, int id)
        {
            if (Ids.TryGetValue(kind, out var names) && names.FirstOrDefault(n => n.Value == id).Key is string name)
            {
                return name;
            }
            return Ids.TryGetValue("android:" + kind, out var platform) ? platform.FirstOrDefault(n => n.Value == id).Key : null;
        }

        // "@+id/x", "@drawable/x", "@android:id/x" to the constant's value.
        internal static int Reference(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@"))
            {
                return 0;
            }
            var parts = value.TrimStart('@', '+').Split('/');
            var kind = parts[0];
            int id = Id(kind, parts[1]);
            if (id == 0)
            {
                throw new InvalidOperationException("Resource " + value + " has no constant in the Resource class.");
            }
            return id;
        }

        internal static View InflateLayout(Context context, int layoutId)
        {
            var name = Name("layout", layoutId) ?? throw new ArgumentException("No layout with id " + layoutId);
            return Create(context, XDocument.Load(Path.Combine(Folder, "layout", name + ".xml")).Root);
        }

        static View Create(Context context, XElement element)
        {
            // Unlike Android's inflater, include and merge tags get no special handling here and
            // are looked up as view classes.
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context, new XmlAttributes(element));
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(context, child));
            }
            return view;
        }

        // A plain tag names a class of Android.Widget, Android.Views or Android.Webkit; a dotted one names a class by its full name.
        static Type ViewType(string tag)
        {
            lock (ViewTypes)
            {
                if (!ViewTypes.TryGetValue(tag, out var type))
                {
                    var names = tag.Contains('.') ? new[] { tag } : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => names.Contains(t.FullName, StringComparer.OrdinalIgnoreCase))
                        ?? throw new InvalidOperationException("No view class for <" + tag + ">");
                    ViewTypes[tag] = type;
                }
                return type;
            }
        }

        internal static string DrawableFile(int id) => Path.Combine(Folder, "drawable", Name("drawable", id) + ".png");

        internal static void InflateMenu(Context context, int menuId, Menu menu)
        {
            var name = Name("menu", menuId) ?? throw new ArgumentException("No menu with id " + menuId);
            foreach (var item in XDocument.Load(Path.Combine(Folder, "menu", name + ".xml")).Root.Elements("item"))
            {
                var attrs = new XmlAttributes(item);
                // The title is used as written, so a @string reference stays literal, unlike
                // Android, which resolves it; only top-level item elements are read, so groups and
                // submenus are skipped.
                var menuItem = new MenuItem { ItemId = attrs.ResourceId("id"), TitleFormatted = attrs.Get("title"), IsVisible = attrs.Get("visible") != "false" };
                var provider = attrs.Get("actionProviderClass");
                if (provider != null)
                {
                    menuItem.ActionProvider = (AndroidX.Core.View.ActionProvider)Activator.CreateInstance(ViewType(provider), context);
                }
                menu.Items.Add(menuItem);
            }
        }

        static readonly Lazy<List<XElement>> Values = new Lazy<List<XElement>>(() => Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()).ToList());

        internal static string Value(string kind, int id)
        {
            var name = Name(kind, id);
            return Values.Value.FirstOrDefault(e => e.Name.LocalName == kind && (string)e.Attribute("name") == name)?.Value ?? throw new ArgumentException("No " + kind + " " + name);
        }

        internal static string[] Array(int id)
        {
            var name = Name("array", id);
            return Values.Value.First(e => e.Name.LocalName.EndsWith("array") && (string)e.Attribute("name") == name).Elements("item").Select(i => i.Value).ToArray();
        }

        // The roots of the FileProvider's paths file: name to folder under the files folder.
        internal static IEnumerable<KeyValuePair<string, string>> FilePaths()
        {
            return XDocument.Load(Path.Combine(Folder, "xml", "file_paths.xml")).Root.Elements("files-path")
                .Select(e => new KeyValuePair<string, string>((string)e.Attribute("name"), (string)e.Attribute("path")));
        }
    }

    // The attributes of one XML element; names are read without their namespace prefix.
    internal class XmlAttributes : Java.Lang.Object, Android.Util.IAttributeSet
    {
        readonly Dictionary<string, string> values;

        internal XmlAttributes(XElement element)
        {
            // Names lose their prefix, so android:id and app:id collide and the first one wins;
            // Android's attribute sets keep namespaces apart.
            values = element.Attributes().GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value);
        }

        internal string Get(string name)
        {
            return values.TryGetValue(name, out var value) ? value : null;
        }

        internal int ResourceId(string name)
        {
            return AppResources.Reference(Get(name));
        }
    }
}

namespace Android
{
    /// <summary>
    /// Only three platform constants exist here, so Name and Reference find few android: ids,
    /// unlike the full Android.Resource.
    /// </summary>
    public static class Resource
    {
        public static class Drawable
        {
            public const int StatNotifyChat = 17301647;
        }

        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}
