/*
 * Converts parsed V1 scene descriptions into runtime resource objects. Each GetFromDescription
 * overload first calls the overload for its base resource type, reached through explicit casts,
 * and then copies its own members. One call on a derived resource therefore walks the chain down
 * to SceneObjectResource, which sets Id. Each overload returns the object it filled. Interpolation
 * data is converted frame by frame, and CopyFieldsInStruct copies each keyframe value into the
 * target struct type by member name.
 */
using Evtero.Resource.Scene;
using Evtero.Resource.Scene.V2;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Evtero.Resource.Scene.V1
{
    public static class TypesExtensions
    {
        /// <summary>
        /// Copies the four bytes channel by channel, so a default description gives Color(255, 255,
        /// 255, 255). A null description throws.
        /// </summary>
        public static Color GetFromColorDescription(ColorDescription descr)
        {
            return new Color(descr.R, descr.G, descr.B, descr.A);
        }

        /// <summary>
        /// Builds a T from an S by copying members that have the same name. For example, an S with
        /// X=3, Y=4 and Z=5 copied into a T with X and Y gives X=3 and Y=4, and Z is ignored. T
        /// members with no S counterpart keep their default values, and a null source yields new
        /// T().
        /// </summary>
        static public T CopyFieldsInStruct<T, S>(S fromObj) where T : struct
        {
            if (fromObj != null)
            {
                Type DT = typeof(T);
                Type ST = typeof(S);
                // When the types are the same, the value itself is returned and reflection is
                // skipped.
                if (DT == ST)
                    return (T)(object)fromObj;
                // The new T is boxed once and every setter writes into that box. Writes made to an
                // unboxed local would land on temporary boxes and be lost.
                object retObj = new T();
                var members = new List<MemberInfo>();
                members.AddRange(ST.GetRuntimeProperties());
                members.AddRange(ST.GetRuntimeFields());
                foreach (var sMember in members)
                {
                    PropertyInfo sProperty = (sMember as PropertyInfo);
                    FieldInfo sField = (sMember as FieldInfo);
                    string sMemberName = sMember.Name;
                    // Reads through the getter or the field, depending on which kind of member it
                    // is. The SetValue calls below throw ArgumentException when the value's type
                    // does not fit the target member.
                    object sMemberValue = (sProperty != null) ? sProperty.GetValue(fromObj, null) : sField.GetValue(fromObj);

                    var dProperty = DT.GetRuntimeProperty(sMemberName);
                    var dField = DT.GetRuntimeField(sMemberName);

                    // If T has both a property and a field with this name, both are written.
                    if (dProperty != null)
                        dProperty.SetValue(retObj, sMemberValue, null);

                    if (dField != null)
                        dField.SetValue(retObj, sMemberValue);
                }
                return (T)retObj;
            }
            else
                return new T();
        }


        /// <summary>
        /// Copies the keyframe time, then converts the value and both control points from S to T by
        /// member name. When S and T are the same type, the values pass through unchanged.
        /// </summary>
        public static Transformation<T> GetFromDescription<T, S>(this Transformation<T> tr, TransformationDescription<S> descr) where T : struct
        {
            tr.Time = descr.Time;
            tr.value = CopyFieldsInStruct<T, S>(descr.value);
            tr.PreviousControlPoint = CopyFieldsInStruct<T, S>(descr.PreviousControlPoint);
            tr.NextControlPoint = CopyFieldsInStruct<T, S>(descr.NextControlPoint);
            return tr;
        }

        /// <summary>
        /// Copies the loop settings and both types, then rebuilds Frames with one
        /// Transformation&lt;T&gt; for each TransformationDescription&lt;S&gt;.
        /// </summary>
        public static Interpolation<T> GetFromDescription<T, S>(this Interpolation<T> inter, InterpolationDescription<S> descr) where T : struct
        {
            inter.InterpolationType = descr.InterpolationType;
            inter.TransformationType = descr.TransformationType;
            inter.Iterations = descr.Iterations;
            inter.LoopTime = descr.LoopTime;
            // An empty frames array gives an empty Frames array. Indexes are kept, so the frames
            // stay in the description's order.
            inter.Frames = new Transformation<T>[descr.Frames.Length];
            int inc = 0;
            foreach (var desctr in descr.Frames)
            {
                Transformation<T> tr = new Transformation<T>();
                // The value returned by GetFromDescription is the one stored, so the filled result
                // is kept even if Transformation<T> is a value type and tr was passed as a copy.
                inter.Frames[inc] = tr.GetFromDescription(desctr);
                inc++;
            }
            return inter;
        }

        /// <summary>
        /// The casts select the SceneObjectResource overload; without them, overload resolution
        /// would bind to this same method and recurse without end. The same holds for every
        /// overload below that casts before calling.
        /// </summary>
        public static BlendEffect GetFromDescription(this BlendEffect be, BlendEffectDescription descr)
        {
            ((SceneObjectResource)be).GetFromDescription((SceneObjectDescription)descr);
            be.Enable = descr.Enable;
            be.BlendFunction = descr.BlendFunction;
            be.SourceColorBlendFactor = descr.SourceColorBlendFactor;
            be.DestinationColorBlendFactor = descr.DestinationColorBlendFactor;
            return be;
        }

        /// <summary>
        /// Sets Id through the base overload, then converts the three colour descriptions, each of
        /// which must be non-null.
        /// </summary>
        public static ProgressBarStyleResource GetFromDescription(this ProgressBarStyleResource be, ProgressBarStyleDescription descr)
        {
            ((SceneObjectResource)be).GetFromDescription((SceneObjectDescription)descr);
            be.MinColor = GetFromColorDescription(descr.MinColor);
            be.MiddleColor = GetFromColorDescription(descr.MiddleColor);
            be.MaxColor = GetFromColorDescription(descr.MaxColor);
            return be;
        }

        /// <summary>
        /// Bottom of every chain: only Id is copied, and a null Id is copied as it is.
        /// </summary>
        public static SceneObjectResource GetFromDescription(this SceneObjectResource so, SceneObjectDescription descr)
        {
            so.Id = descr.Id;
            return so;
        }

        /// <summary>
        /// Fills the widget and placement members through the WidgetResource overload first, then
        /// the sprite, font, text and Down state. This applies to any AbstractButtonResource, such
        /// as ButtonResource or CheckBoxResource.
        /// </summary>
        public static AbstractButtonResource GetFromDescription(this AbstractButtonResource btn, AbstractButtonSceneObjectDescription descr)
        {
            ((WidgetResource)btn).GetFromDescription((WidgetDescription)descr);
            btn.SpriteName = descr.SpriteName;
            btn.FontName = descr.FontName;
            btn.Text = descr.Text;
            btn.Down = descr.Down;
            return btn;
        }

        /// <summary>
        /// Min, Max and Value are copied without checks, so a Value outside Min..Max passes through
        /// as it is.
        /// </summary>
        public static ProgressBarResource GetFromDescription(this ProgressBarResource btn, ProgressBarDescription descr)
        {
            ((WidgetResource)btn).GetFromDescription((WidgetDescription)descr);
            btn.SpriteName = descr.SpriteName;
            btn.FontName = descr.FontName;
            btn.Format = descr.Format;
            btn.Min = descr.Min;
            btn.Max = descr.Max;
            btn.Value = descr.Value;
            return btn;
        }

        /// <summary>
        /// This is where NormalId becomes EnabledId and PressedId becomes PressedEnabledId. Stacked
        /// buttons and check boxes derive from both types, so this overload can fill them too.
        /// </summary>
        public static ComplicatedButtonResource GetFromDescription(this ComplicatedButtonResource btn, ComplicatedButtonDescription descr)
        {
            ((AbstractButtonResource)btn).GetFromDescription((AbstractButtonSceneObjectDescription)descr);
            btn.EnabledId = descr.NormalId;
            btn.EnabledActionId = descr.NormalActionId;
            btn.PressedEnabledId = descr.PressedId;
            btn.PressedEnabledActionId = descr.PressedActionId;
            btn.DisabledId = descr.DisabledId;
            btn.DisabledActionId = descr.DisabledActionId;
            btn.PressedDisabledId = descr.PressedDisabledId;
            btn.PressedDisabledActionId = descr.PressedDisabledActionId;
            return btn;
        }

        /// <summary>
        /// Turns each description sub-object into its resource value type. For example, Size w=100,
        /// h=40 becomes new Size(100, 40), and the default Scale becomes Vector2D(1, 1). Size,
        /// Position, Scale, Origin, Skew, Color and TouchArea are all dereferenced, so a null
        /// sub-object throws NullReferenceException.
        /// </summary>
        public static PlaceHolderResource GetFromDescription(this PlaceHolderResource pso, PlaceHolderDescription descr)
        {
            ((SceneObjectResource)pso).GetFromDescription((SceneObjectDescription)descr);
            pso.Size = new Size(descr.Size.Width, descr.Size.Height);
            pso.Parent = descr.Parent;
            pso.Visible = descr.Visible;
            pso.DrawingOrder = descr.DrawingOrder;
            pso.Position = new Vector2D(descr.Position.X, descr.Position.Y);
            pso.HorizontalPositionAlignment = descr.HorizontalPositionAlignment;
            pso.VerticalPositionAlignment = descr.VerticalPositionAlignment;
            pso.Scale = new Vector2D(descr.Scale.X, descr.Scale.Y);
            pso.Origin = new Vector2D(descr.Origin.X, descr.Origin.Y);
            pso.Angle = descr.Angle;
            pso.Skew = new Vector2D(descr.Skew.X, descr.Skew.Y);
            pso.Color = new Color(descr.Color.R, descr.Color.G, descr.Color.B, descr.Color.A);
            pso.Brightness = descr.Brightness;
            pso.Contrast = descr.Contrast;
            pso.Saturation = descr.Saturation;
            pso.Hue = descr.Hue;
            pso.TouchArea = new Rectangle(descr.TouchArea.X, descr.TouchArea.Y, descr.TouchArea.Width, descr.TouchArea.Height);
            pso.Effect = descr.Effect;
            pso.Animation = descr.Animation;
            // The same array object is assigned, so later edits to its elements show in both the
            // description and the resource.
            pso.GpuStates = descr.GpuStates;
            return pso;
        }

        /// <summary>
        /// Adds only Style on top of the PlaceHolderResource overload.
        /// </summary>
        public static WidgetResource GetFromDescription(this WidgetResource so, WidgetDescription descr)
        {
            ((PlaceHolderResource)so).GetFromDescription((PlaceHolderDescription)descr);
            so.Style = descr.Style;
            return so;
        }

        /// <summary>
        /// Copies the sprite name and frame index after the placement members; Frame is copied
        /// without a range check.
        /// </summary>
        public static SpriteSceneObjectResource GetFromDescription(this SpriteSceneObjectResource so, SpriteSceneObjectDescription descr)
        {
            ((PlaceHolderResource)so).GetFromDescription((PlaceHolderDescription)descr);
            so.SpriteName = descr.SpriteName;
            so.Frame = descr.Frame;
            return so;
        }

        /// <summary>
        /// Runs the sprite overload, then copies the tile's own alignments, which are separate from
        /// the position alignments set by the placement overload.
        /// </summary>
        public static TileResource GetFromDescription(this TileResource so, TileDescription descr)
        {
            ((SpriteSceneObjectResource)so).GetFromDescription((SpriteSceneObjectDescription)descr);
            so.HorizontalAlignment = descr.HorizontalAlignment;
            so.VerticalAlignment = descr.VerticalAlignment;
            return so;
        }

        /// <summary>
        /// After the placement members, converts the mask's own transform. A description left as
        /// its constructor made it gives MaskScale Vector2D(1, 1) and zero for everything else.
        /// </summary>
        public static MaskSceneObjectResource GetFromDescription(this MaskSceneObjectResource so, MaskSceneObjectDescription descr)
        {
            ((PlaceHolderResource)so).GetFromDescription((PlaceHolderDescription)descr);
            so.TextureName = descr.TextureName;
            so.MaskSize = new Size(descr.MaskSize.Width, descr.MaskSize.Height);
            so.MaskPosition = new Vector2D(descr.MaskPosition.X, descr.MaskPosition.Y);
            so.MaskScale = new Vector2D(descr.MaskScale.X, descr.MaskScale.Y);
            so.MaskOrigin = new Vector2D(descr.MaskOrigin.X, descr.MaskOrigin.Y);
            so.MaskAngle = descr.MaskAngle;
            so.MaskSkew = new Vector2D(descr.MaskSkew.X, descr.MaskSkew.Y);
            so.MaskSourceFrame = new Rectangle(descr.MaskSourceFrame.X, descr.MaskSourceFrame.Y, descr.MaskSourceFrame.Width, descr.MaskSourceFrame.Height);
            return so;
        }

        /// <summary>
        /// Stores only the particle system's name, the one member this description adds.
        /// </summary>
        public static ParticlesSceneObjectResource GetFromDescription(this ParticlesSceneObjectResource so, ParticleSceneObjectDescription descr)
        {
            ((PlaceHolderResource)so).GetFromDescription((PlaceHolderDescription)descr);
            so.ParticlesName = descr.ParticlesName;
            return so;
        }

        /// <summary>
        /// Copies the stencil settings unchanged, so the description's defaults carry over when
        /// nothing has overwritten them.
        /// </summary>
        public static StencilEffect GetFromDescription(this StencilEffect se, StencilEffectDescription descr)
        {
            ((SceneObjectResource)se).GetFromDescription((SceneObjectDescription)descr);
            se.Enable = descr.Enable;
            se.ReferenceValue = descr.ReferenceValue;
            se.Mask = descr.Mask;
            se.WriteMask = descr.WriteMask;
            se.Fail = descr.Fail;
            se.ZFail = descr.ZFail;
            se.ZPass = descr.ZPass;
            se.Function = descr.Function;
            return se;
        }

        /// <summary>
        /// Copies the font, text, alignments, DimensionSource and Clip after the placement members.
        /// </summary>
        public static TextSceneObjectResource GetFromDescription(this TextSceneObjectResource tso, TextSceneObjectDescription descr)
        {
            ((PlaceHolderResource)tso).GetFromDescription((PlaceHolderDescription)descr);
            tso.FontName = descr.FontName;
            tso.Text = descr.Text;
            tso.HorizontalAlignment = descr.HorizontalAlignment;
            tso.VerticalAlignment = descr.VerticalAlignment;
            tso.DimensionSource = descr.DimensionSource;
            tso.Clip = descr.Clip;
            return tso;
        }

        /// <summary>
        /// Copies the video name and Loop, which is true unless the description changed it.
        /// </summary>
        public static VideoSceneObjectResource GetFromDescription(this VideoSceneObjectResource vo, VideoSceneObjectDescription descr)
        {
            ((PlaceHolderResource)vo).GetFromDescription((PlaceHolderDescription)descr);
            vo.VideoName = descr.VideoName;
            vo.Loop = descr.Loop;
            return vo;
        }
    }
}
