/*
 * Turns untyped values (string-keyed dictionaries, boxed decimals and ints, strings and V2
 * resource objects) into engine value types and writes them into component properties. Three
 * static tables indexed by Type2Int ids are built when the class is first used: typed converters,
 * property setters and boxed converters. SetObject and ConvertObject pick an entry by
 * PropertyType.TypeId, and the generic Convert<T> finds its converter through GetIntType<T>. Each
 * converter starts from a caller-supplied fallback and overwrites only the fields present in the
 * input, so null input, input of the wrong shape and types without a converter all yield that
 * fallback.
 */
using System;
using System.Collections.Generic;
using Evtero.Resource.Scene.V2;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Components;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.Builders.V2
{
    public static class ResourceConverter
    {
        /// <summary>
        /// Slot i holds a Func&lt;object, T, T&gt; for the type whose Type2Int id is i, or null.
        /// Convert&lt;T&gt; casts the slot back to exactly that delegate type, so a slot must only
        /// ever hold the converter for its own type.
        /// </summary>
        private static readonly Delegate[] ConvertersArray = GetConvertersArray();

        /// <summary>
        /// Setters used by SetObject; each entry downcasts the property holder to
        /// IPropertyHolder&lt;T&gt; for its own slot type.
        /// </summary>
        private static readonly Action<IReflectComponent, IPropertyHolder, object>[] SettersArray = GetSettersArray();

        /// <summary>
        /// Boxed-in, boxed-out converters used by ConvertObject when the target type is known only
        /// at run time.
        /// </summary>
        private static readonly Func<object, object, object>[] ObjectConvertersArray = GetGettersArray();

        /// <summary>
        /// Registers the twenty supported types and fills a converter slot for each. The three
        /// table builders repeat the same registrations and rely on RegisterType giving a type the
        /// same id on every call; otherwise the tables would disagree on which index means which
        /// type.
        /// </summary>
        private static Delegate[] GetConvertersArray()
        {
            int booleanTypeId = Type2Int.Default.RegisterType<bool>();
            int singleTypeId = Type2Int.Default.RegisterType<float>();
            int stringTypeId = Type2Int.Default.RegisterType<string>();
            int int32TypeId = Type2Int.Default.RegisterType<int>();

            int colorTypeId = Type2Int.Default.RegisterType<Color>();
            int colorFTypeId = Type2Int.Default.RegisterType<ColorF>();
            int sizeTypeId = Type2Int.Default.RegisterType<Size>();
            int rectangleTypeId = Type2Int.Default.RegisterType<Rectangle>();
            int rectangleFTypeId = Type2Int.Default.RegisterType<RectangleF>();
            int vector2DTypeId = Type2Int.Default.RegisterType<Vector2D>();
            int vector3DTypeId = Type2Int.Default.RegisterType<Vector3D>();
            int hAlignmentTypeId = Type2Int.Default.RegisterType<HAlignment>();
            int vAlignmentTypeId = Type2Int.Default.RegisterType<VAlignment>();
            int stretchModeTypeId = Type2Int.Default.RegisterType<StretchMode>();
            int stretchDirectionTypeId = Type2Int.Default.RegisterType<StretchDirection>();
            int blurModeTypeId = Type2Int.Default.RegisterType<BlurMode>();
            int blendDescriptionTypeId = Type2Int.Default.RegisterType<BlendDescription>();
            int stencilDescriptionTypeId = Type2Int.Default.RegisterType<DepthStencilDescription>();
            int samplerDescriptionTypeId = Type2Int.Default.RegisterType<SamplerDescription>();
            int softInputTypeTypeId = Type2Int.Default.RegisterType<SoftInputType>();

            // The length is taken after all the registrations, so it reflects the ids obtained
            // above.
            var convertersArray = new Delegate[Type2Int.Default.LastFreeId];

            convertersArray[booleanTypeId] = new Func<object, bool, bool>(BoolConvert);
            convertersArray[singleTypeId] = new Func<object, float, float>(FloatConvert);
            // string and int have no converter, so Convert<string> and Convert<int> return the
            // fallback unless the input's runtime type already matches exactly; a boxed decimal 3m
            // requested as int yields the fallback, not 3.
            convertersArray[stringTypeId] = null;
            convertersArray[int32TypeId] = null;

            convertersArray[colorTypeId] = new Func<object, Color, Color>(ColorConvert);
            convertersArray[colorFTypeId] = new Func<object, ColorF, ColorF>(ColorFConvert);

            convertersArray[sizeTypeId] = new Func<object, Size, Size>(SizeConvert);
            convertersArray[rectangleTypeId] = new Func<object, Rectangle, Rectangle>(RectangleConvert);
            convertersArray[rectangleFTypeId] = new Func<object, RectangleF, RectangleF>(RectangleFConvert);

            convertersArray[vector2DTypeId] = new Func<object, Vector2D, Vector2D>(Vector2DConvert);
            convertersArray[vector3DTypeId] = new Func<object, Vector3D, Vector3D>(Vector3DConvert);

            // All enum types share the generic name-parsing converter, which ignores the fallback
            // value.
            convertersArray[hAlignmentTypeId] = new Func<object, HAlignment, HAlignment>(EnumConvert<HAlignment>);
            convertersArray[vAlignmentTypeId] = new Func<object, VAlignment, VAlignment>(EnumConvert<VAlignment>);
            convertersArray[stretchModeTypeId] = new Func<object, StretchMode, StretchMode>(EnumConvert<StretchMode>);
            convertersArray[stretchDirectionTypeId] = new Func<object, StretchDirection, StretchDirection>(EnumConvert<StretchDirection>);
            convertersArray[blurModeTypeId] = new Func<object, BlurMode, BlurMode>(EnumConvert<BlurMode>);
            // The three description types convert only from their matching resource objects, never
            // from dictionaries.
            convertersArray[blendDescriptionTypeId] = new Func<object, BlendDescription, BlendDescription>(BlendDescriptionConvert);
            convertersArray[stencilDescriptionTypeId] = new Func<object, DepthStencilDescription, DepthStencilDescription>(StencilDescriptionConvert);
            convertersArray[samplerDescriptionTypeId] = new Func<object, SamplerDescription, SamplerDescription>(SamplerDescriptionConvert);
            convertersArray[softInputTypeTypeId] = new Func<object, SoftInputType, SoftInputType>(EnumConvert<SoftInputType>);
            return convertersArray;
        }

        /// <summary>
        /// Builds one setter per supported type. Unlike the converter table, string and int get
        /// setters too; these write the holder's default unless the value already has the exact
        /// type.
        /// </summary>
        private static Action<IReflectComponent, IPropertyHolder, object>[] GetSettersArray()
        {
            int booleanTypeId = Type2Int.Default.RegisterType<bool>();
            int singleTypeId = Type2Int.Default.RegisterType<float>();
            int stringTypeId = Type2Int.Default.RegisterType<string>();
            int int32TypeId = Type2Int.Default.RegisterType<int>();

            int colorTypeId = Type2Int.Default.RegisterType<Color>();
            int colorFTypeId = Type2Int.Default.RegisterType<ColorF>();
            int sizeTypeId = Type2Int.Default.RegisterType<Size>();
            int rectangleTypeId = Type2Int.Default.RegisterType<Rectangle>();
            int rectangleFTypeId = Type2Int.Default.RegisterType<RectangleF>();
            int vector2DTypeId = Type2Int.Default.RegisterType<Vector2D>();
            int vector3DTypeId = Type2Int.Default.RegisterType<Vector3D>();
            int hAlignmentTypeId = Type2Int.Default.RegisterType<HAlignment>();
            int vAlignmentTypeId = Type2Int.Default.RegisterType<VAlignment>();
            int stretchModeTypeId = Type2Int.Default.RegisterType<StretchMode>();
            int stretchDirectionTypeId = Type2Int.Default.RegisterType<StretchDirection>();
            int blurModeTypeId = Type2Int.Default.RegisterType<BlurMode>();
            int blendDescriptionTypeId = Type2Int.Default.RegisterType<BlendDescription>();
            int stencilDescriptionTypeId = Type2Int.Default.RegisterType<DepthStencilDescription>();
            int samplerDescriptionTypeId = Type2Int.Default.RegisterType<SamplerDescription>();
            int softInputTypeTypeId = Type2Int.Default.RegisterType<SoftInputType>();

            var settersArray = new Action<IReflectComponent, IPropertyHolder, object>[Type2Int.Default.LastFreeId];

            settersArray[booleanTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<bool>);
            settersArray[singleTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<float>);
            settersArray[stringTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<string>);
            settersArray[int32TypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<int>);

            settersArray[colorTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<Color>);
            settersArray[colorFTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<ColorF>);

            settersArray[sizeTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<Size>);
            settersArray[rectangleTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<Rectangle>);
            settersArray[rectangleFTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<RectangleF>);

            settersArray[vector2DTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<Vector2D>);
            settersArray[vector3DTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<Vector3D>);

            settersArray[hAlignmentTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<HAlignment>);
            settersArray[vAlignmentTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<VAlignment>);
            settersArray[stretchModeTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<StretchMode>);
            settersArray[stretchDirectionTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<StretchDirection>);
            settersArray[blurModeTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<BlurMode>);
            settersArray[blendDescriptionTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<BlendDescription>);
            settersArray[stencilDescriptionTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<DepthStencilDescription>);
            settersArray[samplerDescriptionTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<SamplerDescription>);
            settersArray[softInputTypeTypeId] = new Action<IReflectComponent, IPropertyHolder, object>(SetObject<SoftInputType>);
            return settersArray;
        }

        /// <summary>
        /// Wraps Convert&lt;T&gt; for each supported type so that a boxed fallback can be passed
        /// and a boxed result returned.
        /// </summary>
        private static Func<object, object, object>[] GetGettersArray()
        {
            int booleanTypeId = Type2Int.Default.RegisterType<bool>();
            int singleTypeId = Type2Int.Default.RegisterType<float>();
            int stringTypeId = Type2Int.Default.RegisterType<string>();
            int int32TypeId = Type2Int.Default.RegisterType<int>();

            int colorTypeId = Type2Int.Default.RegisterType<Color>();
            int colorFTypeId = Type2Int.Default.RegisterType<ColorF>();
            int sizeTypeId = Type2Int.Default.RegisterType<Size>();
            int rectangleTypeId = Type2Int.Default.RegisterType<Rectangle>();
            int rectangleFTypeId = Type2Int.Default.RegisterType<RectangleF>();
            int vector2DTypeId = Type2Int.Default.RegisterType<Vector2D>();
            int vector3DTypeId = Type2Int.Default.RegisterType<Vector3D>();
            int hAlignmentTypeId = Type2Int.Default.RegisterType<HAlignment>();
            int vAlignmentTypeId = Type2Int.Default.RegisterType<VAlignment>();
            int stretchModeTypeId = Type2Int.Default.RegisterType<StretchMode>();
            int stretchDirectionTypeId = Type2Int.Default.RegisterType<StretchDirection>();
            int blurModeTypeId = Type2Int.Default.RegisterType<BlurMode>();
            int blendDescriptionTypeId = Type2Int.Default.RegisterType<BlendDescription>();
            int stencilDescriptionTypeId = Type2Int.Default.RegisterType<DepthStencilDescription>();
            int samplerDescriptionTypeId = Type2Int.Default.RegisterType<SamplerDescription>();
            int softInputTypeTypeId = Type2Int.Default.RegisterType<SoftInputType>();

            var gettersArray = new Func<object, object, object>[Type2Int.Default.LastFreeId];

            gettersArray[booleanTypeId] = new Func<object, object, object>(ConvertObject<bool>);
            gettersArray[singleTypeId] = new Func<object, object, object>(ConvertObject<float>);
            gettersArray[stringTypeId] = new Func<object, object, object>(ConvertObject<string>);
            gettersArray[int32TypeId] = new Func<object, object, object>(ConvertObject<int>);

            gettersArray[colorTypeId] = new Func<object, object, object>(ConvertObject<Color>);
            gettersArray[colorFTypeId] = new Func<object, object, object>(ConvertObject<ColorF>);

            gettersArray[sizeTypeId] = new Func<object, object, object>(ConvertObject<Size>);
            gettersArray[rectangleTypeId] = new Func<object, object, object>(ConvertObject<Rectangle>);
            gettersArray[rectangleFTypeId] = new Func<object, object, object>(ConvertObject<RectangleF>);

            gettersArray[vector2DTypeId] = new Func<object, object, object>(ConvertObject<Vector2D>);
            gettersArray[vector3DTypeId] = new Func<object, object, object>(ConvertObject<Vector3D>);

            gettersArray[hAlignmentTypeId] = new Func<object, object, object>(ConvertObject<HAlignment>);
            gettersArray[vAlignmentTypeId] = new Func<object, object, object>(ConvertObject<VAlignment>);
            gettersArray[stretchModeTypeId] = new Func<object, object, object>(ConvertObject<StretchMode>);
            gettersArray[stretchDirectionTypeId] = new Func<object, object, object>(ConvertObject<StretchDirection>);
            gettersArray[blurModeTypeId] = new Func<object, object, object>(ConvertObject<BlurMode>);
            gettersArray[blendDescriptionTypeId] = new Func<object, object, object>(ConvertObject<BlendDescription>);
            gettersArray[stencilDescriptionTypeId] = new Func<object, object, object>(ConvertObject<DepthStencilDescription>);
            gettersArray[samplerDescriptionTypeId] = new Func<object, object, object>(ConvertObject<SamplerDescription>);
            gettersArray[softInputTypeTypeId] = new Func<object, object, object>(ConvertObject<SoftInputType>);
            return gettersArray;
        }

        /// <summary>
        /// Converts value to the property's type and writes it into instance, choosing the typed
        /// setter by the property's type id. A type without a setter is skipped silently: nothing
        /// is written and no error is raised.
        /// </summary>
        public static void SetObject(IReflectComponent instance, IPropertyHolder property, object value)
        {
            var setter = SettersArray[property.PropertyType.TypeId];
            if (setter != null)
            {
                setter(instance, property, value);
            }
        }

        /// <summary>
        /// Returns value converted to the type described by propertyType, boxed. defaultValue is
        /// both the result for null or unconvertible input and the base that partial input such as
        /// {"x": 1} is merged into.
        /// </summary>
        public static object ConvertObject(PropertyType propertyType, object value, object defaultValue)
        {
            var converter = ObjectConvertersArray[propertyType.TypeId];
            if (converter != null)
            {
                return converter(value, defaultValue);
            }
            // For an unsupported type id, value is ignored and the default comes back unchanged.
            return defaultValue;
        }

        public static object ConvertObject<T>(object value, object defaultValue)
        {
            // Unboxing a null defaultValue when T is a value type throws NullReferenceException,
            // so value-type ids need a boxed T as the default.
            return Convert<T>(value, (T)defaultValue);
        }

        public static void SetObject<T>(IReflectComponent instance, IPropertyHolder property, object value)
        {
            // Throws InvalidCastException if the holder passed in for this type id is not an
            // IPropertyHolder of the same T.
            var properyHolder = (IPropertyHolder<T>)property;
            // The holder's DefaultValue is the fallback and the merge base: a null value writes
            // that default, and {"y": 4} for a Vector2D property keeps the default X and sets Y to
            // 4.
            T convertedValue = Convert<T>(value, properyHolder.DefaultValue);

            properyHolder.Set(instance, convertedValue);
        }

        /// <summary>
        /// Uses default(T) as both the fallback and the merge base, so a missing vector component
        /// becomes 0 and null gives default(T).
        /// </summary>
        public static T Convert<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }

            return Convert<T>(value, default(T));
        }

        /// <summary>
        /// Resolution order: null returns inObj; an exact runtime-type match is returned as is;
        /// otherwise the type's table converter, if there is one, builds the result starting from
        /// inObj. Input with no converter, such as a boxed decimal requested as string, returns
        /// inObj unchanged.
        /// </summary>
        public static T Convert<T>(object fromObj, T inObj)
        {
            if (fromObj == null)
            {
                return inObj;
            }

            // This compares exact types, so a subclass of T or a boxed int requested as float
            // skips this shortcut and goes through the table; an int for float reaches
            // FloatConvert.
            if (fromObj.GetType() == typeof(T))
            {
                return (T)fromObj;
            }

            // The converter is looked up by the id GetIntType reports for T, which has to be the
            // same index the tables were filled with.
            int typeId = Type2Int.Default.GetIntType<T>();
            var converter = ConvertersArray[typeId];

            if (converter != null)
            {
                // The slot is cast back to its typed delegate. For struct types inObj is a copy,
                // so the converter's field writes reach the caller only through the returned
                // value.
                inObj = ((Func<object, T, T>)converter)(fromObj, inObj);
            }
            return inObj;
        }

        /// <summary>
        /// Needs a string that holds a member name. Any other input type throws
        /// InvalidCastException, and a name matching no member throws ArgumentException. Matching
        /// is case-sensitive, a numeric string such as "2" parses to that underlying value even
        /// when no member has it, and the fallback inObj is never used.
        /// </summary>
        private static T EnumConvert<T>(object fromObj, T inObj)
        {
            return (T)Enum.Parse(typeof(T), (string)fromObj);
        }

        /// <summary>
        /// Strings go to bool.Parse, which accepts "true" or "false" in any letter case with
        /// surrounding spaces and throws FormatException otherwise, for example on "1". Other
        /// inputs go to System.Convert.ToBoolean, so a boxed int 0 gives false and any nonzero
        /// number gives true.
        /// </summary>
        private static bool BoolConvert(object fromObj, bool inObj)
        {
            var fromString = fromObj as string;
            if (fromString == null)
            {
                return System.Convert.ToBoolean(fromObj);
            }

            return bool.Parse(fromString);
        }

        /// <summary>
        /// Accepts the same two numeric shapes as the other converters. A boxed decimal such as
        /// 0.25m becomes 0.25f; anything else is unboxed as int, so a boxed 3 becomes 3f while a
        /// boxed long or double throws InvalidCastException.
        /// </summary>
        private static float FloatConvert(object fromObj, float inObj)
        {
            if (fromObj is decimal)
            {
                return (float)(decimal)fromObj;
            }
            else
            {
                return (int)fromObj;
            }
        }

        /// <summary>
        /// Merges the "x" and "y" entries of a string-keyed dictionary into inObj. Absent or null
        /// entries keep inObj's component, and input that is not a dictionary returns inObj
        /// unchanged; with inObj (5, 7) and {"x": 2} the result is (2, 7).
        /// </summary>
        private static Vector2D Vector2DConvert(object fromObj, Vector2D inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                // value can be reused across keys because TryGetValue resets it to null when a key
                // is missing, so one key's value never leaks into the next component.
                fromDictionary.TryGetValue("x", out value);

                if (value != null)
                {
                    // Each component must be a boxed decimal or int; 1.5m becomes 1.5f and a boxed
                    // 2 becomes 2f.
                    inObj.X = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("y", out value);

                if (value != null)
                {
                    inObj.Y = value is decimal ? (float)(decimal)value : (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Same merge as the 2D case with an added "z" key: {"z": 1} over (1, 2, 3) gives (1, 2,
        /// 1).
        /// </summary>
        private static Vector3D Vector3DConvert(object fromObj, Vector3D inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("x", out value);

                if (value != null)
                {
                    inObj.X = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("y", out value);

                if (value != null)
                {
                    inObj.Y = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("z", out value);

                if (value != null)
                {
                    inObj.Z = value is decimal ? (float)(decimal)value : (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Merges byte channels from the keys "r", "g", "b" and "a"; missing channels keep inObj's
        /// value.
        /// </summary>
        private static Color ColorConvert(object fromObj, Color inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("r", out value);

                if (value != null)
                {
                    // Channels must be boxed ints, so a decimal such as 0.5m throws
                    // InvalidCastException. In an unchecked context the byte cast keeps only the
                    // low eight bits: 256 becomes 0, 300 becomes 44 and -1 becomes 255.
                    inObj.R = (byte)(int)value;
                }

                fromDictionary.TryGetValue("g", out value);

                if (value != null)
                {
                    inObj.G = (byte)(int)value;
                }

                fromDictionary.TryGetValue("b", out value);

                if (value != null)
                {
                    inObj.B = (byte)(int)value;
                }

                fromDictionary.TryGetValue("a", out value);

                if (value != null)
                {
                    inObj.A = (byte)(int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Float counterpart of ColorConvert with the same keys. Values are copied without scaling
        /// or clamping, so an int 255 becomes 255f, not 1.
        /// </summary>
        private static ColorF ColorFConvert(object fromObj, ColorF inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("r", out value);

                if (value != null)
                {
                    inObj.R = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("g", out value);

                if (value != null)
                {
                    inObj.G = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("b", out value);

                if (value != null)
                {
                    inObj.B = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("a", out value);

                if (value != null)
                {
                    inObj.A = value is decimal ? (float)(decimal)value : (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Reads integer width and height from "w" and "h"; other keys are ignored.
        /// </summary>
        private static Size SizeConvert(object fromObj, Size inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("w", out value);

                if (value != null)
                {
                    // Only boxed ints are accepted; any decimal, even an integral one such as 10m,
                    // throws InvalidCastException rather than being rounded.
                    inObj.Width = (int)value;
                }

                fromDictionary.TryGetValue("h", out value);

                if (value != null)
                {
                    inObj.Height = (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Integer rectangle built from "x", "y", "w" and "h" and merged into inObj like the
        /// vectors; each value must be a boxed int.
        /// </summary>
        private static Rectangle RectangleConvert(object fromObj, Rectangle inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("x", out value);

                if (value != null)
                {
                    inObj.X = (int)value;
                }

                fromDictionary.TryGetValue("y", out value);

                if (value != null)
                {
                    inObj.Y = (int)value;
                }

                fromDictionary.TryGetValue("w", out value);

                if (value != null)
                {
                    inObj.Width = (int)value;
                }

                fromDictionary.TryGetValue("h", out value);

                if (value != null)
                {
                    inObj.Height = (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Float rectangle with the same keys as RectangleConvert, taking a decimal or an int per
        /// component, so {"w": 0.5} over a rectangle of width 4 gives width 0.5 and keeps X, Y and
        /// Height.
        /// </summary>
        private static RectangleF RectangleFConvert(object fromObj, RectangleF inObj)
        {
            var fromDictionary = fromObj as Dictionary<string, object>;
            if (fromDictionary != null)
            {
                object value;
                fromDictionary.TryGetValue("x", out value);

                if (value != null)
                {
                    inObj.X = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("y", out value);

                if (value != null)
                {
                    inObj.Y = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("w", out value);

                if (value != null)
                {
                    inObj.Width = value is decimal ? (float)(decimal)value : (int)value;
                }

                fromDictionary.TryGetValue("h", out value);

                if (value != null)
                {
                    inObj.Height = value is decimal ? (float)(decimal)value : (int)value;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Copies a BlendDescriptionResource into inObj; any other input, including a dictionary,
        /// returns inObj unchanged.
        /// </summary>
        private static BlendDescription BlendDescriptionConvert(object fromObj, BlendDescription inObj)
        {
            var fromBlend = fromObj as BlendDescriptionResource;
            if (fromBlend != null)
            {
                inObj.Enable = fromBlend.Enable;
                inObj.BlendFunction = fromBlend.BlendFunction;
                inObj.SourceBlendFactor = fromBlend.SourceBlendFactor;
                inObj.DestinationBlendFactor = fromBlend.DestinationBlendFactor;
                inObj.ColorWriteMask = fromBlend.ColorWriteMask;
                // With SeparateAlpha off, the alpha function and factors mirror the color ones and
                // the resource's own alpha fields are ignored. With the resource defaults both
                // color and alpha end up as Add, One, Zero.
                if (fromBlend.SeparateAlpha)
                {
                    inObj.BlendAlphaFunction = fromBlend.BlendAlphaFunction;
                    inObj.SourceAlphaBlendFactor = fromBlend.SourceAlphaBlendFactor;
                    inObj.DestinationAlphaBlendFactor = fromBlend.DestinationAlphaBlendFactor;
                }
                else
                {
                    inObj.BlendAlphaFunction = fromBlend.BlendFunction;
                    inObj.SourceAlphaBlendFactor = fromBlend.SourceBlendFactor;
                    inObj.DestinationAlphaBlendFactor = fromBlend.DestinationBlendFactor;
                }
            }
            return inObj;
        }

        /// <summary>
        /// Copies the stencil settings from a StencilDescriptionResource. Fields of inObj that are
        /// not assigned below keep their incoming values, and any other input returns inObj
        /// unchanged.
        /// </summary>
        private static DepthStencilDescription StencilDescriptionConvert(object fromObj, DepthStencilDescription inObj)
        {
            var fromStencil = fromObj as StencilDescriptionResource;
            if (fromStencil != null)
            {
                inObj.StencilEnable = fromStencil.Enable;
                inObj.ReferenceValue = fromStencil.ReferenceValue;
                inObj.StencilFunction = fromStencil.Function;
                inObj.Fail = fromStencil.Fail;
                inObj.StencilMask = fromStencil.Mask;
                inObj.StencilWriteMask = fromStencil.WriteMask;
                inObj.ZFail = fromStencil.ZFail;
                inObj.ZPass = fromStencil.ZPass;
            }
            return inObj;
        }

        /// <summary>
        /// Copies the min and mag filters and the U and V address modes from a
        /// SamplerDescriptionResource; other fields, and any other input, leave inObj as it was.
        /// </summary>
        private static SamplerDescription SamplerDescriptionConvert(object fromObj, SamplerDescription inObj)
        {
            var fromSampler = fromObj as SamplerDescriptionResource;
            if (fromSampler != null)
            {
                inObj.MinFilter = fromSampler.MinFilter;
                inObj.MagFilter = fromSampler.MagFilter;
                inObj.AddressModeU = fromSampler.AddressModeU;
                inObj.AddressModeV = fromSampler.AddressModeV;
            }
            return inObj;
        }
    }
}
