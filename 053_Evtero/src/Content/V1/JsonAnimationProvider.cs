/*
 * Turns deserialized JSON animation descriptions into Animation objects. GetAnimationResource
 * deserializes an array of descriptions and copies each one's name, iterations and loop time. It
 * then reflects over every field of the description and passes each non-null value to
 * DescriptionToResource, which picks a converter from _funcDict by the value's exact runtime type.
 * Each converted value is stored in the animation's Animations map under the field's name, and
 * values with no converter are dropped. The two virtual hooks let subclasses change the element
 * type and the conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Evtero.Json.Legacy;
using Evtero.Media;
using Evtero.Resource.Scene.V1;

namespace Evtero.Content.V1
{
    public class JsonAnimationProvider
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a registered description finds no
        /// converter.
        /// </summary>
        Dictionary<Type, Func<object, object>> _funcDict;

        public JsonAnimationProvider()
        {
            _funcDict = new Dictionary<Type, Func<object, object>>();

            _funcDict.Add(typeof(InterpolationDescription<Vector2DDescription>), ToVector2DInterpolation);
            _funcDict.Add(typeof(InterpolationDescription<SizeDescription>), ToSizeInterpolation);
            _funcDict.Add(typeof(InterpolationDescription<ColorDescription>), ToColorInterpolation);
            _funcDict.Add(typeof(InterpolationDescription<float>), ToFloatInterpolation);
            _funcDict.Add(typeof(InterpolationDescription<int>), ToIntInterpolation);
            _funcDict.Add(typeof(InterpolationDescription<bool>), ToBoolInterpolation);
            _funcDict.Add(typeof(ParticleAnimationDescription), ToParticleAnimation);
            _funcDict.Add(typeof(VideoAnimationDescription), ToVideoAnimation);
        }

        /// <summary>
        /// Every converter returns null when its argument is not the description type it expects,
        /// and the caller treats null as "no resource".
        /// </summary>
        protected object ToVideoAnimation(object desription)
        {
            VideoAnimation result = null;

            var desc = desription as VideoAnimationDescription;
            if (desc != null)
            {
                result = new VideoAnimation();
                result.Time = desc.Time;
            }

            return result;
        }

        protected object ToParticleAnimation(object desription)
        {
            ParticleAnimation result = null;

            var desc = desription as ParticleAnimationDescription;
            if (desc != null)
            {
                result = new ParticleAnimation();
                result.Time = desc.Time;
                result.Duration = desc.Duration;
            }

            return result;
        }

        /// <summary>
        /// Each interpolation converter builds a fresh Interpolation and lets it copy its own
        /// settings from the description.
        /// </summary>
        protected object ToVector2DInterpolation(object interpolationDesription)
        {
            Interpolation<Vector2D> result = null;

            var desc = interpolationDesription as InterpolationDescription<Vector2DDescription>;
            if (desc != null)
            {
                result = new Interpolation<Vector2D>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        protected object ToSizeInterpolation(object interpolationDesription)
        {
            Interpolation<Size> result = null;

            var desc = interpolationDesription as InterpolationDescription<SizeDescription>;
            if (desc != null)
            {
                result = new Interpolation<Size>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        protected object ToColorInterpolation(object interpolationDesription)
        {
            Interpolation<Color> result = null;

            var desc = interpolationDesription as InterpolationDescription<ColorDescription>;
            if (desc != null)
            {
                result = new Interpolation<Color>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        protected object ToFloatInterpolation(object interpolationDesription)
        {
            Interpolation<float> result = null;

            var desc = interpolationDesription as InterpolationDescription<float>;
            if (desc != null)
            {
                result = new Interpolation<float>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        protected object ToIntInterpolation(object interpolationDesription)
        {
            Interpolation<int> result = null;

            var desc = interpolationDesription as InterpolationDescription<int>;
            if (desc != null)
            {
                result = new Interpolation<int>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        protected object ToBoolInterpolation(object interpolationDesription)
        {
            Interpolation<bool> result = null;

            var desc = interpolationDesription as InterpolationDescription<bool>;
            if (desc != null)
            {
                result = new Interpolation<bool>();
                result.GetFromDescription(desc);
            }

            return result;
        }

        /// <summary>
        /// Looks up the converter by description.GetType(), so a null argument would throw here;
        /// GetAnimationResource filters out nulls before calling.
        /// </summary>
        protected virtual object DescriptionToResource(object description)
        {
            object result = null;

            Func<object, object> func;
            _funcDict.TryGetValue(description.GetType(), out func);

            if (func != null)
            {
                result = func.Invoke(description);
            }

            return result;
        }

        /// <summary>
        /// An override can return a derived description type, and the array type handed to the
        /// serializer is built from it.
        /// </summary>
        protected virtual Type TypeToDeserialize()
        {
            return typeof(AnimationDescription);
        }

        public Animation[] GetAnimationResource(Dictionary<string, object> dict)
        {
            // The zero-length Array.CreateInstance only supplies the array type, for example
            // AnimationDescription[], so the serializer produces an array of that element type.
            var deserializer = new JSONSerializer(Array.CreateInstance(TypeToDeserialize(), 0).GetType());
            // The cast to object[] works through array covariance, which holds because the element
            // type is a reference type.
            var desc = (object[])deserializer.Deserialize(dict);
            var animations = new Animation[desc.Length];

            for (int i = 0, count = desc.Length; i < count; i++)
            {
                // Every element must be an AnimationDescription; otherwise animationDesc is null
                // and the following lines throw.
                var animationDesc = desc[i] as AnimationDescription;
                animations[i] = new Animation();
                animations[i].Name = animationDesc.Name;
                animations[i].Iterations = animationDesc.Iterations;
                animations[i].LoopTime = animationDesc.LoopTime;

                // GetRuntimeFields also returns non-public and inherited fields, so the fields
                // behind name, iterations and loop time are visited as well; any value whose type
                // has no converter yields null and is skipped.
                var fieldInfos = animationDesc.GetType().GetRuntimeFields().ToArray();

                for (int j = 0, c = fieldInfos.Length; j < c; j++)
                {
                    var field = fieldInfos[j];
                    var value = field.GetValue(animationDesc);

                    if (value != null)
                    {
                        var resource = DescriptionToResource(value);

                        if (resource != null)
                        {
                            // For example, a field named position that holds an
                            // InterpolationDescription<Vector2DDescription> becomes
                            // Animations["position"], an Interpolation<Vector2D>. Dictionary.Add
                            // throws if the same name is added twice.
                            animations[i].Animations.Add(field.Name, resource);
                        }
                    }

                }
            }

            return animations;
        }
    }
}
