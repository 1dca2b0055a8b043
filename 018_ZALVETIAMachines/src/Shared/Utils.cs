using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Scene;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Platform;
using Evtero.Renderers;
using Evtero.Storage;
using Evtero.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Shared
{
    /// <summary>The machines' small helpers: loading a scene of either version, finding, showing and sounding its parts.</summary>
    public static class Utils
    {
        /// <summary>Where the scene object stands now, to put it back later with RestoreState.</summary>
        public static GeometricState BackupState(SceneObject sceneObject)
        {
            var transform = sceneObject.TransformModel;
            return new GeometricState
            {
                Position = transform.Position, Origin = transform.Origin, Scale = transform.Scale, Angle = transform.Angle, Skew = transform.Skew
            };
        }

        /// <summary>Puts the scene object back where BackupState found it.</summary>
        public static void RestoreState(SceneObject sceneObject, GeometricState state)
        {
            var transform = sceneObject.TransformModel;
            transform.Position = state.Position;
            transform.Origin = state.Origin;
            transform.Scale = state.Scale;
            transform.Angle = state.Angle;
            transform.Skew = state.Skew;
        }

        /// <summary>Loads a scene file as a V3 node tree or a V2 scene object, as the slot's scene version says.</summary>
        public static GameComponent Load(this IResourceFactory resourceFactory, string path, SceneVersion sceneVersion)
        {
            return sceneVersion == SceneVersion.V3
                ? resourceFactory.Load<AbstractNode>(path)
                : resourceFactory.Load<SceneObject>(path);
        }

        /// <summary>Loads a scene file of the slot's scene version, owned by the given owner.</summary>
        public static GameComponent Load(IResourceFactory resourceFactory, string path, object owner, SceneVersion sceneVersion)
        {
            return sceneVersion == SceneVersion.V3
                ? resourceFactory.Load<AbstractNode>(path, owner)
                : resourceFactory.Load<SceneObject>(path, owner);
        }

        /// <summary>An object's flight to another's position, on scene objects or on nodes as the slot's scene version is.</summary>
        public static Evtero.Actions.Interval.InterpolateIntervalAction<Vector2D> CreateMoveToObject(GameComponent source, GameComponent target,
            SceneVersion sceneVersion)
        {
            return sceneVersion == SceneVersion.V3
                ? new MoveToObjectV3((AbstractNode)source, (AbstractNode)target)
                : new Evtero.Ext.MoveToObject((SceneObject)source, (SceneObject)target);
        }

        public static void SetVisibility(this GameComponent component, bool visible)
        {
            if (component != null)
            {
                component.Visible = visible;
            }
        }

        /// <summary>The parts whose ids the pattern gives with 0, 1, 2... from the first index, up to the first one missing.</summary>
        public static List<GameComponent> FindAllByPattern(this GameComponent parent, string pattern, int firstIndex = 0)
        {
            var result = new List<GameComponent>();
            for (var i = firstIndex; ; i++)
            {
                var part = parent.BfSearch(string.Format(pattern, i));
                if (part == null)
                {
                    return result;
                }
                result.Add(part);
            }
        }

        /// <summary>The parts of that type whose ids the pattern gives with 0, 1, 2... from the first index, up to the first one missing.</summary>
        public static List<T> FindAllByPattern<T>(this GameComponent parent, string pattern, int firstIndex = 0) where T : GameComponent
        {
            var result = new List<T>();
            for (var i = firstIndex; ; i++)
            {
                var part = parent.BfSearch<T>(string.Format(pattern, i));
                if (part == null)
                {
                    return result;
                }
                result.Add(part);
            }
        }

        /// <summary>The sound player in a part (of either scene version): the part itself or the first one below it; null when none.</summary>
        public static GameComponent GetSound(GameComponent part)
        {
            if (part == null || SoundPlayerWrapperBuilder.IsValideComponent(part))
            {
                return part;
            }
            foreach (var child in part.GetChildren())
            {
                var sound = GetSound(child);
                if (sound != null)
                {
                    return sound;
                }
            }
            return null;
        }

        /// <summary>The sound player of a sound object (of either scene version), or null when it holds none.</summary>
        public static ISoundPlayerWrapper GetSoundWrapper(this GameComponent sound)
        {
            return sound != null && SoundPlayerWrapperBuilder.IsValideComponent(sound)
                ? SoundPlayerWrapperBuilder.ToSoundWrapper(sound)
                : null;
        }

        public static void PlaySound(GameComponent sound)
        {
            GetSoundWrapper(sound)?.Play();
        }

        /// <summary>An action that plays the sound when it runs.</summary>
        public static Evtero.Actions.Interval.AbstractIntervalAction GetPlaySoundAnimation(ISoundPlayerWrapper sound)
        {
            return new Evtero.Actions.FuncIntervalAction(() => sound.Play());
        }

        /// <summary>An action that plays the sound player (of either scene version) when it runs.</summary>
        public static Evtero.Actions.Interval.AbstractIntervalAction GetPlaySoundAnimation(GameComponent sound)
        {
            return GetPlaySoundAnimation(sound.ToSoundWrapper());
        }

        /// <summary>The sound plays (from its start), as the machines' feature controllers start their sounds.</summary>
        public static void PlaySound(this Evtero.Scene.V3.SoundPlayerNode sound)
        {
            sound.Play();
        }

        public static void SubscribeFireOnceEvent(Action<Action> subscribe, Action<Action> unsubscribe, Action perform)
        {
            EventUtils.SubscribeFireOnceEvent(subscribe, unsubscribe, perform);
        }

        /// <summary>The same on an action's event (the form the games call on the action).</summary>
        public static void SubscribeFireOnceEvent(this Evtero.Actions.Interval.AbstractIntervalAction action, Action<Action> subscribe, Action<Action> unsubscribe, Action perform)
        {
            EventUtils.SubscribeFireOnceEvent(subscribe, unsubscribe, perform);
        }

        /// <summary>The component as that type (null where it is not one).</summary>
        public static T As<T>(this GameComponent component) where T : class
        {
            return component as T;
        }

        /// <summary>The component cast to that type.</summary>
        public static T CastTo<T>(this GameComponent component) where T : GameComponent
        {
            return (T)component;
        }

        /// <summary>Runs the action after the delay (in milliseconds) on the given context (the game thread's).</summary>
        public static void BuildDelayedAction(Action action, int delay, SynchronizationContext context, object owner = null)
        {
            Task.Delay(delay).ContinueWith(_ => context.Post(__ => action(), owner));
        }

        /// <summary>Whole power, for counts (reels ^ lines).</summary>
        public static int Pow(int value, int power)
        {
            var result = 1;
            for (var i = 0; i < power; i++)
            {
                result *= value;
            }
            return result;
        }

        /// <summary>A machine's package (a zip that was downloaded to the app's storage or ships with the assets) opened as a
        /// storage, its names taken under the root folder given (the whole package by default); its value is null when neither holds it.</summary>
        public static DisposableValueSource<IStorage> GetPackageStorage(IPlatform platform, string packageName, bool caseSensitive = false, string rootDirectory = "")
        {
            // Fresh storages: the archive's stream source releases (and so disposes) the one it was opened from.
            foreach (var create in new Func<string, IFileStorage>[] { platform.FileSystem.CreateAppStorage, platform.FileSystem.CreateAssetStorage })
            {
                var storage = create(string.Empty);
                if (storage != null && storage.StreamExists(packageName))
                {
                    return new DisposableValueSource<IStorage>(new ZipStorage(storage.CreateZipArchive(packageName, caseSensitive), rootDirectory));
                }
                storage?.Dispose();
            }
            return new DisposableValueSource<IStorage>(null);
        }

        /// <summary>A machine's package (see GetPackageStorage; named with or without ".zip") as content: each of its folders
        /// that holds files is a node keyed by its path ("slot", "slot/popups"), built by the content system; null when no
        /// storage holds the package.</summary>
        public static ContentSystem.IContentProvider GetContentProvider(this Game game, string packageName)
        {
            var package = GetPackageStorage(game.Platform, packageName.EndsWith(".zip") ? packageName : packageName + ".zip");
            if (package.Value == null)
            {
                return null;
            }
            var root = new ContentSystem.ContentHierarchyBuilder(new ContentSystem.ContentBuilder(game)).Build((IFileStorage)package.Value);
            return new ContentSystem.ContentProvider(new ContentSystem.ContentHierarchy(root, package.Dispose));
        }

        /// <summary>One file of a machine's package; its value is null when the package or the file is missing.</summary>
        public static DisposableValueSource<Stream> GetPackageStorageStream(IPlatform platform, string packageName, string path)
        {
            var package = GetPackageStorage(platform, packageName);
            var stream = package.Value != null && package.Value.StreamExists(path) ? package.Value.OpenStream(path) : null;
            return new DisposableValueSource<Stream>(stream, package);
        }

        /// <summary>The space the machines' scenes are laid out in (1024x768 as they were drawn); the host widens it to
        /// the device's screen, its X and Y then lying outside the drawn part.</summary>
        public static Rectangle CoordinateSystem { get; set; } = new Rectangle(0, 0, 1024, 768);

        /// <summary>Set by the host on a tablet that takes the iPad layout (a footer border, popups kept on top).</summary>
        public static bool IsIPad { get; set; }

        /// <summary>Whether the machines' scenes are moved into the coordinate system (set with it by the host).</summary>
        public static bool NeedFixPosition { get; set; }

        /// <summary>Whether the game's screen cuts the machines' scenes at their sides.</summary>
        public static bool NeedToCutBorders(Game game)
        {
            return (game as Slots.Common.SlotsGame)?.DeviceScreen?.NeedToCutBorders ?? false;
        }

        /// <summary>Puts the scene's middle on the middle of the coordinate system's drawn part.</summary>
        public static void CenterScene(this GameComponent scene, Game game)
        {
            var size = scene.GetSize();
            scene.GetTransformModel().Position = new Vector2D((CoordinateSystem.Width - size.Width) * 0.5f,
                (CoordinateSystem.Height - size.Height) * 0.5f);
        }

        /// <summary>Puts the scene's middle on the middle of the whole coordinate system, its part outside the drawn one included.</summary>
        public static void CenterSceneFullPosition(this GameComponent scene, Game game = null)
        {
            var size = scene.GetSize();
            scene.GetTransformModel().Position = new Vector2D(CoordinateSystem.X + (CoordinateSystem.Width - size.Width) * 0.5f,
                CoordinateSystem.Y + (CoordinateSystem.Height - size.Height) * 0.5f);
        }

        /// <summary>On the iPad layout, scales a popup laid out for the drawn 768 rows to the coordinate system's height.</summary>
        public static void AddIpadScale(this Evtero.Models.TransformModel model)
        {
            if (!IsIPad)
            {
                return;
            }

            var scale = CoordinateSystem.Height / 768f;
            model.Scale = new Vector2D(model.Scale.X * scale, model.Scale.Y * scale);
        }

        /// <summary>Lets the scene be tinted: its drawables' colour modulates their texture.</summary>
        public static void AddColorModulateEffect(SceneObject scene, Game game)
        {
            scene.RenderStates.Effect = new VertexColor(game.RenderSupport) { TextureFunction = TextureFunction.Modulate };
        }

        /// <summary>The animation (V1) as an action on the object; the effects it animates (colour, colour
        /// correction) joined to the given effect, or else to the object's own.</summary>
        public static Evtero.Actions.Interval.AbstractIntervalAction BuildAction(this SceneObject sceneObject, Evtero.Resource.Scene.V1.Animation animation,
            Evtero.Scene.V1.Builders.V1.ActionBuilder actionBuilder, Game game, Effect effect = null)
        {
            var built = actionBuilder.BuildActionAndEffectTypes(sceneObject, animation);
            if (built.Item2 != null)
            {
                sceneObject.RenderStates.Effect = game.RenderSupport.EffectFactory.ComposeEffect(effect ?? sceneObject.RenderStates.Effect, built.Item2.ImplementedInterfacesMask);
            }
            return built.Item1;
        }

        /// <summary>The actions of that name that the object and the objects under it hold.</summary>
        public static List<Evtero.Actions.Interval.AbstractIntervalAction> GetObjectActions(this SceneObject sceneObject, string name)
        {
            var actions = new List<Evtero.Actions.Interval.AbstractIntervalAction>();
            foreach (var part in sceneObject.FindByType<SceneObject>())
            {
                if (part.Actions.TryGetValue(name, out var action))
                {
                    actions.Add((Evtero.Actions.Interval.AbstractIntervalAction)action);
                }
            }
            return actions;
        }

        /// <summary>The actions of that name under the scene's object of that id (none where it has no such object).</summary>
        public static List<Evtero.Actions.Interval.AbstractIntervalAction> BuildItemActions(SceneObject scene, string id, string name)
        {
            return scene.FindById<SceneObject>(id)?.GetObjectActions(name) ?? new List<Evtero.Actions.Interval.AbstractIntervalAction>();
        }

        /// <summary>Makes the object a button: touchable, running the action when a touch ends on it (accepted, when
        /// asked, so that nothing beneath takes it too).</summary>
        public static SceneObject BuildButton(this SceneObject button, Action action = null, bool acceptTouch = false)
        {
            button.IsTouchable = true;
            if (action != null)
            {
                button.TouchEvent += (o, e) =>
                {
                    if (e is UpEvent)
                    {
                        if (acceptTouch)
                        {
                            e.Accept();
                        }
                        action();
                    }
                };
            }
            return button;
        }

        /// <summary>The scene's object of that id made a button (see the form above).</summary>
        public static SceneObject BuildButton(string id, SceneObject scene, Action action = null, bool acceptTouch = false)
        {
            return scene.FindById<SceneObject>(id).BuildButton(action, acceptTouch);
        }

        /// <summary>Moves a scene laid out from the drawn part's corner to the coordinate system's corner.</summary>
        public static void FixSlotCoordinateSystemPosition(this GameComponent scene)
        {
            var model = scene.GetTransformModel();
            model.Position = new Vector2D(model.Position.X + CoordinateSystem.X, model.Position.Y + CoordinateSystem.Y);
        }

        /// <summary>Shrinks the text to its box when it is longer (never grows it).</summary>
        public static void FixTextScale(TextRendererSceneObject text)
        {
            text.TextRenderer.StretchMode = StretchMode.Fit;
            text.TextRenderer.StretchDirection = StretchDirection.DownOnly;
        }

        public static void FixTextScale(this AbstractTextRendererNode text)
        {
            text.TextRenderer.StretchMode = StretchMode.Fit;
            text.TextRenderer.StretchDirection = StretchDirection.DownOnly;
        }

        public static void SetTextScaled(string value, TextRendererSceneObject text)
        {
            text.TextRenderer.Text = value;
            FixTextScale(text);
        }

        /// <summary>The fade of a dimming layer of either scene version (FadeSceneObject, FadeWidgetNode).</summary>
        public static float GetFade(this GameComponent fadeLayer)
        {
            return fadeLayer is FadeSceneObject fadeObject ? fadeObject.Fade : ((FadeWidgetNode)fadeLayer).Fade;
        }

        public static void SetFade(this GameComponent fadeLayer, float fade)
        {
            if (fadeLayer is FadeSceneObject fadeObject)
            {
                fadeObject.Fade = fade;
            }
            else
            {
                ((FadeWidgetNode)fadeLayer).Fade = fade;
            }
        }

        /// <summary>A colour written in hex as RRGGBB or AARRGGBB, with or without a leading '#'.</summary>
        public static Color color(string hex)
        {
            var value = Convert.ToUInt32(hex.TrimStart('#'), 16);
            return new Color(hex.TrimStart('#').Length <= 6 ? value | 0xFF000000 : value);
        }

        public static string ToString<T>(IEnumerable<T> items)
        {
            return items == null ? "null" : "[" + string.Join(", ", items) + "]";
        }

        /// <summary>Whether the array holds the item.</summary>
        public static bool Contains<T>(T[] items, T item)
        {
            return Array.IndexOf(items, item) >= 0;
        }

        /// <summary>The name cut to its first maxLength characters with the suffix after them, where it is longer.</summary>
        public static string GetShortName(this string name, int maxLength, string suffix)
        {
            return name.Length > maxLength ? name.Substring(0, maxLength) + suffix : name;
        }

        /// <summary>The items, or none where there is no list (442's cash icons read an answer's optional values so).</summary>
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items)
        {
            return items ?? Array.Empty<T>();
        }
    }
}
