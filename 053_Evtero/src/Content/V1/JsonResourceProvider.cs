/*
 * Converts a JSON scene object, a map from object names to entries, into a SceneResource. Each
 * entry's "type" string selects a description class from sceneObjectTypes, and the shared
 * serializer deserializes the entry into that class, passing the entry's key.
 * ConvertDescriptionToResource then builds the matching resource, and IsSceneObject decides which
 * of the two output dictionaries receives it. An unrecognised type string aborts the whole load
 * with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero.Json.Legacy;
using Evtero.Media;
using Evtero.Resource.Scene.V1;

namespace Evtero.Content.V1
{
    public class JsonResourceProvider
    {
        /// <summary>
        /// Static, so all instances share it, and keys are matched exactly and case-sensitively.
        /// GetJSONDescriptionType is virtual, so subclasses can supply types that are not listed
        /// here.
        /// </summary>
        static Dictionary<string, Type> sceneObjectTypes = new Dictionary<string, Type>()
        {
            { "placeholder", typeof(PlaceHolderDescription) },
            { "sprite", typeof(SpriteSceneObjectDescription) },
            { "ninePatch", typeof(NinePatchDescription) },
            { "tile", typeof(TileDescription) },
            { "blendEffect", typeof(BlendEffectDescription) },
            { "progressBarStyle", typeof(ProgressBarStyleDescription) },
            { "text", typeof(TextSceneObjectDescription) },
            { "stencilEffect", typeof(StencilEffectDescription) },
            { "checkbox", typeof(CheckboxSceneObjectDescription) },
            { "button", typeof(ButtonSceneObjectDescription) },
            { "video", typeof(VideoSceneObjectDescription) },
            { "particles", typeof(ParticleSceneObjectDescription) },
            { "stackedButton", typeof(StackedButtonDescription) },
            { "stackedCheckBox", typeof(StackedCheckBoxDescription) },
            { "progressBar", typeof(ProgressBarDescription) },
            { "mask", typeof(MaskSceneObjectDescription) }
        };

        /// <summary>
        /// Holds thirteen of the sixteen type names. blendEffect, stencilEffect and
        /// progressBarStyle are absent, so IsSceneObject returns false for them.
        /// </summary>
        static string[] sceneObjects = new string[] 
        { 
            "placeholder", "sprite", "ninePatch", "tile",
            "text", "button", "checkbox", "video", "particles", "stackedButton",
            "stackedCheckBox", "progressBar", "mask"
        };

        public SceneResource GetSceneResource(Dictionary<string, object> desc)
        {
            // Inside this method this local hides the static sceneObjects array; IsSceneObject
            // still reads the static array.
            var sceneObjects = new Dictionary<string, SceneObjectResource>();
            var placeHolders = new Dictionary<string, PlaceHolderResource>();

            // Created with no type; Type is set for each entry before its Deserialize call, so one
            // serializer serves every entry.
            var serializer = new JSONSerializer(null);

            foreach (var key in desc.Keys)
            {
                var values = (Dictionary<string, object>)desc[key];
                // Every entry must be a nested object with a string type field, or the cast or the
                // lookup throws.
                var type = (string)values["type"];
                var descType = GetJSONDescriptionType(type);

                if (descType != null)
                {
                    serializer.Type = descType;

                    // The entry's key is passed along with its values. For example, key "play"
                    // with type "button" deserializes into a ButtonSceneObjectDescription.
                    var descr = serializer.Deserialize(values, key);

                    if (IsSceneObject(type))
                    {
                        placeHolders[key] = (PlaceHolderResource)ConvertDescriptionToResource(descr);
                    }
                    else
                    {
                        sceneObjects[key] = (SceneObjectResource)ConvertDescriptionToResource(descr);
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }

            // Input keys are unique and each entry goes to exactly one dictionary, so a name
            // appears at most once across both.
            return new SceneResource(sceneObjects, placeHolders);
        }

        protected virtual Type GetJSONDescriptionType(string type)
        {
            Type result = null;

            sceneObjectTypes.TryGetValue(type, out result);

            return result;
        }

        protected virtual bool IsSceneObject(string type)
        {
            return sceneObjects.Contains(type);
        }

        /// <summary>
        /// Compares exact runtime types. Each branch creates a new resource and returns whatever
        /// its GetFromDescription returns.
        /// </summary>
        protected virtual object ConvertDescriptionToResource(object descr)
        {
            var type = descr.GetType();

            if (type == typeof(VideoSceneObjectDescription))
            {
                return new VideoSceneObjectResource().GetFromDescription(descr as VideoSceneObjectDescription);
            }
            else if (type == typeof(ButtonSceneObjectDescription))
            {
                return new ButtonResource().GetFromDescription(descr as ButtonSceneObjectDescription);
            }
            else if (type == typeof(CheckboxSceneObjectDescription))
            {
                return new CheckBoxResource().GetFromDescription(descr as CheckboxSceneObjectDescription);
            }
            else if (type == typeof(StencilEffectDescription))
            {
                return new StencilEffect().GetFromDescription(descr as StencilEffectDescription);
            }
            else if (type == typeof(TextSceneObjectDescription))
            {
                return new TextSceneObjectResource().GetFromDescription(descr as TextSceneObjectDescription);
            }
            else if (type == typeof(BlendEffectDescription))
            {
                return new BlendEffect().GetFromDescription(descr as BlendEffectDescription);
            }
            else if (type == typeof(ProgressBarStyleDescription))
            {
                return new ProgressBarStyleResource().GetFromDescription(descr as ProgressBarStyleDescription);
            }
            else if (type == typeof(SpriteSceneObjectDescription))
            {
                return new SpriteSceneObjectResource().GetFromDescription(descr as SpriteSceneObjectDescription);
            }
            else if (type == typeof(NinePatchDescription))
            {
                return new NinePatchResource().GetFromDescription(descr as NinePatchDescription);
            }
            else if (type == typeof(TileDescription))
            {
                return new TileResource().GetFromDescription(descr as TileDescription);
            }
            else if (type == typeof(PlaceHolderDescription))
            {
                return new PlaceHolderResource().GetFromDescription(descr as PlaceHolderDescription);
            }
            else if (type == typeof(ParticleSceneObjectDescription))
            {
                return new ParticlesSceneObjectResource().GetFromDescription(descr as ParticleSceneObjectDescription);
            }
            else if (type == typeof(StackedButtonDescription))
            {
                return new StackedButtonResource().GetFromDescription(descr as ComplicatedButtonDescription);
            }
            else if (type == typeof(StackedCheckBoxDescription))
            {
                return new StackedCheckBoxResource().GetFromDescription(descr as ComplicatedButtonDescription);
            }
            else if (type == typeof(ProgressBarDescription))
            {
                return new ProgressBarResource().GetFromDescription(descr as ProgressBarDescription);
            }
            else if (type == typeof(MaskSceneObjectDescription))
            {
                return new MaskSceneObjectResource().GetFromDescription(descr as MaskSceneObjectDescription);
            }

            // Each of the sixteen types in sceneObjectTypes has a branch above, so this is reached
            // only for another description type, such as one supplied by an overridden
            // GetJSONDescriptionType; the caller then stores null.
            return null;
        }
    }
}
