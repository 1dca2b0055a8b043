/*
 * Turns scene resources into live scene object trees. BuildSceneObject clears four per-build
 * tables and then recurses through BuildSceneObjectInternal. That recursion resolves each object's
 * type, creates the object from a string-keyed factory table and applies its properties. It also
 * records the object's animation, state machine, texture source and texture-renderer link. Only
 * after the whole tree exists are those records turned into actions and state machines, and each
 * texture source's TextureReady event is wired to the renderers that name it. GPU state objects
 * come from a second factory table keyed by the resource's runtime type, and both static tables
 * are shared by every builder and extended through the Register methods.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Dev;
using Evtero.Fsm;
using Evtero.Graphics;
using Evtero.Resource.Scene.V2;
using Evtero.Scene;
using Evtero.Scene.Outputs;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Outputs;
using Evtero.Scene.V2.Widgets;
using Evtero.Utils;
using System;
using System.Collections.Generic;
using Evtero.Scene.Builders.V2;
using Evtero.Graphics.States;

namespace Evtero.Scene.V2.Builders.V2
{
    public class SceneBuilder
    {
        private readonly Game _game;
        private readonly ActionBuilder _actionBuilder;
        private readonly EffectBuilder _effectBuilder;
        private readonly StateMachineBuilder _stateMachineBuilder;
        /// <summary>
        /// State machine resources recorded during recursion, keyed by the object they belong to;
        /// they are built only after the full tree exists, because the state machine builder also
        /// receives the root object.
        /// </summary>
        private readonly Dictionary<SceneObject, StateMachineResource> _stateMachines;
        /// <summary>
        /// Animation resources recorded during recursion; BuildSceneObject turns them into actions
        /// once the recursion has finished.
        /// </summary>
        private readonly Dictionary<SceneObject, ActionsResource> _actions;
        /// <summary>
        /// Texture renderers grouped by the producer id they name, which is the first entry of
        /// their resource's ProducerId.
        /// </summary>
        private readonly Dictionary<string, List<TextureRendererSceneObject>> _outputs;
        /// <summary>
        /// Texture sources keyed by the Id of the object carrying them; when two objects share an
        /// Id, the first one recorded is kept.
        /// </summary>
        private readonly Dictionary<string, ITextureSource> _textureSources;

        public SceneBuilder(Game game, IContentManager cm, ActionBuilder actionBuilder, EffectBuilder effectBuilder, StateMachineBuilder stateMachineBuilder)
        {
            this._game = game;
            this._actionBuilder = actionBuilder;
            this._effectBuilder = effectBuilder;
            this._stateMachineBuilder = stateMachineBuilder;

            // The property is settable, so a content manager can be supplied after construction;
            // every Load call during a build uses whatever is set at that moment.
            this.ContentManager = cm;

            this._stateMachines = new Dictionary<SceneObject, StateMachineResource>();
            this._actions = new Dictionary<SceneObject, ActionsResource>();
            this._outputs = new Dictionary<string, List<TextureRendererSceneObject>>();
            this._textureSources = new Dictionary<string, ITextureSource>();
        }

        /// <summary>
        /// The state machine builder gets its own new ActionBuilder, separate from the one this
        /// builder uses for animations.
        /// </summary>
        public SceneBuilder(Game game, IContentManager cm)
            : this(game, cm, new ActionBuilder(), new EffectBuilder(game.RenderSupport.EffectFactory), new StateMachineBuilder(new ActionBuilder()))
        {
        }

        /// <summary>
        /// Passes a null content manager, so factories that take one receive null and loads during
        /// a build go through null until ContentManager is set.
        /// </summary>
        public SceneBuilder(Game game)
            : this(game, null)
        {
        }

        public IContentManager ContentManager { get; set; }

        /// <summary>
        /// Keyed by the exact runtime type of a resource; BuildObject looks up GetType(), so a
        /// subclass of a registered resource type finds no entry.
        /// </summary>
        private static readonly Dictionary<System.Type, Func<Game, object, object>> ObjectBuildFuncs = CreateObjectBuildFunctions();

        /// <summary>
        /// Default factories for the three GPU state description resources; each one merges the
        /// resource into a default description and asks the matching state manager for a state.
        /// </summary>
        private static Dictionary<System.Type, Func<Game, object, object>> CreateObjectBuildFunctions()
        {
            return new Dictionary<System.Type, Func<Game, object, object>>()
            {
                { typeof(BlendDescriptionResource), BuildBlendState },
                { typeof(StencilDescriptionResource), BuildStencilState },
                { typeof(SamplerDescriptionResource), BuildSamplerState },
            };
        }

        /// <summary>
        /// Keyed by the type string from a scene object resource, or from its template; "scene" and
        /// "sceneObject" both create a plain SceneObject.
        /// </summary>
        private static readonly Dictionary<string, Func<Game, IContentManager, SceneObject>> SceneObjectBuildFuncs = CreateSceneObjectsBuildFunctions();

        private static Dictionary<string, Func<Game, IContentManager, SceneObject>> CreateSceneObjectsBuildFunctions()
        {
            return new Dictionary<string, Func<Game, IContentManager, SceneObject>>()
            {
                { "scene", delegate(Game g, IContentManager cmng) {return new SceneObject(g); } },
                { "sceneObject", delegate(Game g, IContentManager cmng) {return new SceneObject(g); } },
                { "sprite", delegate(Game g, IContentManager cmng) {return new SpriteSceneObject(g, cmng); } },
                { "ninePatch", delegate(Game g, IContentManager cmng) {return new NinePatchSceneObject(g, cmng); } },
                { "tile", delegate(Game g, IContentManager cmng) {return new TileSceneObject(g, cmng); } },
                { "mask", delegate(Game g, IContentManager cmng) {return new MaskTextureSceneObject(g, cmng); } },
                { "text", delegate(Game g, IContentManager cmng) {return new BitmapTextSceneObject(g, cmng); } },
                { "multilineText", delegate(Game g, IContentManager cmng) {return new MultilineBitmapTextSceneObject(g, cmng); } },
				{ "multilineTtf", delegate(Game g, IContentManager cmng) {return new MultilineTtfTextSceneObject(g, cmng); } },
                { "ttf", delegate(Game g, IContentManager cmng) {return new TtfTextSceneObject(g, cmng); } },
                { "particles", delegate(Game g, IContentManager cmng) {return new ParticleSceneObject(g, cmng); } },
                { "videoSprite", delegate(Game g, IContentManager cmng) {return new VideoSpriteSceneObject(g, cmng); } },
                { "button", delegate(Game g, IContentManager cmng) {return new Button(g); } },
                { "checkbox", delegate(Game g, IContentManager cmng) {return new CheckBox(g); } },
                { "progressBar", delegate(Game g, IContentManager cmng) {return new ProgressBar(g); } },
                { "texture", delegate(Game g, IContentManager cmng) {return new TextureSceneObject(g, cmng); } },
                { "textEdit", delegate(Game g, IContentManager cmng) {return new BitmapTextEdit(g, cmng); } },
				{ "ttfTextEdit", delegate(Game g, IContentManager cmng) {return new TtfTextEdit(g, cmng); } },
                { "baseSound", delegate(Game g, IContentManager cmng) {return new SoundModelSceneObject(g); } },
                { "song", delegate(Game g, IContentManager cmng) {return new StreamingSceneObject(g, cmng); } },
                { "sound", delegate(Game g, IContentManager cmng) {return new SoundSceneObject(g, cmng); } },
                { "renderTarget", delegate(Game g, IContentManager cmng) {return new RenderTargetSceneObject(g); } },
                { "culling", delegate(Game g, IContentManager cmng) {return new CullingSceneObject(g); } },
                { "screenObject", delegate(Game g, IContentManager cmng) {return new ScreenSceneObject(g); } },
                { "blur", delegate(Game g, IContentManager cmng) {return new BlurSceneObject(g); } },
                { "glow", delegate(Game g, IContentManager cmng) { return new GlowSceneObject(g); } },
            };
        }


        #region custom objects

        public static void RegisterObjectFunction(System.Type type, Func<Game, object, object> func)
        {
            // Indexer assignment adds a new entry or replaces a built-in one, and because the
            // table is static the change affects every SceneBuilder.
            ObjectBuildFuncs[type] = func;
        }

        public static void RegisterSceneObjectFunction(string type, Func<Game, IContentManager, SceneObject> func)
        {
            // Same add-or-replace rule for scene object types; a custom function can override a
            // built-in key such as "sprite".
            SceneObjectBuildFuncs[type] = func;
        }

        #endregion


        #region build

        /// <summary>
        /// Public entry point for a whole tree; the per-build tables are filled only by the
        /// internal recursion this method starts, and are resolved here once the root is known.
        /// </summary>
        public T BuildSceneObject<T>(SceneObjectResource sor, SceneResource sr)
            where T : SceneObject
        {
            // Clearing first discards anything recorded by an earlier call, for example by a
            // direct BuildChildren call made outside a full build.
            _outputs.Clear();
            _textureSources.Clear();
            _stateMachines.Clear();
            _actions.Clear();

            T so = BuildSceneObjectInternal<T>(sor, sr);
            if (so != null)
            {
                // Runs over every object that recorded an animation, anywhere in the tree, not
                // only the root.
                foreach (SceneObject s in _actions.Keys)
                {
                    ActionsResource asr = _actions[s];
                    foreach (string an in asr.Actions.Keys)
                    {
                        AbstractIntervalAction a = _actionBuilder.BuildAction(an, s, asr);
                        // Action names for which the builder returns null are skipped, so an
                        // existing entry under that name is left unchanged.
                        if (a != null)
                        {
                            s.Actions[an] = a;
                        }
                    }
                }

                foreach (SceneObject s in _stateMachines.Keys)
                {
                    StateMachineResource smr = _stateMachines[s];
                    // Every state machine receives the root object of this build as its third
                    // argument, whatever depth its own object sits at.
                    BaseState state = _stateMachineBuilder.BuildStateMachine(s, smr, so);
                    s.StateMachine = state;
                }

                foreach (string outputId in _outputs.Keys)
                {
                    ITextureSource ts;
                    // Producer ids with no registered texture source are left unconnected; a
                    // source whose Id no renderer names is ignored.
                    if (_textureSources.TryGetValue(outputId, out ts))
                    {
                        IOutput<Texture2D> output;
                        List<TextureRendererSceneObject> trsoList = _outputs[outputId];
                        // The count is never zero, since a list is only created when a renderer is
                        // added. For example, two renderers naming "a" get an OutputGroup of two
                        // outputs, while a single renderer gets its output directly.
                        if (trsoList.Count > 1)
                        {
                            IOutput<Texture2D>[] outputs = new IOutput<Texture2D>[trsoList.Count];
                            for (int i = 0; i < trsoList.Count; ++i)
                            {
                                outputs[i] = new TextureRendererSceneObjectOutput(trsoList[i]);
                            }

                            output = new OutputGroup<Texture2D>(outputs);
                        }
                        else
                        {
                            output = new TextureRendererSceneObjectOutput(trsoList[0]);
                        }

                        // Each later TextureReady raise pushes the texture to every renderer bound
                        // here; this handler is not removed by the builder.
                        ts.TextureReady += delegate (Texture2D t)
                        {
                            output.SetData(t);
                        };
                    }
                }
            }
            else
            {
                // With a null root, no actions, state machines or outputs are wired, and the
                // recorded tables are discarded below.
                Log.Error("ERROR building scene");
            }


            // Clearing again stops the builder from holding references to the objects it just
            // built.
            _outputs.Clear();
            _textureSources.Clear();
            _stateMachines.Clear();
            _actions.Clear();

            return so;
        }

        /// <summary>
        /// Returns null when the scene has no object table or no entry with that name; otherwise
        /// the found resource is replaced by the built object before the final cast.
        /// </summary>
        public T BuildSceneObject<T>(string name, SceneResource sr)
            where T : SceneObject
        {
            object resource = null;
            if (sr.Objects != null && sr.Objects.TryGetValue(name, out resource))
            {
                resource = BuildSceneObject<T>(resource as SceneObjectResource, sr);
            }

            return resource as T;
        }

        /// <summary>
        /// The argument must be non-null because GetType is called on it. The result is null when
        /// no function is registered for that exact type or when the built object is not a T.
        /// </summary>
        public T BuildObject<T>(object sor) where T : class
        {
            T result = default(T);
            Func<Game, object, object> func;
            ObjectBuildFuncs.TryGetValue(sor.GetType(), out func);
            if (func != null)
            {
                result = func(this._game, sor) as T;
            }

            return result;
        }

        /// <summary>
        /// An unknown name returns null; when the name is found, the stored resource is built
        /// through the type-keyed table.
        /// </summary>
        public T BuildObject<T>(string name, SceneResource sr) where T : class
        {
            object resource = null;
            if (sr.Objects != null && sr.Objects.TryGetValue(name, out resource))
            {
                resource = BuildObject<T>(resource);
            }

            return resource as T;
        }

        #endregion


        #region action

        /// <summary>
        /// Builds and stores the actions straight away, unlike the full build, which defers them
        /// until the tree is complete; a null resource does nothing.
        /// </summary>
        public void LoadActions(SceneObject so, ActionsResource actions)
        {
            if (actions != null)
            {
                foreach (string an in actions.Actions.Keys)
                {
                    AbstractIntervalAction a = _actionBuilder.BuildAction(an, so, actions);
                    if (a != null)
                    {
                        so.Actions[an] = a;
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty file name does nothing; otherwise the resource is loaded through
        /// ContentManager and handed to the overload above.
        /// </summary>
        public void LoadActions(SceneObject so, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                ActionsResource resource = ContentManager.Load<ActionsResource>(fileName);

                LoadActions(so, resource);
            }
        }

        /// <summary>
        /// Uses the object resource's own Animation as a file name; a template's animation is not
        /// looked at here.
        /// </summary>
        public void LoadActions(SceneObject so, SceneObjectResource sor)
        {
            if (sor != null)
            {
                LoadActions(so, sor.Animation);
            }
        }

        #endregion


        #region build internal

        /// <summary>
        /// Returns null when the name is not present in the scene's object table.
        /// </summary>
        protected T BuildSceneObjectInternal<T>(string name, SceneResource sr)
            where T : SceneObject
        {
            T sceneObject = default(T);

            object resource = null;
            if (sr.Objects != null && sr.Objects.TryGetValue(name, out resource))
            {
                sceneObject = BuildSceneObjectInternal<T>(resource as SceneObjectResource, sr);
            }

            return sceneObject;
        }

        /// <summary>
        /// When Template is set, the type comes only from the template and the resource's own Type
        /// is ignored. If the template name is missing or is not a SceneObjectResource, the type
        /// stays null and nothing is built.
        /// </summary>
        protected T BuildSceneObjectInternal<T>(SceneObjectResource gcr, SceneResource sr)
            where T : SceneObject
        {
            SceneObject sceneObject = null;
            string type = null;
            SceneObjectResource template = null;

            if (!string.IsNullOrEmpty(gcr.Template))
            {
                object templateObject;
                sr.Objects.TryGetValue(gcr.Template, out templateObject);
                template = templateObject as SceneObjectResource;
                if (template != null)
                {
                    type = template.Type;
                }
            }
            else
            {
                type = gcr.Type;
            }

            if (type != null)
            {
                SceneObjectResource resource = gcr;
                // Built as a plain SceneObject and cast to T only at the end, so a type mismatch
                // returns null after its records have already been added to the build tables.
                var so = BuildSceneObjectInternal<SceneObject>(type, resource, template, sr);
                if (so != null)
                {
                    // Children, effect and GPU states each come wholly from the resource when it
                    // defines them, otherwise from the template, with no merging. For example, own
                    // Children [a] with template children [b, c] yields only a.
                    this.BuildChildren(so, resource.Children != null ? resource : template, sr);
                    this.BuildEffects(so, resource.Effect != null ? resource : template, sr);
                    this.BuildGpuStates(so, resource.GpuStates != null ? resource : template, sr);

                    // The object's own state machine name wins; the template's is used only when
                    // the object's own is null.
                    string stateMachine = resource.StateMachine ?? (template != null ? template.StateMachine : null);
                    if (!string.IsNullOrEmpty(stateMachine))
                    {
                        StateMachineResource smr = ContentManager.Load<StateMachineResource>(stateMachine);
                        if (smr != null)
                        {
                            _stateMachines.Add(so, smr);
                        }
                    }

                    var textureSource = so.GetComponent<ITextureSource>();
                    // Only objects with a non-null Id can act as texture sources for renderers
                    // elsewhere in the tree.
                    if (textureSource != null && so.Id != null && !_textureSources.ContainsKey(so.Id))
                    {
                        _textureSources.Add(so.Id, textureSource);
                    }

                    var renderer = so as TextureRendererSceneObject;
                    if (renderer != null && resource.ProducerId != null)
                    {
                        List<TextureRendererSceneObject> rendererList;
                        // Only the first producer id is used; any later entries in ProducerId have
                        // no effect here.
                        string outputId = resource.ProducerId[0];
                        if (!_outputs.TryGetValue(outputId, out rendererList))
                        {
                            rendererList = new List<TextureRendererSceneObject>();
                            _outputs.Add(outputId, rendererList);
                        }
                        rendererList.Add(renderer);
                    }

                    sceneObject = so;
                }
            }

            return sceneObject as T;
        }

        protected T BuildSceneObjectInternal<T>(string type, SceneObjectResource sor, SceneObjectResource template, SceneResource sr)
            where T : SceneObject
        {
            T sceneObject = default(T);
            if (type != null)
            {
                Func<Game, IContentManager, SceneObject> func = null;

                // An unregistered type string leaves the function null, and the method then
                // returns null.
                SceneObjectBuildFuncs.TryGetValue(type, out func);

                if (func != null)
                {
                    sceneObject = func(_game, ContentManager) as T;

                    // Property names that have no holder in the object's property map are silently
                    // ignored.
                    if (sor.Properties != null)
                    {
                        PropertyMap pm = sceneObject.GetPropertyMap();

                        foreach (string pr in sor.Properties.Keys)
                        {
                            IPropertyHolder ph = pm.GetPropertyHolder(pr);
                            if (ph != null)
                            {
                                ResourceConverter.SetObject(sceneObject, ph, sor.Properties[pr]);
                            }
                        }
                    }

                    // Template properties run second, but only for keys the resource does not set.
                    // For example, own {x} and template {x, y} give x from the resource and y from
                    // the template.
                    if (template != null && template.Properties != null)
                    {
                        PropertyMap pm = sceneObject.GetPropertyMap();

                        foreach (string pr in template.Properties.Keys)
                        {
                            if (sor.Properties == null || !sor.Properties.ContainsKey(pr))
                            {
                                IPropertyHolder ph = pm.GetPropertyHolder(pr);
                                if (ph != null)
                                {
                                    ResourceConverter.SetObject(sceneObject, ph, template.Properties[pr]);
                                }
                            }
                        }
                    }

                    // Animations are recorded only when a scene resource was passed; a non-empty
                    // own Animation wins over the template's.
                    if (sceneObject != null && sr != null)
                    {
                        string animation = null;
                        if (!string.IsNullOrEmpty(sor.Animation))
                        {
                            animation = sor.Animation;
                        }
                        else if (template != null)
                        {
                            animation = template.Animation;
                        }

                        if (!string.IsNullOrEmpty(animation))
                        {
                            ActionsResource ar = ContentManager.Load<ActionsResource>(animation);
                            if (ar != null)
                            {
                                _actions.Add(sceneObject, ar);
                            }
                        }
                    }
                }
            }

            return sceneObject;
        }


        /// <summary>
        /// A child entry is either a name looked up in the scene or an inline resource. Children
        /// are added in list order, and entries that build to null are skipped.
        /// </summary>
        public void BuildChildren(SceneObject so, SceneObjectResource sor, SceneResource sr)
        {
            if (sor != null && sor.Children != null)
            {
                foreach (object child in sor.Children)
                {
                    var name = child as string;
                    SceneObject res = null;
                    if (name != null)
                    {
                        res = BuildSceneObjectInternal<SceneObject>(name, sr);
                    }
                    else
                    {
                        res = BuildSceneObjectInternal<SceneObject>(child as SceneObjectResource, sr);
                    }

                    if (res != null)
                    {
                        so.AddChild(res);
                    }
                }
            }
        }


        /// <summary>
        /// Starts from opaque blending, so any field the resource leaves out keeps its opaque
        /// value.
        /// </summary>
        protected static object BuildBlendState(Game game, object resource)
        {
            BlendDescriptionResource bdr = resource as BlendDescriptionResource;

            // Set our default settings
            BlendDescription bd = BlendDescription.Opaque;
            // Change the properties that the desc has
            bd = ResourceConverter.Convert<BlendDescription>(bdr, bd);

            // Get the resource and return it
            return game.RenderSupport.BlendStatesManager.GetResource(ref bd);
        }

        /// <summary>
        /// Starts from a disabled depth-stencil description, so fields the resource omits stay
        /// disabled.
        /// </summary>
        protected static object BuildStencilState(Game game, object resource)
        {
            StencilDescriptionResource sdr = resource as StencilDescriptionResource;

            // Set our default settings
            DepthStencilDescription dsd = DepthStencilDescription.Disabled;
            // Change the properties that the desc has
            dsd = ResourceConverter.Convert<DepthStencilDescription>(sdr, dsd);

            // Get the resource and return it
            return game.RenderSupport.DepthStencilStatesManager.GetResource(ref dsd);
        }

        /// <summary>
        /// Starts from linear filtering with clamp addressing; only the fields the resource gives
        /// are changed.
        /// </summary>
        protected static object BuildSamplerState(Game game, object resource)
        {
            SamplerDescriptionResource sdr = resource as SamplerDescriptionResource;

            // Set our default settings
            SamplerDescription sd = SamplerDescription.LinearClamp;
            // Change the properties that the desc has
            sd = ResourceConverter.Convert<SamplerDescription>(sdr, sd);

            // Get the resource and return it
            return game.RenderSupport.SamplerStatesManager.GetResource(ref sd);
        }

        /// <summary>
        /// Each entry is either a name looked up in the scene or an inline description resource.
        /// SpriteBatchStates is assigned on every pass, so with several entries the value left is
        /// the last entry's result, even when that result is null.
        /// </summary>
        public void BuildGpuStates(SceneObject so, SceneObjectResource sor, SceneResource sr)
        {
            if (sor != null && sor.GpuStates != null)
            {
                foreach (object gpuState in sor.GpuStates)
                {
                    var id = gpuState as string;
                    object gc = null;
                    if (id != null)
                    {
                        gc = BuildObject<object>(id, sr);
                    }
                    else
                    {
                        gc = BuildObject<object>(gpuState);
                    }

                    so.SpriteBatchStates = gc;
                }
            }
        }

        public void BuildEffects(SceneObject so, SceneObjectResource sor, SceneResource sr)
        {
            if (sor != null && sor.Effect != null)
            {
                var effect = sor.Effect;
                var key = effect as string;
                // A string Effect is a key resolved against the scene resource, and anything else
                // is passed on as an inline EffectsResource.
                so.RenderStates.Effect = key != null ? _effectBuilder.BuildEffect(key, sr) : _effectBuilder.BuildEffect(effect as EffectsResource);
            }
        }

        #endregion
    }
}
