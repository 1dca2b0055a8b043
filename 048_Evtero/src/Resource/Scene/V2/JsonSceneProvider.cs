/*
 * Converts a parsed scene JSON into a SceneResource. Each top-level entry goes through
 * ParseSceneResource, which dispatches on "type" to a registered function (effect, blend, stencil,
 * texParams, or any added through RegisterFunction) and otherwise treats the dictionary as a scene
 * object. Scene objects recurse through their "children" and "gpuStates" arrays and their "effect"
 * entry, and at every level a string is kept as it stands. Effect interface names are mapped to
 * graphics interface types through a fixed table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evtero.Graphics.Effects;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class JsonSceneProvider
    {
        private readonly Dictionary<string, Func<Dictionary<string, object>, object>> _funcDict;
        /// <summary>
        /// On a name that is missing from this table, TryGetValue writes null into
        /// EffectResource.Type, overwriting whatever the deserializer put there.
        /// </summary>
        private readonly Dictionary<string, Type> _interfaces = new Dictionary<string, Type>
                                                                {
                                                                        {"Brightness", typeof(IBrightness)},
                                                                        {"ColorModulation", typeof(IVertexColor)},
                                                                        {"Contrast", typeof(IContrast)},
                                                                        {"Hue", typeof(IHue)},
                                                                        {"Mask", typeof(IMask)},
                                                                        {"Saturation", typeof(ISaturation)},
                                                                        {"YUVConversion", typeof(IYuvConversion)},
                                                                        {"ColorOffset", typeof(IColorOffset)}
                                                                };

        public JsonSceneProvider()
        {
            _funcDict = new Dictionary<string, Func<Dictionary<string, object>, object>>();
            _funcDict.Add("effect", Effect);
            _funcDict.Add("blend", BlendEffect);
            _funcDict.Add("stencil", StencilEffect);
            _funcDict.Add("texParams", TextureEffect);
        }

        /// <summary>
        /// Uses the indexer, so registering "blend", for example, replaces BlendEffect. Any scene
        /// object whose own "type" field matches a registered name is then handed to that function
        /// instead of DeserializeSceneObject.
        /// </summary>
        public void RegisterFunction(string name, Func<Dictionary<string, object>, object> func)
        {
            _funcDict[name] = func;
        }

        /// <summary>
        /// Returns null, not an empty array, when the key is missing, holds no array or holds an
        /// empty one. An element that is neither a string nor a dictionary is passed as null to
        /// ParseSceneResource, which throws NullReferenceException on it.
        /// </summary>
        protected object[] BuildFunctions(Dictionary<string, object> dict, string name)
        {
            object gpuStates;
            object[] states = null;
            dict.TryGetValue(name, out gpuStates);
            var sourceGpuStates = gpuStates as object[];
            if(sourceGpuStates != null && sourceGpuStates.Length != 0) {
                states = new object[sourceGpuStates.Length];
                var currentStateOffset = 0;
                for(var i = 0; i < sourceGpuStates.Length; i++) {
                    var o = sourceGpuStates[i];
                    states[currentStateOffset++] = o is string? o : ParseSceneResource(o as Dictionary<string, object>);
                }
            }

            return states;
        }

        protected SceneObjectResource DeserializeSceneObject(Dictionary<string, object> dict)
        {
            // The deserializer fills the plain members. The nested members are filled here, and
            // "properties" is taken only when it is a dictionary.
            var sceneObjResource = JsonDeserializer.Deserialize<SceneObjectResource>(dict);
            if(sceneObjResource != null) {
                object properties;
                dict.TryGetValue("properties", out properties);
                if(properties is Dictionary<string, object>) {
                    sceneObjResource.Properties = properties as Dictionary<string, object>;
                }

                sceneObjResource.Children = BuildFunctions(dict, "children");
                sceneObjResource.GpuStates = BuildFunctions(dict, "gpuStates");

                // A string effect is kept by name. A dictionary with "type": "effect" becomes an
                // EffectsResource, and one with no type becomes a nested scene object.
                dict.TryGetValue("effect", out properties);
                if(properties != null) {
                    sceneObjResource.Effect = properties is string ? properties : ParseSceneResource(properties as Dictionary<string, object>);
                }
            }

            return sceneObjResource;
        }

        protected object BlendEffect(Dictionary<string, object> dict)
        {
            return JsonDeserializer.Deserialize<BlendDescriptionResource>(dict);
        }

        protected object StencilEffect(Dictionary<string, object> dict)
        {
            return JsonDeserializer.Deserialize<StencilDescriptionResource>(dict);
        }

        protected object TextureEffect(Dictionary<string, object> dict)
        {
            return JsonDeserializer.Deserialize<SamplerDescriptionResource>(dict);
        }

        /// <summary>
        /// A missing or non-array "interfaces" value gives an empty EffectsResource. Elements that
        /// deserialize to null are skipped, and the rest keep their input order.
        /// </summary>
        protected object Effect(Dictionary<string, object> dict)
        {
            object effects = null;
            var res = new EffectsResource();
            dict.TryGetValue("interfaces", out effects);

            var effectsArr = effects as object[];
            if(effectsArr != null) {
                for(var i = 0; i < effectsArr.Length; i++) {
                    var r = JsonDeserializer.Deserialize<EffectResource>(effectsArr[i]);
                    if(r != null) {
                        _interfaces.TryGetValue(r.TypeName, out r.Type);
                        res.Effects.Add(r);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// A missing "type", or one with no registered function, means the dictionary is a scene
        /// object. A non-string "type" throws InvalidCastException in the cast.
        /// </summary>
        protected object ParseSceneResource(Dictionary<string, object> dict)
        {
            Func<Dictionary<string, object>, object> func = null;
            object declaration;
            if(dict.TryGetValue("type", out declaration)) {
                var type = (string) declaration;
                _funcDict.TryGetValue(type, out func);
            }

            if(func == null) {
                return DeserializeSceneObject(dict);
            }

            return func(dict);
        }

        /// <summary>
        /// Because of [Conditional("DEBUG")], calls to this method are compiled only when the DEBUG
        /// symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void Validate(Dictionary<string, object> dict)
        {
            if(dict.ContainsKey("template")) {
                throw new InvalidOperationException("Fields 'type' and 'template' can't be both specified");
            }
        }

        /// <summary>
        /// Every top-level value must be a dictionary, or the cast throws. An entry that parses to
        /// null is left out of Objects.
        /// </summary>
        public SceneResource GetSceneResource(Dictionary<string, object> dict)
        {
            var result = new SceneResource();
            foreach(var key in dict.Keys) {
                var value = ParseSceneResource((Dictionary<string, object>) dict[key]);
                if(value != null) {
                    result.Objects.Add(key, value);
                }
            }

            return result;
        }
    }
}
