/*
 * Runs the communicator's commands against a running game. Each handler is tagged with the command
 * type it serves. It finds scene objects through CommunicatorHelper selectors, acts on them, and
 * answers with an AckResponse or a data object. Touch presses go into the platform touch panel
 * with a real 300 ms hold between down and up. Scene parts loaded from a zipped package are added
 * under a container and recorded in _injections, which the inject/eject operation and the
 * hierarchy query read later. Selecting an object starts state-machine recording through
 * StateListenerManager and points the debug overlay at it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Communicator.Core;
using Communicator.Core.Commands;
using Communicator.Core.Commands.UI;
using Communicator.Core.Responses;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Dev;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Graphics.States;
using Evtero.Input;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Builders.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Storage;

namespace Communicator.Listener
{
    public class CommandProcessor : CommandProcessorBase
    {
        /// <summary>
        /// Touch area size used when a control has zero bounds; otherwise half the bounds is used.
        /// </summary>
        protected static readonly Size DefaultTouchOffset = new Size(25, 25);
        /// <summary>
        /// Grows with each injection command; entries are found by entity id and are kept after an
        /// eject.
        /// </summary>
        protected readonly List<InjectionState> _injections = new List<InjectionState>();

        public CommandProcessor(GameV3 game) : base(game)
        {
        }

        [CommandHandler(typeof(PushControlCommand))]
        protected async Task<object> HandleCommand(PushControlCommand pushControlCommand)
        {
            // A pushed-control selector check isn't handled, so such commands throw instead of
            // pressing.
            if (pushControlCommand.CheckPushedControlSelector != null)
            {
                throw new NotSupportedException();
            }

            // If nothing is found, or the match is not a WidgetNode, no press happens and the
            // result depends only on CheckPushed, as the final return shows.
            var control = CommunicatorHelper.GetObject(_game, pushControlCommand.ControlSelector) as WidgetNode;
            var pushed = false;
            if (control != null)
            {
                // The control's world position plus its origin is the reference point the touch
                // area is measured from.
                var controlLocalPosition = control.CalculateLocalToWorld(control.TransformModel.Position);
                var controlPosition = Vector2D.Add(controlLocalPosition, control.TransformModel.Origin);

                Rectangle.ToSize(ref control.BoundingRect, out var controlBounds);
                // Half the bounding size: for example, 40x20 bounds give a 20x10 area. Zero bounds
                // fall back to the 25x25 default.
                var touchOffset = Size.IsValueZero(ref controlBounds) ? DefaultTouchOffset : new Size(controlBounds.Width / 2, controlBounds.Height / 2);
                // An explicit TouchableArea is used first; otherwise a rectangle at the reference
                // point, sized by touchOffset.
                var controlArea = !Rectangle.IsValueZero(ref control.TouchableArea)
                    ? control.TouchableArea
                    : new Rectangle(new Vector2D(0, 0), touchOffset);

                // The centre of that area: reference point (100,200) and area (0,0,20,10) give
                // (110,205), which is then converted to touch-panel coordinates.
                var offsetFromCenter = new Point((int)controlPosition.X + controlArea.X + controlArea.Width / 2, (int)controlPosition.Y + controlArea.Y + controlArea.Height / 2);
                // Timestamps are milliseconds since UTC midnight, and the up touch is stamped 300
                // ms after the down, matching the real delay.
                var timeOfDay = (long)DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
                var touchDown = new Touch(TouchDeviceType.TouchScreen, true, 0, CommunicatorHelper.ToTouchCoordinates(_game, offsetFromCenter), timeOfDay);
                var touchUp = new Touch(TouchDeviceType.TouchScreen, true, 0, CommunicatorHelper.ToTouchCoordinates(_game, offsetFromCenter), timeOfDay + 300);

                // Records whether the up event arrived for this control itself rather than some
                // other widget.
                Action<WidgetNode, AbstractTouchEvent> onTouch = (o, tUp) =>
                {
                    if (tUp is UpEvent)
                    {
                        pushed = o == control;
                        tUp.Accept();
                    }
                };

                // Only a control that is both invisible and inactive is refused, and this returns
                // before any touch is sent or handler attached.
                if (control.Visible == false && control.Active == false)
                {
                    return false;
                }

                if (pushControlCommand.CheckPushed)
                {
                    control.TouchEvent += onTouch;
                }

                try
                {
                    _game.Platform.TouchPanel.DoDown(touchDown);

                    // Yields for 300 ms so the game sees a held touch between down and up.
                    await Task.Delay(300);

                    _game.Platform.TouchPanel.DoUp(touchDown, touchUp);
                }
                finally
                {
                    // Detached in finally, so a failure while touching still leaves no handler on
                    // the control.
                    if (pushControlCommand.CheckPushed)
                    {
                        control.TouchEvent -= onTouch;
                    }
                }
            }

            // Without CheckPushed this is true even when no control was found; with it, it is true
            // only if the up event came to the control.
            return !pushControlCommand.CheckPushed || pushed;
        }

        [CommandHandler(typeof(SimulateEventCommand))]
        protected Task<object> HandleCommand(SimulateEventCommand simulateEventCommand)
        {
            var elem = CommunicatorHelper.GetObject(_game, simulateEventCommand.NodeSelector);
            // Only a ControlNode receives the event; anything else, including no match, is still
            // acknowledged.
            if (elem is ControlNode control)
            {
                control.SendEvent(simulateEventCommand.Event);
            }

            return Task.FromResult<object>(new AckResponse());
        }

        /// <summary>
        /// Loads the scene from the command's zip (a folder holding a binary package) and adds it
        /// Times times under the selected container; the injection is kept so that it can be
        /// repeated or cancelled later.
        /// </summary>
        [CommandHandler(typeof(InjectScenePartCommand))]
        protected async Task<object> HandleCommand(InjectScenePartCommand cmd)
        {
            // Fails early, before reading the zip, when the selector doesn't resolve to a
            // container.
            if (!(CommunicatorHelper.GetObject(_game, cmd.Selector) is ContainerNode parent))
            {
                return new AckResponse(-1, "No such container");
            }

            var response = new InjectResponse();
            // The zip holds a scene's folder as the app's content does: its binary package, which the scene is read from.
            var zip = new ZipStorage(new Evtero.Zip.ZipArchive(new ByteArrayStreamSource(cmd.ZipData)), string.Empty);
            // The first entry ending in .bip, in any letter case, is the package; First throws if
            // the zip has none.
            var package = zip.GetEntries().Select(e => e.Path).First(p => p.EndsWith(".bip", StringComparison.OrdinalIgnoreCase));
            // One content manager per injection, kept in the record so later re-injections load
            // from the same package.
            var contentManager = new PackageContentManager(_game, Evtero.Utils.PackageStorageExtension.CreateBinaryPackage(zip, package, true));
            var scenes = new List<AbstractNode>();
            // Each pass builds a fresh instance; a Times of zero adds nothing but still records
            // the injection.
            for (var i = 0; i < cmd.Times; i++)
            {
                // Loading, building and initializing run on the thread pool. Iterations are
                // awaited one at a time, so the timing sums are never updated concurrently.
                var scene = await Task.Run(() =>
                {
                    var watch = Stopwatch.StartNew();
                    var resource = contentManager.Load<SceneV3Resource>(cmd.SceneName);
                    // Times accumulate over all iterations, so the response reports totals.
                    response.LoadTime += watch.ElapsedMilliseconds;

                    watch.Restart();
                    var elem = new SceneBuilder(_game, contentManager).BuildScene<AbstractNode>(resource);
                    response.BuildTime += watch.ElapsedMilliseconds;

                    watch.Restart();
                    elem.Initialize();
                    response.InitTime += watch.ElapsedMilliseconds;
                    return elem;
                });
                parent.AddChild(scene);
                scenes.Add(scene);
            }

            _injections.Add(new InjectionState(cmd.Entity, contentManager, scenes, parent, cmd.SceneName));
            return response;
        }

        /// <summary>
        /// The injected zip, held in memory.
        /// </summary>
        private sealed class ByteArrayStreamSource : Evtero.Utils.IStreamSource
        {
            private readonly byte[] _data;

            public ByteArrayStreamSource(byte[] data)
            {
                _data = data;
            }

            /// <summary>
            /// Each call returns a new read-only stream at position 0 over the same array, so the
            /// zip can be reopened any number of times.
            /// </summary>
            public Stream OpenStream() => new MemoryStream(_data, false);

            /// <summary>
            /// Nothing to release; the array stays with the command.
            /// </summary>
            public void Dispose()
            {
            }
        }

        [CommandHandler(typeof(InjectionOperationCommand))]
        protected async Task<object> HandleCommand(InjectionOperationCommand cmd)
        {
            // First injection with a matching entity id. An unknown id or a collected parent makes
            // this a no-op that is still acknowledged.
            var injection = _injections.FirstOrDefault(i => i.Entity.Id == cmd.Id);
            if (injection != null && injection.Parent.TryGetTarget(out var parent))
            {
                switch (cmd.Operation)
                {
                    case InjectionOperation.Inject:
                        // Rebuilds every slot from the stored package. For example, an injection
                        // made with Times 3 gets three new instances, each replacing the one in
                        // its slot if that one is still alive.
                        for (var sceneId = 0; sceneId < injection.Scenes.Length; sceneId++)
                        {
                            var sceneRef = injection.Scenes[sceneId];
                            var scene = await Task.Run(() =>
                            {
                                var resource = injection.ContentManager.Load<SceneV3Resource>(injection.SceneName);
                                var elem = new SceneBuilder(_game, injection.ContentManager).BuildScene<AbstractNode>(resource);
                                elem.Initialize();
                                return elem;
                            });
                            // A collected instance is skipped, and the new one is still added.
                            if (sceneRef.TryGetTarget(out var existingScene))
                            {
                                parent.RemoveChild(existingScene);
                            }
                            parent.AddChild(scene);
                            injection.Scenes[sceneId] = new WeakReference<AbstractNode>(scene);
                        }
                        break;
                    case InjectionOperation.Eject:
                        // Removes the still-alive instances but keeps the record and its weak
                        // references, so a later Inject can add rebuilt instances back.
                        foreach (var sceneRef in injection.Scenes)
                        {
                            if (sceneRef.TryGetTarget(out var elem))
                            {
                                parent.RemoveChild(elem);
                            }
                        }
                        break;
                }
            }

            return new AckResponse();
        }

        [CommandHandler(typeof(ResetObjectCommand))]
        protected Task<object> HandleCommand(ResetObjectCommand cmd)
        {
            if (CommunicatorHelper.GetObject(_game, cmd.Selector) is AbstractNode abstractNode)
            {
                // Deinitialize runs first, then Initialize again; objects that aren't nodes are
                // ignored but still acknowledged.
                abstractNode.Deinitialize();
                abstractNode.Initialize();
            }

            return TaskFromAckResponse();
        }

        [CommandHandler(typeof(ChangeCoordinateSystemCommand))]
        protected Task<object> HandleCommand(ChangeCoordinateSystemCommand cmd)
        {
            // Replaces the default projection with an orthographic one spanning the command's
            // rectangle.
            _game.RenderSupport.DefaultProjectionState = new ProjectionState(ProjectionDescription.Orthogonal(cmd.Rectangle.X, cmd.Rectangle.Y, cmd.Rectangle.Width, cmd.Rectangle.Height));

            return Task.FromResult<object>(new AckResponse());
        }

        [CommandHandler(typeof(RemoveScenePartCommand))]
        protected Task<object> HandleCommand(RemoveScenePartCommand cmd)
        {
            if (CommunicatorHelper.GetObject(_game, cmd.Selector) is ContainerNode containerNode)
            {
                // WithSelf removes the container from its parent, which must be a ContainerNode;
                // otherwise it falls through to the error response.
                if (cmd.WithSelf)
                {
                    if (containerNode.Parent is ContainerNode parentContainerNode)
                    {
                        parentContainerNode.RemoveChild(containerNode);
                        return TaskFromAckResponse();
                    }
                }
                else
                {
                    // Otherwise the container stays and only its children are removed.
                    containerNode.RemoveAllChildren();
                    return TaskFromAckResponse();
                }
            }

            // Reached for a non-container match, a missing match, or a parent that isn't a
            // container; this answer uses code 1.
            return TaskFromAckResponse(1, "Error");
        }

        [CommandHandler(typeof(SendStateMachineEventCommand))]
        protected Task<object> HandleCommand(SendStateMachineEventCommand cmd)
        {
            var component = CommunicatorHelper.GetObject(_game, cmd.Selector);
            // Looks up a single-string method named SendSMEvent in the component's reflected
            // method map; components without it get an error response.
            var m = component.GetMethodMap().GetMethodHolder<string>("SendSMEvent");
            if (m == null)
            {
                return TaskFromAckResponse(-1, "The found compoment does not support state");
            }

            m.Invoke(component, new object[] { cmd.EventName });
            return TaskFromAckResponse();
        }

        [CommandHandler(typeof(GetObjectCommand))]
        protected Task<object> HandleCommand(GetObjectCommand cmd)
        {
            var component = CommunicatorHelper.GetObject(_game, cmd.Selector);
            if (component == null)
            {
                // A missing object is answered with null rather than an error response.
                return Task.FromResult<object>(null);
            }

            // State decides which details ParseElement fills in for the object.
            var node = CommunicatorHelper.ParseElement(component, CommunicatorHelper.GetPath(component), cmd.State);
            return Task.FromResult<object>(node);
        }

        [CommandHandler(typeof(GetMultipleObjectsCommand))]
        protected Task<object> HandleCommand(GetMultipleObjectsCommand cmd)
        {
            var components = CommunicatorHelper.GetObjects(_game, cmd.Selector).ToArray();
            // At most MaxObjects results: five matches with MaxObjects 3 give three nodes.
            var length = Math.Min(cmd.MaxObjects, components.Length);
            var nodes = new SceneNode[length];

            // With no state requested, the array keeps its length but every entry stays null, so
            // only the count is reported.
            if (cmd.State == ObjectState.None)
            {
                return Task.FromResult<object>(nodes);
            }

            for (var i = 0; i < length; i++)
            {
                nodes[i] = CommunicatorHelper.ParseElement(components[i], CommunicatorHelper.GetPath(components[i]), cmd.State);
            }

            return Task.FromResult<object>(nodes);
        }

        [CommandHandler(typeof(SelectObjectCommand))]
        protected Task<object> HandleCommand(SelectObjectCommand cmd)
        {
            if (cmd.Selector != null)
            {
                var target = CommunicatorHelper.GetObject(_game, cmd.Selector);
                if (target != null)
                {
                    // Only nodes get a state-machine recorder; any other object is still made the
                    // debug target.
                    if (target is AbstractNode so)
                    {
                        StateListenerManager.StartListening(so);
                    }

                    // The debug overlay then draws this object's touch area and bounds; the flags
                    // are set to true, not toggled.
                    DebugOptions.TargetObject = target;
                    DebugOptions.DrawTouchArea = true;
                    DebugOptions.DrawBounds = true;
                }
            }

            return TaskFromAckResponse();
        }

        [CommandHandler(typeof(ChangeObjectPropertyCommand))]
        protected Task<object> HandleCommand(ChangeObjectPropertyCommand cmd)
        {
            var referenced = CommunicatorHelper.GetObject(_game, cmd.Selector);
            if (referenced != null)
            {
                // Resolves the named property through the reflected property map and sets the
                // value after converting it with ConvertToEvteroType.
                referenced.GetPropertyMap().GetPropertyHolder(cmd.PropertyName)
                    .SetObject((IReflectComponent)referenced, CommunicatorHelper.ConvertToEvteroType(cmd.Value));
                return TaskFromAckResponse();
            }

            return TaskFromAckResponse(-1, "No such object");
        }

        [CommandHandler(typeof(GetSceneHierarchyCommand))]
        protected Task<object> HandleCommand(GetSceneHierarchyCommand cmd)
        {
            // A synthetic root with an empty path; each top-level child gets the path of its index
            // below it.
            var root = new SceneNode { Path = new NodePath(), Properties = new Dictionary<string, object>(), Type = typeof(Game).Name, Children = new List<SceneNode>() };
            for (var i = 0; i < _game.Children.Count; i++)
            {
                var child = _game.Children[i];
                root.Children.Add(CommunicatorHelper.ParseElement(child, root.Path.WithStep(i), ObjectState.Hierarchy));
            }

            // An injection is listed only if all its instances are still reachable through their
            // weak references. One with no instances always passes, and an ejected one stays
            // listed until its instances are collected.
            var injections = _injections.Where(t => t.Scenes.All(s => s.TryGetTarget(out _))).Select(i => i.Entity).ToArray();

            return Task.FromResult<object>(new SceneHierarchy { Root = root, Injections = injections });
        }
    }
}
