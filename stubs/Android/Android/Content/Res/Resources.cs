// Stand-in for Android.Content.Res.Resources, Configuration and Android.Util.DisplayMetrics: the
// stand-in device's full-HD landscape screen, and no hardware keyboard.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    [Register("android/content/res/Resources", DoNotGenerateAcw = true)]
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1920, HeightPixels = 1080, Density = 2f };
        public Configuration Configuration { get; } = new Configuration { Keyboard = KeyboardType.Nokeys };

        /// <summary>A resource's id by name and type, from the ids that aapt gave the app's
        /// resources (the parts' Resource classes); 0 where none has that name.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var nested = defType == "attr" ? "Attribute" : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            var field = ResourceClasses().Select(t => t.GetNestedType(nested)?.GetField(name, BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f != null);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        /// <summary>The type (drawable, layout...) and name of a resource id; null if no resource has it.</summary>
        internal (string type, string name)? Name(int id)
        {
            foreach (var nested in ResourceClasses().SelectMany(t => t.GetNestedTypes()))
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.IsLiteral && field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
                        return (nested.Name.ToLowerInvariant(), field.Name);
            return null;
        }

        static System.Collections.Generic.IEnumerable<Type> ResourceClasses() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == "Resource" && !t.IsNested);
    }

    public enum KeyboardType
    {
        Undefined = 0,
        Nokeys = 1,
        Qwerty = 2,
        Twelvekey = 3,
    }

    [Register("android/content/res/Configuration", DoNotGenerateAcw = true)]
    public class Configuration : Java.Lang.Object
    {
        public KeyboardType Keyboard { get; set; }
    }
}

namespace Android.Util
{
    [Register("android/util/DisplayMetrics", DoNotGenerateAcw = true)]
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
