/*
 * Turns scene and scene-object resource descriptions into live SceneObject trees, render states
 * and styles. Three maps keyed by a resource's exact runtime type drive the work: one builds scene
 * objects, one builds non-scene objects such as blend and stencil states, and one copies resource
 * fields onto an existing object. Each scene-object builder constructs the concrete object, copies
 * the shared placeholder fields and then the type-specific ones, and loads its effect and
 * animations. BuildScene walks every entry of a SceneResource, and a per-call Id map lets each
 * object be built once and then attached to its parent. Subclasses can extend or replace any of
 * the three maps through protected accessors.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V1.Widgets.Styles;
using Evtero.Scene.V2;

namespace Evtero.Scene.V1.Builders.V1
{
    public class SceneBuilder
    {
        /// <summary>
        /// Id-to-object map for the scene being built; BuildScene clears it on entry, so an
        /// instance builds one scene at a time and entries never leak between scenes.
        /// </summary>
        private readonly Dictionary<string, SceneObject> _dictionary = new Dictionary<string, SceneObject>();
        /// <summary>
        /// Turns Animation descriptions into interval actions for LoadActions.
        /// </summary>
        private readonly ActionBuilder _actionBuilder;

        /// <summary>
        /// Scene-object builders keyed by the exact resource type; lookup uses GetType(), so a
        /// subclass of a registered resource type finds no entry unless it is registered too.
        /// </summary>
        private readonly Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, SceneResource, SceneObject>>
            _sceneObjectBuildFunctions =
                new Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, SceneResource, SceneObject>>();

        /// <summary>
        /// Exposed so derived builders can add or replace scene-object builders for their own
        /// resource types.
        /// </summary>
        protected Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, SceneResource, SceneObject>>
            SceneObjectBuildFunctions
        {
            get { return _sceneObjectBuildFunctions; }
        }

        /// <summary>
        /// Builders for objects that are not scene objects, such as GPU blend or stencil states and
        /// widget styles, looked up by exact resource type.
        /// </summary>
        private readonly Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, object>>
            _objectBuildFunctions =
                new Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, object>>();

        /// <summary>
        /// Exposed so derived builders can register more non-scene object builders.
        /// </summary>
        protected Dictionary<Type, Func<Game, IContentManager, SceneObjectResource, object>> ObjectBuildFunctions
        {
            get { return _objectBuildFunctions; }
        }

        /// <summary>
        /// Field-copy routines keyed by exact resource type, used by CopyResourceToObject to apply
        /// a resource onto an object that already exists.
        /// </summary>
        private readonly Dictionary<Type, Action<object, SceneObjectResource>> _resourceCopyFunctions =
            new Dictionary<Type, Action<object, SceneObjectResource>>();


        /// <summary>
        /// Exposed so derived builders can register copy routines for their own resource types.
        /// </summary>
        protected Dictionary<Type, Action<object, SceneObjectResource>> ResourceCopyFunctions
        {
            get { return _resourceCopyFunctions; }
        }


        /// <summary>
        /// Registers every built-in resource type in the three maps; Dictionary.Add throws on a
        /// duplicate key, so each type is registered once here.
        /// </summary>
        public SceneBuilder(ActionBuilder actionBuilder)
        {
            _actionBuilder = actionBuilder;

            _sceneObjectBuildFunctions.Add(typeof (PlaceHolderResource), BuildPlaceHolderObject);
            _sceneObjectBuildFunctions.Add(typeof (SpriteSceneObjectResource), BuildSpriteSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (NinePatchResource), BuildNinePatchSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (TileResource), BuildTileSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (TextSceneObjectResource), BuildTextSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (ButtonResource), BuildButtonSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (CheckBoxResource), BuildCheckBoxSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (VideoSceneObjectResource), BuildVideoSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (ParticlesSceneObjectResource), BuildParticlesSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (StackedButtonResource), BuildStackedButtonSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (StackedCheckBoxResource), BuildStackedCheckBoxSceneObject);
            _sceneObjectBuildFunctions.Add(typeof (ProgressBarResource), BuildProgressBarSceneObject);

            _sceneObjectBuildFunctions.Add(typeof (MaskSceneObjectResource), BuildMaskSceneObject);


            _objectBuildFunctions.Add(typeof (BlendEffect), BuildBlendState);
            _objectBuildFunctions.Add(typeof (StencilEffect), BuildStencilState);
            _objectBuildFunctions.Add(typeof (ProgressBarStyleResource), BuildProgressBarStyle);

            // CheckBoxResource shares the button copy routine, and both stacked types share one
            // routine that also fills the state layout.
            _resourceCopyFunctions.Add(typeof (PlaceHolderResource), CopyPlaceHolderResource);
            _resourceCopyFunctions.Add(typeof (SpriteSceneObjectResource), CopySpriteResource);
            _resourceCopyFunctions.Add(typeof (ParticlesSceneObjectResource), CopyParticlesResource);
            _resourceCopyFunctions.Add(typeof (VideoSceneObjectResource), CopyVideoResource);
            _resourceCopyFunctions.Add(typeof (TextSceneObjectResource), CopyTextResource);
            _resourceCopyFunctions.Add(typeof (ButtonResource), CopyButtonResource);
            _resourceCopyFunctions.Add(typeof (CheckBoxResource), CopyButtonResource);
            _resourceCopyFunctions.Add(typeof (ProgressBarResource), CopyProgressResource);
            _resourceCopyFunctions.Add(typeof (StackedCheckBoxResource), CopyStackedResource);
            _resourceCopyFunctions.Add(typeof (StackedButtonResource), CopyStackedResource);

            _resourceCopyFunctions.Add(typeof (MaskSceneObjectResource), CopyMaskResource);
        }


        /// <summary>
        /// Uses a fresh ActionBuilder when none is supplied.
        /// </summary>
        public SceneBuilder() : this(new ActionBuilder())
        {
        }

        #region BUILD

        /// <summary>
        /// Every value in resource.SceneObjects must be a PlaceHolderResource, because the foreach
        /// casts each one. Each entry is built once and cached by Id, and its parent comes from the
        /// cache or is built on demand. Example: if B (parent A) comes before A (parent "root"), B
        /// is built, A is built through BuildParent and cached, and A.AddChild(B) runs; when A's
        /// own entry comes up it is read from the cache and added to root.
        /// </summary>
        public SceneObject BuildScene(Game game, IContentManager contentManager, SceneResource resource)
        {
            // Clearing first keeps objects from a previous scene from being matched by Id.
            _dictionary.Clear();
            SceneObject rootObject = BuildScene(game, contentManager);
            foreach (PlaceHolderResource placeHolder in resource.SceneObjects.Values)
            {
                SceneObject child = null;

                // An entry may already be cached because an earlier child built it as its parent;
                // reusing it keeps one instance per Id.
                if (!_dictionary.ContainsKey(placeHolder.Id))
                {
                    child = BuildSceneObject<SceneObject>(game, contentManager, placeHolder, resource);
                    if (child != null)
                    {
                        // The cache key is the built object's Id, which the copy routines set from
                        // the resource Id, so it matches the placeHolder.Id lookup above.
                        _dictionary.Add(child.Id, child);
                    }
                }
                else
                {
                    child = _dictionary[placeHolder.Id];
                }

                if (child != null)
                {
                    // Direct children of the synthetic root are attached here; the parent lookup
                    // below still runs for them.
                    if (placeHolder.Parent == "root")
                    {
                        rootObject.AddChild(child);
                    }
                    SceneObject parent = null;

                    if (_dictionary.ContainsKey(placeHolder.Parent))
                    {
                        parent = _dictionary[placeHolder.Parent];
                    }
                    else
                    {
                        // The parent is built from its own resource description and cached, but it
                        // is attached to its own parent only when its own entry is processed.
                        parent = BuildParent(game, contentManager, placeHolder, resource);
                        if (parent != null)
                        {
                            _dictionary.Add(parent.Id, parent);
                        }
                    }

                    if (parent != null)
                    {
                        parent.AddChild(child);
                    }
                }
            }
            return rootObject;
        }

        /// <summary>
        /// Builds without a game or content manager; a registered builder that uses either may not
        /// work without them.
        /// </summary>
        public T BuildObject<T>(SceneObjectResource sod) where T : class
        {
            // The `as T` cast gives null both when no builder is registered and when the built
            // object is not a T.
            return BuildObject(null, null, sod) as T;
        }

        public T BuildObject<T>(Game game, IContentManager cm, SceneObjectResource sod) where T : class
        {
            return BuildObject(game, cm, sod) as T;
        }


        /// <summary>
        /// Like BuildObject, the `as T` cast turns a type mismatch into null rather than an
        /// exception.
        /// </summary>
        public T BuildSceneObject<T>(Game game, IContentManager cm, SceneObjectResource sod, SceneResource sd)
            where T : SceneObject
        {
            return BuildSceneObject(game, cm, sod, sd) as T;
        }

        /// <summary>
        /// Passing no SceneResource skips GPU-state copying and style lookup in the builders.
        /// </summary>
        public T BuildSceneObject<T>(Game game, IContentManager cm, SceneObjectResource sod) where T : SceneObject
        {
            return BuildSceneObject(game, cm, sod, null) as T;
        }

        /// <summary>
        /// Looks up the widget's Style name in the scene resource and builds it through the object
        /// map. The result is null if there is no scene, the name resolves to nothing, or the built
        /// object is not a Style.
        /// </summary>
        public Style BuildStyle(Game game, IContentManager cm, WidgetResource widgetResource, SceneResource sd)
        {
            Style widgetStyle = null;
            if (sd != null)
            {
                SceneObjectResource styleResource = sd[widgetResource.Style];
                if (styleResource != null)
                    widgetStyle = BuildObject<Style>(game, cm, styleResource);
            }
            return widgetStyle;
        }

        /// <summary>
        /// Applies a resource onto an existing object by its exact runtime type; unregistered types
        /// are skipped without error.
        /// </summary>
        public void CopyResourceToObject(object so, SceneObjectResource res)
        {
            if (_resourceCopyFunctions.ContainsKey(res.GetType()))
            {
                _resourceCopyFunctions[res.GetType()](so, res);
            }
        }

        /// <summary>
        /// Each name in GpuStates is resolved in the scene and built as an object. Every result is
        /// assigned to the same SpriteBatchStates property, so only the last name that resolves
        /// stays; names that resolve to nothing are skipped.
        /// </summary>
        public void CopyGpuStates(SceneObject so, PlaceHolderResource pod, IContentManager cm, SceneResource sd)
        {
            foreach (string gpuStatesName in pod.GpuStates)
            {
                SceneObjectResource res = sd[gpuStatesName];
                if (res != null)
                {
                    // Uses the object's own Game, not a separate parameter, to build the state.
                    object gpuStates = BuildObject<object>(so.Game, cm, res);

                    so.SpriteBatchStates = gpuStates;
                }
            }
        }

        /// <summary>
        /// Builds one action per Animation and stores it under the animation's Name. A later
        /// animation with the same Name replaces the earlier one, and a null action leaves any
        /// existing entry alone.
        /// </summary>
        public void LoadActions(SceneObject so, Animation[] animDescArray)
        {
            if (animDescArray != null)
            {
                foreach (Animation animDesc in animDescArray)
                {
                    AbstractIntervalAction action = _actionBuilder.BuildAction(so, animDesc);
                    if (action != null)
                        so.Actions[animDesc.Name] = action;
                }
            }
        }

        /// <summary>
        /// An empty or null file name means the object has no animations, and nothing is loaded.
        /// </summary>
        public void LoadActions(SceneObject so, IContentManager cm, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                var data = cm.Load<Animation[]>(fileName);
                LoadActions(so, data);
            }
        }

        /// <summary>
        /// The effect asset is loaded only for its ImplementedInterfacesMask, which the render
        /// support's factory uses to create the effect instance that is set on the object.
        /// </summary>
        public void LoadResources(SceneObject so, PlaceHolderResource sod, IContentManager cm, Game game)
        {
            if (!string.IsNullOrEmpty(sod.Effect))
            {
                so.RenderStates.Effect = game.RenderSupport.EffectFactory
                    .CreateEffect(cm.Load<Effect>(sod.Effect).ImplementedInterfacesMask);
            }
            LoadActions(so, cm, sod.Animation);
        }

        #endregion

        #region COPY

        /// <summary>
        /// Creates the root container for BuildScene; overriding it changes the root's type.
        /// </summary>
        protected virtual SceneObject BuildScene(Game game, IContentManager manager)
        {
            return new SceneObject(game);
        }

        /// <summary>
        /// Returns null when the exact resource type has no object builder.
        /// </summary>
        protected virtual object BuildObject(Game game, IContentManager manager, SceneObjectResource sod)
        {
            object result = null;
            if (_objectBuildFunctions.ContainsKey(sod.GetType()))
            {
                result = _objectBuildFunctions[sod.GetType()](game, manager, sod);
            }
            return result;
        }

        /// <summary>
        /// GPU states are copied only when a scene resource is given, since their names are
        /// resolved inside it. The resource is passed on as a PlaceHolderResource.
        /// </summary>
        protected virtual SceneObject BuildSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            SceneObject sceneObject = null;
            if (_sceneObjectBuildFunctions.ContainsKey(sod.GetType()))
            {
                sceneObject = _sceneObjectBuildFunctions[sod.GetType()](game, cm, sod, sd);
                if ((sceneObject != null) && (sd != null))
                {
                    CopyGpuStates(sceneObject, sod as PlaceHolderResource, cm, sd);
                }
            }
            return sceneObject;
        }

        /// <summary>
        /// Returns null when the parent name has no entry in the scene resource, for example the
        /// synthetic "root" if the scene does not define one.
        /// </summary>
        private SceneObject BuildParent(Game game, IContentManager cm, PlaceHolderResource sod, SceneResource sd)
        {
            SceneObject parent = null;
            SceneObjectResource parentSceneObjectDescription = sd[sod.Parent];
            if (parentSceneObjectDescription != null)
            {
                parent = BuildSceneObject<SceneObject>(game, cm, parentSceneObjectDescription, sd);
            }
            return parent;
        }

        /// <summary>
        /// Copies fields shared by every placeholder-based object. Both casts must succeed, or
        /// nothing is copied. The rotation Angle is folded into both skew components: Skew (0.1,
        /// 0.2) with Angle 0.5 becomes (0.6, 0.7).
        /// </summary>
        protected void CopyPlaceHolderResource(object target, SceneObjectResource res)
        {
            var so = target as SceneObject;
            var holderResource = res as PlaceHolderResource;

            if ((holderResource != null) && (so != null))
            {
                so.Visible = holderResource.Visible;
                so.TransformModel.Position = holderResource.Position;
                so.TransformModel.Origin = holderResource.Origin;
                so.TransformModel.Scale = holderResource.Scale;
                so.TransformModel.Skew = new Vector2D(holderResource.Skew.X + holderResource.Angle,
                    holderResource.Skew.Y + holderResource.Angle);

                so.TransformModel.Color = holderResource.Color;
                so.Size = holderResource.Size;
                so.ColorCorrectionModel.Brightness = holderResource.Brightness;
                so.ColorCorrectionModel.Contrast = holderResource.Contrast;
                so.ColorCorrectionModel.Saturation = holderResource.Saturation;
                so.ColorCorrectionModel.Hue = holderResource.Hue;
                so.Id = holderResource.Id;
                so.DrawOrder = holderResource.DrawingOrder;
                so.TouchableArea = holderResource.TouchArea;
                // A non-empty touch area turns touch on; an empty one leaves IsTouchable unchanged
                // rather than clearing it.
                if (!so.TouchableArea.IsEmpty())
                {
                    so.IsTouchable = true;
                }
            }
        }

        /// <summary>
        /// Shared placeholder fields are copied first, then sprite name and frame; both steps
        /// quietly do nothing if the types do not match.
        /// </summary>
        protected void CopySpriteResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);

            var spriteObjectResource = res as SpriteSceneObjectResource;
            var spriteSceneObject = target as SpriteSceneObject;
            if ((spriteObjectResource != null) && (spriteSceneObject != null))
            {
                spriteSceneObject.SpriteName = spriteObjectResource.SpriteName;
                spriteSceneObject.SpriteRenderer.Frame = spriteObjectResource.Frame;
            }
        }

        /// <summary>
        /// Besides name and frame, tiles also take the renderer's horizontal and vertical alignment
        /// from the resource.
        /// </summary>
        protected void CopyTileResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);

            var tileResource = res as TileResource;
            var tileSceneObject = target as TileSceneObject;
            if ((tileResource != null) && (tileSceneObject != null))
            {
                tileSceneObject.SpriteName = tileResource.SpriteName;
                tileSceneObject.SpriteRenderer.Frame = tileResource.Frame;
                tileSceneObject.SpriteRenderer.HorizontalAlignment = tileResource.HorizontalAlignment;
                tileSceneObject.SpriteRenderer.VerticalAlignment = tileResource.VerticalAlignment;
            }
        }

        protected void CopyNinePatchResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);

            var ninePatchResource = res as NinePatchResource;
            var ninePatchSceneObject = target as NinePatchSceneObject;
            if ((ninePatchResource != null) && (ninePatchSceneObject != null))
            {
                ninePatchSceneObject.SpriteName = ninePatchResource.SpriteName;
                ninePatchSceneObject.SpriteRenderer.Frame = ninePatchResource.Frame;
            }
        }


        /// <summary>
        /// The mask has its own transform, built like the object transform: the mask angle is added
        /// to both mask skew components. Only the X and Y of MaskSourceFrame are used, as the
        /// source position.
        /// </summary>
        protected void CopyMaskResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);

            var maskResource = res as MaskSceneObjectResource;
            var maskSceneObject = target as MaskTextureSceneObject;
            if ((maskResource != null) && (maskSceneObject != null))
            {
                maskSceneObject.TextureName = maskResource.TextureName;
                maskSceneObject.MaskModel.Position = maskResource.MaskPosition;
                maskSceneObject.MaskModel.Origin = maskResource.MaskOrigin;
                maskSceneObject.MaskModel.Scale = maskResource.MaskScale;
                maskSceneObject.MaskModel.Skew = new Vector2D(maskResource.MaskSkew.X + maskResource.MaskAngle,
                    maskResource.MaskSkew.Y + maskResource.MaskAngle);

                maskSceneObject.MaskModel.SourcePosition = new Vector2D(maskResource.MaskSourceFrame.X,
                    maskResource.MaskSourceFrame.Y);
            }
        }


        /// <summary>
        /// Only the particle asset name is copied beyond the shared fields.
        /// </summary>
        protected void CopyParticlesResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);
            var particlesResource = res as ParticlesSceneObjectResource;
            var particleSceneObject = target as ParticleSceneObject;
            if ((particlesResource != null) && (particleSceneObject != null))
            {
                particleSceneObject.ParticlesName = particlesResource.ParticlesName;
            }
        }

        /// <summary>
        /// VideoPlayer is checked only after Initialize runs on the newly set VideoName. Loop is
        /// applied only when a player exists, so without one the loop flag is dropped.
        /// </summary>
        protected void CopyVideoResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);
            var videoResource = res as VideoSceneObjectResource;
            var videoSceneObject = target as VideoSceneObject;
            if ((videoResource != null) && (videoSceneObject != null))
            {
                videoSceneObject.VideoName = videoResource.VideoName;
                videoSceneObject.Initialize();
                if (videoSceneObject.VideoPlayer != null)
                {
                    videoSceneObject.VideoPlayer.Loop = videoResource.Loop;
                }
            }
        }

        /// <summary>
        /// Copies text, alignment, stretch mode (from DimensionSource) and clipping into the line
        /// renderer, and sets the font name on the object itself.
        /// </summary>
        protected void CopyTextResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);
            var textResource = res as TextSceneObjectResource;
            var textSceneObject = target as BitmapTextSceneObject;
            if ((textResource != null) && (textSceneObject != null))
            {
                textSceneObject.TextLineRenderer.Text = textResource.Text;
                textSceneObject.TextLineRenderer.HorizontalAlignment = textResource.HorizontalAlignment;
                textSceneObject.TextLineRenderer.VerticalAlignment = textResource.VerticalAlignment;
                textSceneObject.TextLineRenderer.StretchMode = textResource.DimensionSource;
                textSceneObject.TextLineRenderer.Clip = textResource.Clip;
                textSceneObject.FontName = textResource.FontName;
            }
        }

        /// <summary>
        /// Widgets add no fields of their own here; it is a shared step for button and progress
        /// copies.
        /// </summary>
        protected void CopyWidgetResource(object target, SceneObjectResource res)
        {
            CopyPlaceHolderResource(target, res);
        }

        /// <summary>
        /// Used for both buttons and check boxes, since both are matched through the abstract
        /// button and resource types. Down carries the initial pressed state.
        /// </summary>
        protected void CopyButtonResource(object target, SceneObjectResource res)
        {
            CopyWidgetResource(target, res);

            var buttonResource = res as AbstractButtonResource;
            var button = target as AbstractButton;
            if ((buttonResource != null) && (button != null))
            {
                button.SpriteName = buttonResource.SpriteName;
                button.FontName = buttonResource.FontName;
                button.Text = buttonResource.Text;
                button.Down = buttonResource.Down;
            }
        }

        /// <summary>
        /// Min, Value and Max are passed to SetValues in that order, which differs from the
        /// resource field order Min/Max.
        /// </summary>
        protected void CopyProgressResource(object target, SceneObjectResource res)
        {
            CopyWidgetResource(target, res);

            ProgressBarResource progressResource = res as ProgressBarResource;
            ProgressBar bar = target as ProgressBar;
            if ((progressResource != null) && (bar != null))
            {
                bar.SpriteName = progressResource.SpriteName;
                bar.FontName = progressResource.FontName;
                bar.Format = progressResource.Format;
                bar.Numeric.SetValues(progressResource.Min, progressResource.Value, progressResource.Max);
            }
        }

        /// <summary>
        /// Runs the full button copy first, then fills the per-state layout when the target
        /// supports stacking.
        /// </summary>
        protected void CopyStackedResource(object target, SceneObjectResource res)
        {
            CopyButtonResource(target, res);
            var complicatedButtonResource = res as ComplicatedButtonResource;
            var stacked = target as IStacked;
            if ((complicatedButtonResource != null) && (stacked != null))
            {
                FillStacked(stacked, complicatedButtonResource);
            }
        }

        /// <summary>
        /// Maps each of the four Up/Down by Enabled/Disabled combinations to a component Id and
        /// action Id. A state whose component Id is null or empty is not set.
        /// </summary>
        protected static void FillStacked(IStacked stacked, ComplicatedButtonResource s)
        {
            if (!string.IsNullOrEmpty(s.EnabledId))
            {
                stacked.Layout.SetComponentForState(VisualState.UpDownState.Up | VisualState.UpDownState.Enabled,
                    s.EnabledId, s.EnabledActionId);
            }

            if (!string.IsNullOrEmpty(s.PressedEnabledId))
            {
                stacked.Layout.SetComponentForState(VisualState.UpDownState.Down | VisualState.UpDownState.Enabled,
                    s.PressedEnabledId, s.PressedEnabledActionId);
            }

            if (!string.IsNullOrEmpty(s.DisabledId))
            {
                stacked.Layout.SetComponentForState(VisualState.UpDownState.Up | VisualState.UpDownState.Disabled,
                    s.DisabledId, s.DisabledActionId);
            }

            if (!string.IsNullOrEmpty(s.PressedDisabledId))
            {
                stacked.Layout.SetComponentForState(VisualState.UpDownState.Down | VisualState.UpDownState.Disabled,
                    s.PressedDisabledId, s.PressedDisabledActionId);
            }
        }

        /// <summary>
        /// Starts from the opaque preset, so a null resource yields opaque blending and any field
        /// not copied keeps its opaque value. Only color factors are copied.
        /// </summary>
        protected static BlendDescription CreateBlendDescription(BlendEffect res)
        {
            BlendDescription desc = BlendDescription.Opaque;

            if (res != null)
            {
                desc.Enable = res.Enable;
                desc.BlendFunction = res.BlendFunction;
                desc.SourceBlendFactor = res.SourceColorBlendFactor;
                desc.DestinationBlendFactor = res.DestinationColorBlendFactor;
            }
            return desc;
        }

        /// <summary>
        /// A null resource yields a default-constructed stencil description; otherwise stencil
        /// enable, reference, function, masks and the fail, depth-fail and pass operations are
        /// copied.
        /// </summary>
        protected static DepthStencilDescription CreateStencilDescription(StencilEffect res)
        {
            var desc = new DepthStencilDescription();
            if (res != null)
            {
                desc.StencilEnable = res.Enable;
                desc.ReferenceValue = res.ReferenceValue;
                desc.StencilFunction = res.Function;
                desc.Fail = res.Fail;
                desc.StencilMask = res.Mask;
                desc.StencilWriteMask = res.WriteMask;
                desc.ZFail = res.ZFail;
                desc.ZPass = res.ZPass;
            }
            return desc;
        }

        /// <summary>
        /// Copies the three gradient colors for minimum, middle and maximum; both casts must
        /// succeed, or the style keeps its defaults.
        /// </summary>
        protected static void CopyProgressBarStyleResource(object target, SceneObjectResource res)
        {
            ProgressBarStyleResource style = res as ProgressBarStyleResource;
            ProgressBarStyle st = target as ProgressBarStyle;
            if ((style != null) && (st != null))
            {
                st.MinColor = style.MinColor;
                st.MiddleColor = style.MiddleColor;
                st.MaxColor = style.MaxColor;
            }
        }

        /// <summary>
        /// The description is handed to the render support's blend-state manager, and whatever
        /// GetResource returns is the built object.
        /// </summary>
        protected object BuildBlendState(Game game, IContentManager cm, SceneObjectResource objectDescription)
        {
            var description = CreateBlendDescription(objectDescription as BlendEffect);
            return game.RenderSupport.BlendStatesManager.GetResource(ref description);
        }

        /// <summary>
        /// Same pattern as blend states, through the depth-stencil state manager.
        /// </summary>
        protected object BuildStencilState(Game game, IContentManager cm, SceneObjectResource objectDescription)
        {
            var description = CreateStencilDescription(objectDescription as StencilEffect);
            return game.RenderSupport.DepthStencilStatesManager.GetResource(ref description);
        }

        /// <summary>
        /// The style is built against the game's render support and content manager, then colored
        /// from the resource.
        /// </summary>
        protected object BuildProgressBarStyle(Game game, IContentManager cm, SceneObjectResource objectDescription)
        {
            var style = new ProgressBarStyle(game.RenderSupport, cm);
            CopyProgressBarStyleResource(style, objectDescription);
            return style;
        }

        /// <summary>
        /// Every scene-object builder follows the same order: construct, copy fields, then load
        /// effect and animations, so animations are built against an object whose fields are
        /// already set.
        /// </summary>
        protected SceneObject BuildPlaceHolderObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var placeHolder = sod as PlaceHolderResource;
            var sceneObject = new SceneObject(game);
            CopyPlaceHolderResource(sceneObject, placeHolder);
            LoadResources(sceneObject, placeHolder, cm, game);
            return sceneObject;
        }

        protected SceneObject BuildSpriteSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var spriteResource = sod as SpriteSceneObjectResource;
            var sceneObject = new SpriteSceneObject(game, cm);
            CopySpriteResource(sceneObject, spriteResource);
            LoadResources(sceneObject, spriteResource, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildNinePatchSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var ninePatch = sod as NinePatchResource;
            var sceneObject = new NinePatchSceneObject(game, cm);
            CopyNinePatchResource(sceneObject, ninePatch);
            LoadResources(sceneObject, ninePatch, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildTileSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var tileResource = sod as TileResource;
            var sceneObject = new TileSceneObject(game, cm);
            CopyTileResource(sceneObject, tileResource);
            LoadResources(sceneObject, tileResource, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildMaskSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var maskResource = sod as MaskSceneObjectResource;
            var sceneObject = new MaskTextureSceneObject(game, cm);
            CopyMaskResource(sceneObject, maskResource);
            LoadResources(sceneObject, maskResource, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildParticlesSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var resource = sod as ParticlesSceneObjectResource;
            // The particle name is given to the constructor and then set again by the copy
            // routine.
            var particlesSceneObject = new ParticleSceneObject(game, cm, resource.ParticlesName);
            CopyParticlesResource(particlesSceneObject, resource);
            LoadResources(particlesSceneObject, resource, cm, game);
            return particlesSceneObject;
        }


        protected SceneObject BuildTextSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var tsd = sod as TextSceneObjectResource;
            var sceneObject = new BitmapTextSceneObject(game, cm);
            CopyTextResource(sceneObject, tsd);
            LoadResources(sceneObject, tsd, cm, game);
            return sceneObject;
        }

        protected SceneObject BuildButtonSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var button = sod as ButtonResource;
            var sceneObject = new Button(game, cm);
            CopyButtonResource(sceneObject, button);
            LoadResources(sceneObject, button, cm, game);
            return sceneObject;
        }

        protected SceneObject BuildProgressBarSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var bar = sod as ProgressBarResource;
            // The style is resolved before construction because ProgressBar takes it as a
            // constructor argument; it may be null if the scene has none.
            var sceneObject = new ProgressBar(game, cm, BuildStyle(game, cm, bar, sd));
            CopyProgressResource(sceneObject, bar);
            LoadResources(sceneObject, bar, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildStackedButtonSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            // Both stacked builders treat the resource as a ComplicatedButtonResource, so the
            // state layout copy works for either.
            var stackedButton = sod as ComplicatedButtonResource;
            var sceneObject = new StackedButton(game, cm);
            CopyStackedResource(sceneObject, stackedButton);
            LoadResources(sceneObject, stackedButton, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildStackedCheckBoxSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var scbr = sod as ComplicatedButtonResource;
            var sceneObject = new StackedCheckBox(game, cm);
            CopyStackedResource(sceneObject, scbr);
            LoadResources(sceneObject, scbr, cm, game);
            return sceneObject;
        }


        /// <summary>
        /// Check boxes use the button copy directly, without filling a state layout.
        /// </summary>
        protected SceneObject BuildCheckBoxSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var cbr = sod as CheckBoxResource;
            var sceneObject = new CheckBox(game, cm);
            CopyButtonResource(sceneObject, cbr);
            LoadResources(sceneObject, cbr, cm, game);
            return sceneObject;
        }


        protected SceneObject BuildVideoSceneObject(Game game, IContentManager cm, SceneObjectResource sod,
            SceneResource sd)
        {
            var vr = sod as VideoSceneObjectResource;
            // The video name is not known at construction; CopyVideoResource sets it and then
            // calls Initialize.
            var sceneObject = new VideoSceneObject(game, cm, null);
            CopyVideoResource(sceneObject, vr);
            LoadResources(sceneObject, vr, cm, game);
            return sceneObject;
        }

        #endregion
    }
}
