using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Actions;
using Evtero.Ext.Exceptions;
using Evtero.Scene.Components;

namespace ReelsEngine.V2ToV3Migration
{
    /// <summary>
    /// Extension methods that let callers treat V2 scene objects, V3 nodes and the two adapter
    /// types alike. Each method tests types in a fixed order, and that order matters: an adapter is
    /// also a SceneObject or an AbstractNode, so its case has to come before the base-type case or
    /// the wrapped side would never be reached.
    /// </summary>
    public static class GameComponentExtensions
    {

        /// <summary>
        /// This class is needed as some code expects type of V2.SceneObject when calling
        /// method GetChildren(), but SlotsScene is actually not.
        /// </summary>
        public class SlotsScene : SceneObject
        {
            /// <summary>
            /// The game is passed straight to the SceneObject base. The type exists so that a scene
            /// can be matched by "is SlotsScene" in the search methods below.
            /// </summary>
            public SlotsScene(Game game) : base(game)
            {
            }
        }


        /// <summary>
        /// Gets whether the component is touchable (V2.SceneObject.IstTouchable or V3.Widgets.WidgetNode.Disabled).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Is touchable.</returns>
        public static bool GetIsTouchable(this GameComponent gameComponent)
        {
            // V2 objects expose touchability directly. V3 widgets expose it inverted, as Disabled.
            if (gameComponent is SceneObject) {
                return ((SceneObject)gameComponent).IsTouchable ;
            }
 
            // Only WidgetNode has Disabled, so a plain V3 node that is not a widget falls through
            // to the exception.
            if (gameComponent is WidgetNode)
            {
                return !((WidgetNode) gameComponent).Disabled;
            }
            // A null component also lands here, because "is" is false for null.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetIsTouchable'");
        }
    

        /// <summary>
        /// Sets the state of the button to down (V2.SceneObject.Down) and checked (V3.Widgets.WidgetNode.Checked).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="isDown">Is button have to be in "down" state.</param>
        public static void SetDown(this GameComponent gameComponent, bool isDown)
        {
            // V2 buttons keep a Down flag. V3 button nodes map the same idea onto Checked.
            if (gameComponent is AbstractButton)
            {
                ((AbstractButton) gameComponent).Down = isDown;
                return;
            }

            if (gameComponent is AbstractButtonNode)
            {
                ((AbstractButtonNode)gameComponent).Checked = isDown;
                return;
            }
            // Components that are neither kind of button throw rather than being ignored.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetDown'");
        }

        /// <summary>
        /// Does a click on the button.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        public static void DoClick(this GameComponent gameComponent)
        {
            // V2 and V3 buttons have separate DoClick methods with no shared base here, so each
            // one needs its own cast.
            if (gameComponent is AbstractButton)
            {
                ((AbstractButton) gameComponent).DoClick();
                return;
            }

            if (gameComponent is AbstractButtonNode)
            {
                ((AbstractButtonNode) gameComponent).DoClick();
                return;
            }
            // The message names 'SetDown' even though this is DoClick, so this method cannot be
            // told apart from SetDown by the message text alone.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetDown'");
        }

        /// <summary>
        /// Finds all game components in the "scene tree" by identifier.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="id">Id of the component.</param>
        /// <returns>List of components with provided id.</returns>
        public static List<T> FindAllById<T>(this GameComponent gameComponent, string id) where T : class
        {
            // Adapters found anywhere below the start are searched first, so the wrapped side of
            // each adapter is also covered. The first adapter that returns a non-empty list wins,
            // and the remaining ones are not merged in.
            foreach (SceneObject2Node node in gameComponent.FindByType<SceneObject2Node>())
            {
                 // This calls the private helper, not the public method, so searching one adapter
                 // does not start another adapter scan from inside it.
                 List<T> list = node.FindAllByIdInternal<T>(id);
            
                if (!list.IsNullOrEmpty())
                {
                    return list;
                }
            }

            // SceneObject2Node adapters are always tried before Node2SceneObject ones. If both
            // kinds hold a match, the SceneObject2Node result is the one returned.
            foreach (Node2SceneObject node in gameComponent.FindByType<Node2SceneObject>())
            {
                List<T> list = node.FindAllByIdInternal<T>(id);

                if (!list.IsNullOrEmpty())
                {
                    return list;
                }
            }

            // With no adapter hits, the search falls back to the component's own tree. If nothing
            // matches there, this may return an empty list or null, depending on the underlying
            // FindAllById.
            return gameComponent.FindAllByIdInternal<T>(id);
        }


        /// <summary>
        /// Dispatches to the search for the concrete type. Adapter types are checked before their
        /// base types so that both sides of an adapter get searched.
        /// </summary>
        private static List<T> FindAllByIdInternal<T>(this GameComponent gameComponent, string id) where T : class
        {
            // Small hack for SlotsScene - it can have SceneObject.Id != null.
            // Some code expect exception for finding something by id in SlotsScene.
            if (gameComponent is SlotsScene)
            {
                // Each child of the scene is searched through the public FindAllById, so each
                // child gets its own adapter scan. If no child matches, execution falls through to
                // the SceneObject branch below.
                foreach (GameComponent child in gameComponent.GetChildren())
                {
                    // This recursion cannot loop back to this scene. Children are searched
                    // downward only.
                    List<T> list = child.FindAllById<T>(id);

                    if (!list.IsNullOrEmpty())
                    {
                        return list;
                    }
                }
            }

            // Must come before the SceneObject check, since SceneObject2Node is matched as a
            // SceneObject here. Without this order the wrapped Node would never be searched.
            if (gameComponent is SceneObject2Node) {
                var list = ((SceneObject2Node) gameComponent).FindAllById<T>(id);

                if (list.IsNullOrEmpty()) {
                    // The V2 side is tried first, and the wrapped V3 node is searched only when
                    // that finds nothing, so the two results are never combined.
                    list = ((SceneObject2Node) gameComponent).Node.FindAllById<T>(id);

                    
                }
                return list;
            }
            // Plain V2 objects search only their own tree.
            if (gameComponent is SceneObject) {
                return ((SceneObject) gameComponent).FindAllById<T>(id);
            }

            // Must come before the AbstractNode check, since Node2SceneObject is an AbstractNode.
            // The V3 side is searched first, then the wrapped SceneObject.
            if (gameComponent is Node2SceneObject) {
                var list = ((Node2SceneObject) gameComponent).FindAllById<T>(id);

                if (list.IsNullOrEmpty()) {
                    list = ((Node2SceneObject) gameComponent).SceneObject.FindAllById<T>(id);
                }

                return list;
            }
            // Plain V3 nodes search only their own tree.
            if (gameComponent is AbstractNode) {
                return ((AbstractNode) gameComponent).FindAllById<T>(id);
            }
            // Reached when the component is null or of an unsupported type. The message says which
            // of the two it was.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'FindAllById<T>' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Finds a game component in the "scene tree" by identifier.
        /// </summary>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="id">Id of the component.</param>
        /// <returns>Game component with provided id.</returns>
        public static GameComponent FindById(this GameComponent gameComponent, string id)
        {
            // This is the same as FindById<GameComponent>, so any matching component is returned
            // whatever its concrete type.
            return gameComponent.FindById<GameComponent>(id);
        }
    

        /// <summary>
        /// Event filters (V2.SceneObject.EventFilters or V3.ControlNode.EventFilters).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Event filters.</returns>
        public static EventFiltersCollection GetEventFilters(this GameComponent gameComponent)
        {
            // V2 objects keep their filters on the SceneObject. V3 keeps them on ContainerNode, so
            // V3 nodes that are not containers throw.
            if (gameComponent is SceneObject)
            {
                // The list is returned as is, not as a copy. Adding to it changes the component's
                // own filters.
                return ((SceneObject) gameComponent).EventFilters;
            }
            if (gameComponent is ContainerNode)
            {
                return ((ContainerNode)gameComponent).EventFilters;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetEventFilters' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Posts the state machine event asynchronously.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="msg">The message.</param>
        public static Task PostStateMachineEventAsync(this GameComponent gameComponent, string msg)
        {
            // Both paths hand off to library helpers and return their task without awaiting it, so
            // any fault surfaces through the returned task.
            if (gameComponent is SceneObject)
            {
                // SceneObject is checked first, so an adapter that derives from SceneObject goes
                // through the V2 helper.
                return SceneObjectExtensions.PostStateMachineEventAsync((SceneObject) gameComponent, msg);
            }
            if (gameComponent is AbstractNode)
            {
                return NodeExtensions.PostStateMachineEventAsync((AbstractNode) gameComponent, msg);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'PostStateMachineEventAsync' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Finds a game component with specified type in the "scene tree" by id .
        /// </summary>
        /// <typeparam name="T">The type of theGameComponent which conforms with GameComponent base class.</typeparam>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="id">Id of the component.</param>
        /// <returns>Game component with provided id.</returns>
        public static T FindById<T>(this GameComponent gameComponent, string id) where T : GameComponent
        {
            // Follows the same search order as FindAllById. Adapters below the start are tried
            // first, the SceneObject2Node kind before the Node2SceneObject kind, and the first
            // non-null result wins.
            foreach (SceneObject2Node node in gameComponent.FindByType<SceneObject2Node>())
            {
                T component = node.FindByIdInternal<T>(id);

                if (component != null)
                {
                    return component;
                }
            }

            // Only reached when no SceneObject2Node adapter found the id.
            foreach (Node2SceneObject node in gameComponent.FindByType<Node2SceneObject>())
            {
                T component = node.FindByIdInternal<T>(id);

                if (component != null)
                {
                    return component;
                }
            }
            // No adapter matched, so the component's own tree is searched. The result is null when
            // nothing matches, unless the underlying FindById throws.
            return gameComponent.FindByIdInternal<T>(id);
        }
    

        /// <summary>
        /// Dispatches to the single-result search for the concrete type. The adapter checks come
        /// before the base-type checks, for the same reason as in FindAllByIdInternal.
        /// </summary>
        private static T FindByIdInternal<T>(this GameComponent gameComponent, string id) where T : GameComponent
        {
            // Small hack for SlotsScene - it can have SceneObject.Id != null.
            // Some code expect exception for finding something by id in SlotsScene.
            if (gameComponent is SlotsScene)
            {
                // Each child goes through the public FindById, so every child gets its own adapter
                // scan. When no child matches, execution continues into the SceneObject branch.
                foreach (GameComponent child in gameComponent.GetChildren())
                {
                    var component = child.FindById<T>(id);

                    if (component != null)
                    {
                        return component;
                    }
                }
            }

            // Must come before the SceneObject check. Otherwise an adapter would only search its
            // V2 side.
            if (gameComponent is SceneObject2Node)
            {
                var component = ((SceneObject2Node)gameComponent).FindById<T>(id);
    
                // The wrapped node is searched only when the V2 side finds nothing.
                if (component == null) {
                    component = ((SceneObject2Node)gameComponent).Node.FindById<T>(id);

                }
                return component;
            }
            // Also reached for a SlotsScene whose children held no match, so that the scene's own
            // FindById behaviour applies.
            if (gameComponent is SceneObject)
            {
                return ((SceneObject)gameComponent).FindById<T>(id);
            }

            // Must come before the AbstractNode check. The V3 side is searched first, then the
            // wrapped SceneObject.
            if (gameComponent is Node2SceneObject)
            {
                var component = ((Node2SceneObject) gameComponent).FindById<T>(id);

                if (component == null)
                {
                    component = ((Node2SceneObject)gameComponent).SceneObject.FindById<T>(id);
                }

                return component;
            }
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode)gameComponent).FindById<T>(id);
            }
            // Thrown for null or for a type outside both hierarchies.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'FindById<T>' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Finds all game components with specified type in the "scene tree".
        /// </summary>
        /// <typeparam name="T">The type of theGameComponent which conforms with GameComponent base class.</typeparam>
        /// <param name="gameComponent">Game component.</param>
        /// <returns>Game components with provided type.</returns>
        public static List<T> FindByType<T>(this GameComponent gameComponent) where T : GameComponent
        {
            // Must come before the SceneObject check. If the V2 side has no components of type T,
            // the wrapped V3 node's result is returned instead of the empty list.
            if (gameComponent is SceneObject2Node)
            {
                var components = ((SceneObject) gameComponent).FindByType<T>();

                // The Count check assumes the underlying FindByType never returns null. A null
                // list would throw here instead of falling back.
                if (components.Count <= 0)
                {
                    return ((SceneObject2Node) gameComponent).Node.FindByType<T>();
                }
                return components;
            }

            // This type search is used by FindById and FindAllById to locate adapters.
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).FindByType<T>();
            }

            // Mirror of the SceneObject2Node case: the V3 side is searched first, then the wrapped
            // SceneObject when the V3 side is empty.
            if (gameComponent is Node2SceneObject)
            {
                var components = ((AbstractNode) gameComponent).FindByType<T>();

                if (components.Count <= 0)
                {
                    return ((Node2SceneObject) gameComponent).SceneObject.FindByType<T>();
                }
                return components;
            }
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode) gameComponent).FindByType<T>();
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'FindByType<T>' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Adds the action.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void AddAction(this GameComponent gameComponent, string key, AbstractIntervalAction value)
        {
            // V2 objects keep interval actions in their own Actions dictionary. An existing key is
            // left untouched rather than replaced, which avoids a duplicate-key exception from
            // Add.
            if (gameComponent is SceneObject && !(((SceneObject) gameComponent).Actions.ContainsKey(key))) {
                ((SceneObject) gameComponent).Actions.Add(key, value);
            }
            // Always continues into the AbstractAction overload as well, so a component that is
            // both a SceneObject and an IControlComponentHolder gets the action stored in both
            // places.
            gameComponent.AddAction(key, (AbstractAction) value);
        }
    

        /// <summary>
        /// Adds the action.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void AddAction(this GameComponent gameComponent, string key, AbstractAction value)
        {
            // Only IControlComponentHolder components take the action. For any other type,
            // including null, the call silently does nothing. A duplicate key keeps the first
            // value.
            if (gameComponent is IControlComponentHolder && !(((IControlComponentHolder) gameComponent).ActionsCollection.ContainsKey(key)))
            {
                ((IControlComponentHolder) gameComponent).ActionsCollection.Add(key, value);
            }
        }
    

        /// <summary>
        /// Removes the action (V2.SceneObject.Actions and V3.ControlNode.Actions).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="key">The key.</param>
        public static void RemoveAction(this GameComponent gameComponent, string key)
        {
            // Each branch removes the key only when it is present. A missing key on a supported
            // type is a no-op, not an error.
            if (gameComponent is SceneObject && ((SceneObject) gameComponent).Actions.ContainsKey(key))
            {
                ((SceneObject) gameComponent).Actions.Remove(key);
                return;
            }

            // ControlNode is the V3 type that holds actions, so other V3 nodes fall through to the
            // exception.
            if (gameComponent is ControlNode && ((ControlNode)gameComponent).Actions.ContainsKey(key))
            {
                ((ControlNode)gameComponent).Actions.Remove(key);
                return;
            }
            // This check is needed because the earlier branches also fail when the key is simply
            // absent. Without it, a supported component with a missing key would throw.
            if (!(gameComponent is SceneObject) && !(gameComponent is ControlNode))
            {
                throw new ArgumentException($"Can not cast.{ gameComponent } in 'RemoveAction' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Sets the touchable area (V2.SceneObject.TouchableArea or V3.Widgets.WidgetNode.TouchableArea).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="rectangle">The rectangle.</param>
        public static void SetTouchableArea(this GameComponent gameComponent, Rectangle rectangle)
        {
            // Type patterns in a switch never match null, so null always reaches the default case
            // and throws.
            switch (gameComponent)
            {
                case SceneObject @object:
                    // On the V2 side, the touchable area is set on any SceneObject, not only on
                    // buttons.
                    @object.TouchableArea = rectangle;
                    break;
                // V3 keeps the touchable area only on WidgetNode. Other nodes throw.
                case WidgetNode node:
                    node.TouchableArea = rectangle;
                    break;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetTouchableArea' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Gets the touchable area (V2.SceneObject.TouchableArea or V3.Widgets.WidgetNode.TouchableArea).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Touchable area.</returns>
        public static Rectangle GetTouchableArea(this GameComponent gameComponent)
        {
            // Same type split as SetTouchableArea, so setting and getting accept exactly the same
            // components.
            switch (gameComponent)
            {
                case SceneObject @object:
                    return @object.TouchableArea;
                case WidgetNode node:
                    return node.TouchableArea;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetTouchableArea' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Sets the sizeof the game component.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="value">Size.</param>
        public static void SetSize(this GameComponent gameComponent, Size value)
        {
            // Only width and height are written, so the component's position is left unchanged.
            switch (gameComponent)
            {
                case SceneObject @object:
                    // This writes through BoundingRect in place. That works only if BoundingRect
                    // is a reference or a field that can be modified; writing to a copy would
                    // leave the object unchanged.
                    @object.BoundingRect.Width = value.Width;
                    @object.BoundingRect.Height = value.Height;
                    break;
                // Any V3 node can be sized here, unlike the touch methods, which require a
                // WidgetNode.
                case AbstractNode node:
                    node.BoundingRect.Width = value.Width;
                    node.BoundingRect.Height = value.Height;
                    break;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetSize' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Gets the sizeof the game component.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Size.</returns>
        public static Size GetSize(this GameComponent gameComponent)
        {
            // The case order matches SetSize, so size reads and writes stay consistent for each
            // type.
            switch (gameComponent)
            {
                case SceneObject @object:
                    return @object.BoundingRect.Size();
                case AbstractNode node:
                    return node.BoundingRect.Size();
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetSize' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Gets the action (V2.SceneObject.Actions and V3.ControlNode.Actions.ActionsCollection).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Actions.</returns>
        public static IReadOnlyDictionary<string, AbstractIntervalAction> GetActions(this GameComponent gameComponent)
        {
            // The null-conditional also covers a ControlNode whose Actions is null. That case
            // throws below instead of returning an empty map.
            var actions = (gameComponent as SceneObject)?.Actions ?? (gameComponent as ControlNode)?.Actions;
            if (actions != null)
            {
                // Both versions store actions as the more general AbstractAction type, so a new
                // dictionary is built for the interval-typed view. The result is a snapshot and will
                // not reflect later changes.
                var res = new Dictionary<string, AbstractIntervalAction>();

                foreach (var action in actions)
                {
                    // This is a hard cast. A stored action that is not an AbstractIntervalAction
                    // throws InvalidCastException here.
                    res.Add(action.Key, (AbstractIntervalAction) action.Value);
                }

                return res;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetActions' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Does a BFS (Breadth First Search) on the game components "scene tree" by identifier.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="id">Id of the game component.</param>
        /// <returns>Game component with provided id.</returns>
        public static GameComponent BfSearch(this GameComponent gameComponent, string id)
        {
            // Same as BfSearch<GameComponent>, so it returns the first component with the id in
            // breadth-first order.
            return gameComponent.BfSearch<GameComponent>(id);
        }
    

        /// <summary>
        /// Does a BFS (Breadth First Search) on the game components "scene tree" by identifier.
        /// </summary>
        /// <typeparam name="T">Game componenttype.</typeparam>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="id">Id of the game component.</param>
        /// <returns>Game component with provided id.</returns>
        public static T BfSearch<T>(this GameComponent gameComponent, string id) where T : GameComponent
        {
            // Small hack for SlotsScene - it can have SceneObject.Id != null.
            // Some code expect exception for finding component by type in SlotsScene.
            if (gameComponent is SlotsScene)
            {
                // The breadth-first order is kept only within each child. Children of the scene
                // are searched one after another, so a deep match under an earlier child wins over
                // a shallow match under a later child.
                foreach (GameComponent child in gameComponent.GetChildren())
                {
                    var component = child.BfSearch<T>(id);

                    if (component != null)
                    {
                        return component;
                    }
                }
            }

            // Must come before the SceneObject check. The wrapped node is searched only when the
            // V2 side finds nothing.
            if (gameComponent is SceneObject2Node) {
                
                T component = ((SceneObject2Node)gameComponent).BfSearch<T>(id);

                if (component == null) {
                    component = ((SceneObject2Node)gameComponent).Node.BfSearch<T>(id);

                }

                return component;
            }
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).BfSearch<T>(id);
            }

            // The V3 side is searched first, then the wrapped SceneObject.
            if (gameComponent is Node2SceneObject) {
                // The cast to AbstractNode calls the node's own BfSearch, not this extension, so
                // the search does not recurse back into this method.
                var component = ((AbstractNode) gameComponent).BfSearch<T>(id);

                if (component == null) {
                    component = ((Node2SceneObject)gameComponent).SceneObject.BfSearch<T>(id);

                }

                return component;
            }
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode) gameComponent).BfSearch<T>(id);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'BfSearch<T>' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Gets children in the game components "scene tree".
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Children.</returns>
        public static IReadOnlyList<GameComponent> GetChildren(this GameComponent gameComponent)
        {
            // Type patterns never match null, so null reaches the default case and throws.
            switch (gameComponent)
            {
                case SceneObject @object:
                    // The list is returned as the component holds it. Adding or removing children
                    // while looping over it can invalidate the loop.
                    return @object.Children;
                case AbstractNode node:
                    return node.Children;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetChildren' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Gets the state machine (V2.SceneObject.StateMachine or V3.ControlNode.StateMachine).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>StateMachine.</returns>
        public static BaseState GetStateMachine(this GameComponent gameComponent)
        {
            // The adapter hands back the wrapped V3 node's state machine, not its own V2 one. The
            // check has to come before the SceneObject case.
            if (gameComponent is SceneObject2Node) {
                return ((SceneObject2Node) gameComponent).Node.GetStateMachine();
            }
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).StateMachine;
            }
            if (gameComponent is ControlNode)
            {
                return ((ControlNode) gameComponent).StateMachine;
            }
            // Unsupported types and null return null rather than throwing. GetAnimation depends on
            // this, but GetActiveStateId and PostStateMachineEventAndWait will throw a
            // NullReferenceException instead.
            return null;
        }
    

        /// <summary>
        /// Sets whether to block events (BlockEvents).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="isBlockEvents">if set to <c>true</c> [is block events].</param>
        public static void SetBlockEvents(this GameComponent gameComponent, bool isBlockEvents)
        {
            // Any V2 object or V3 node can block events. There is no widget-only restriction here.
            switch (gameComponent)
            {
                case SceneObject @object:
                    @object.BlockEvents = isBlockEvents;
                    break;
                case AbstractNode node:
                    node.BlockEvents = isBlockEvents;
                    break;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetBlockEvents' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Sets whether game component is touchable (V2.SceneObject.IsTouchable or V3.Widgets.WidgetNode.Disabled).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="isTouch">Is touchable.</param>
        public static void SetIsTouchable(this GameComponent gameComponent, bool isTouch)
        {
            // Same mapping as GetIsTouchable: V2 writes IsTouchable directly, and V3 writes the
            // inverse to Disabled.
            switch (gameComponent)
            {
                case SceneObject @object:
                    @object.IsTouchable = isTouch;
                    break;
                case WidgetNode node:
                    node.Disabled = !isTouch;
                    break;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetIsTouchable' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Removes all children (V2.SceneObject.RemoveAllChildren / V3.ContainerNode.RemoveAllChildren).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="mode">The remove mode.</param>
        public static void RemoveAllChildren(this GameComponent gameComponent, ComponentRemoveMode mode = ComponentRemoveMode.RemoveAndDispose)
        {
            // The default mode removes and disposes the children. Pass Remove to keep the children
            // usable after detaching them.
            switch (gameComponent)
            {
                case SceneObject @object:
                    @object.RemoveAllChildren(mode);
                    break;
                case ContainerNode node:
                    node.RemoveAllChildren(mode);
                    break;
                default:
                    throw new ArgumentException($"Can not cast.{ gameComponent } in 'RemoveAllChildren' { (gameComponent == null ? " Component is null" : string.Empty) }");
            }
        }
    

        /// <summary>
        /// Removes child (V2.SceneObject.RemoveChild / V3.ContainerNode.RemoveChild).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="child">The child.</param>
        /// <param name="mode">The remove mode.</param>
        public static void RemoveChild(this GameComponent gameComponent, GameComponent child, ComponentRemoveMode mode = ComponentRemoveMode.RemoveAndDispose)
        {
            // A null child is a no-op, but a null parent still throws below.
            if (child == null)
            {
                return;
            }

            var sceneObject = gameComponent as SceneObject;
            var childSceneObject = child as SceneObject;

            // The case where both parent and child are V2.
            if (sceneObject != null && childSceneObject != null)
            {
                sceneObject.RemoveChild(childSceneObject, mode);
                return;
            }

            var node2SceneObject = gameComponent as Node2SceneObject;
            var adapterChild = child as SceneObject;

            // A V2 child under a V3 adapter is attached to the adapter's wrapped SceneObject.
            if (node2SceneObject != null && adapterChild != null)
            {
                node2SceneObject.SceneObject.RemoveChild(adapterChild, mode);
                return;
            }

            var node = gameComponent as ContainerNode;
            var abstractNode = child as AbstractNode;

            // The case where both are V3. A V3 child under a SceneObject2Node fits none of these
            // cases and throws.
            if (node != null && abstractNode != null)
            {
                node.RemoveChild(abstractNode, mode);
                return;
            }

            // A V3 child under a V2 parent is taken out with the adapter that holds it.
            var holder = sceneObject?.Children.OfType<SceneObject2Node>().FirstOrDefault(a => a.Node == abstractNode);
            if (holder != null)
            {
                sceneObject.RemoveChild(holder, mode);
                return;
            }
            // The message names 'AddContent', not RemoveChild.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'AddContent' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Create adapter (V2.SceneObject / V3.AbstractNode).
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <returns>Adapter.</returns>
        /// <exception cref="ArgumentException"></exception>
        public static GameComponent CreateAdapter(this GameComponent source, GameComponent target)
        {
            // When source and target already share a version, the target is returned as is. An
            // adapter is built only when the versions differ.
            if (source is SceneObject a) {
                if (target is SceneObject s) {
                    return s;
                }
                if (target is AbstractNode n) {
                    // Every adapter gets the same fixed Id, so a FindById on that Id matches
                    // whichever adapter is found first.
                    return new SceneObject2Node(a.Game, n) {Id = "CreateAdapter.SceneObject2Node"};
                }
                
            }

            // A source that is neither a SceneObject nor an AbstractNode, or a target that does
            // not match, ends at the exception.
            if (source is AbstractNode an) {
                if (target is AbstractNode n) {
                    return n;
                }
                if (target is SceneObject s) {
                    // The adapter uses the source's Game, not the target's.
                    return new Node2SceneObject(an.Game, s) {Id = "CreateAdapter.Node2SceneObject"};
                }
                
            }
            // The "Component is null" note reflects only the source. A null target just gives the
            // cast message.
            throw new ArgumentException($"Can not cast.{ source } or { target } in 'CreateAdapter' { (source == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Adds child (V2.SceneObject.AddChild / V2ToV3Migration.Node2SceneObject.SceneObject.AddChild / V3.ContainerNode.AddChild).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="child">The child.</param>
        public static void AddChild(this GameComponent gameComponent, GameComponent child)
        {
            // A null parent is silently ignored. That is unlike RemoveChild, which throws for a
            // null parent.
            if (gameComponent == null)
            {
                return;
            }

            var sceneObject = gameComponent as SceneObject;
            var childSceneObject = child as SceneObject;

            // The case where both parent and child are V2.
            if (sceneObject != null && childSceneObject != null)
            {
                sceneObject.AddChild(childSceneObject);
                return;
            }

            var node2SceneObject = gameComponent as Node2SceneObject;
            var adapterChild = child as SceneObject;

            // A V2 child under a V3 adapter goes onto the adapter's wrapped SceneObject.
            if (node2SceneObject != null && adapterChild != null)
            {
                node2SceneObject.SceneObject.AddChild(adapterChild);
                return;
            }

            var node = gameComponent as ContainerNode;
            var abstractNode = child as AbstractNode;

            // The case where both are V3. This must come before the SceneObject2Node check below,
            // but that adapter is not a ContainerNode here, so it still reaches its own case.
            if (node != null && abstractNode != null)
            {
                node.AddChild(abstractNode);
                return;
            }
            
            var adapter = gameComponent as SceneObject2Node;
            var containerChild = child as ContainerNode;

            // A V3 child under a V2 adapter is added only when it is a ContainerNode. Other V3
            // nodes, and a null child that matched nothing above, throw.
            if (adapter != null && containerChild != null)
            {
                adapter.Node.AddChild(containerChild);
                return;
            }

            // A V3 child under a V2 parent goes in through an adapter that holds it.
            if (sceneObject != null && abstractNode != null)
            {
                sceneObject.AddChild(new SceneObject2Node(sceneObject.Game, abstractNode));
                return;
            }

            // A V2 child under a V3 parent (113's multiplier on the footer) goes in through an adapter that holds it.
            if (node != null && childSceneObject != null)
            {
                node.AddChild(new Node2SceneObject(node.Game, childSceneObject));
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'AddChild' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }


        /// <summary>
        /// Changes text (V2.AbstractTextRendererSceneObject.TextRenderer / V3.AbstractTextRendererNode.TextRenderer).
        /// </summary>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="value">Text.</param>
        public static void ChangeText(this GameComponent gameComponent, long value)
        {
            // The number is formatted with comma group separators before display, for example
            // 1234567 becomes "1,234,567".
            gameComponent.ChangeText(value.ToCommaSeparatedString());
        }
    

        /// <summary>
        /// Changes text (V2.AbstractTextRendererSceneObject.TextRenderer / V3.AbstractTextRendererNode.TextRenderer).
        /// </summary>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="value">Text.</param>
        public static void ChangeText(this GameComponent gameComponent, int value)
        {

            // Uses the same comma grouping as the long overload.
            gameComponent.ChangeText(value.ToCommaSeparatedString());
        }
    

        /// <summary>
        /// Changes text (V2.AbstractTextRendererSceneObject.TextRenderer / V3.AbstractTextRendererNode.TextRenderer).
        /// </summary>
        /// <param name="gameComponent">Game component.</param>
        /// <param name="value">Text.</param>
        public static void ChangeText(this GameComponent gameComponent, double value)
        {
            // The formatting of the fractional part is left to ToCommaSeparatedString.
            gameComponent.ChangeText(value.ToCommaSeparatedString());
        }
    

        /// <summary>
        /// Changes text (V2.AbstractTextRendererSceneObject.TextRenderer / V3.AbstractTextRendererNode.TextRenderer).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void ChangeText(this GameComponent gameComponent, string value)
        {
            // SceneObject is checked first, so a Node2SceneObject adapter, being an AbstractNode,
            // goes down the V3 path. A SceneObject2Node goes down the V2 path.
            if (gameComponent is SceneObject)
            {
                TextHelpers.ChangeText((SceneObject) gameComponent, value);
                return;
            }

            if (gameComponent is AbstractNode)
            {
                TextHelpers.ChangeText((AbstractNode) gameComponent, value);
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'ChangeText' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Subscribes for button clicks (V2.Widgets.AbstractButton.Clicked / V3.Widgets.AbstractButtonNode.Clicked).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="clicked">The clicked.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void SubscribeOnClicked(this GameComponent gameComponent, Action clicked)
        {
            // "+=" with the same delegate twice subscribes it twice, and the handler then runs
            // twice per click.
            if (gameComponent is AbstractButton)
            {
                ((AbstractButton) gameComponent).Clicked += clicked;
                return;
            }

            if (gameComponent is AbstractButtonNode)
            {
                ((AbstractButtonNode) gameComponent).Clicked += clicked;
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'SubscribeOnClicked' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Unsubscribes for button clicks (V2.Widgets.AbstractButton.Clicked / V3.Widgets.AbstractButtonNode.Clicked).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="clicked">The clicked.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void UnsubscribeOnClicked(this GameComponent gameComponent, Action clicked)
        {
            // "-=" removes one subscription, and removing a delegate that was never added does
            // nothing.
            if (gameComponent is AbstractButton)
            {
                ((AbstractButton) gameComponent).Clicked -= clicked;
                return;
            }

            if (gameComponent is AbstractButtonNode)
            {
                ((AbstractButtonNode) gameComponent).Clicked -= clicked;
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'UnsubscribeOnClicked' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Frame-update notifier (V2.SceneObject.Game.FramePulse / V3.AbstractNode.FramePulse).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Frame-update notifier.</returns>
        public static IFramePulse GetFramePulse(this GameComponent gameComponent)
        {
            // Must come before the SceneObject check. The pulse comes from the wrapped node's
            // Game.
            if (gameComponent is SceneObject2Node) {
                return ((SceneObject2Node) gameComponent).Node.Game.FramePulse;
            }
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).FramePulse;
            }
            // Must come before the AbstractNode check. The pulse is read from the wrapped
            // SceneObject.
            if (gameComponent is Node2SceneObject) {
                return ((Node2SceneObject) gameComponent).SceneObject.FramePulse;
            }
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode) gameComponent).Game.FramePulse;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetFramePulse' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Sets whether buttons are touchable (V2.SceneObject.IsTouchable / V3.Widgets.WidgetNode.Disabled).
        /// </summary>
        /// <param name="button">The game component (button).</param>
        /// <param name="isTouchable">Is touchable.</param>
        public static void SetButtonsTouchability(this GameComponent button, bool isTouchable)
        {
            // Despite the name, this accepts any SceneObject on the V2 side. On the V3 side it
            // requires a WidgetNode.
            if (button is SceneObject)
            {
                ((SceneObject) button).IsTouchable = isTouchable;
                return;
            }

            if (button is WidgetNode)
            {
                ((WidgetNode)button).Disabled = !isTouchable;
                return;
            }
            throw new ArgumentException($"Can not cast.{ button } in 'SetButtonsTouchability' { (button == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Calculates transform model.
        /// </summary>
        /// <param name="gameComponent">The game component (button).</param>
        /// <returns>Transform model.</returns>
        public static TransformModel CalculateTransformModel(this GameComponent gameComponent)
        {
            // Adapters take the path of their own base type, not the type they wrap.
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).CalculateTransformModel();
            }
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode) gameComponent).CalculateTransformModel();
            }
            
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'CalculateTransformModel' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Checks whether the specified game component is text game component (V2.AbstractTextRendererSceneObject / V3.AbstractTextRendererNode).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>True, if is text game component.</returns>
        public static bool IsTextComponent(this GameComponent gameComponent)
        {
            // Null gives false rather than throwing.
            return gameComponent is AbstractTextRendererSceneObject || gameComponent is AbstractTextRendererNode;
        }
    

        /// <summary>
        /// Gets the name of the text font (V3.BitmapTextNode / V3.BitmapTextNode2 / V2.BitmapTextSceneObject).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Font name.</returns>
        public static string GetTextFontName(this GameComponent gameComponent)
        {
            // BitmapTextNode is tested before BitmapTextNode2. If one derives from the other, the
            // first matching cast is used, and both expose FontName.
            if (gameComponent is BitmapTextNode)
            {
                return ((BitmapTextNode) gameComponent).FontName;
            }
            if (gameComponent is BitmapTextNode2)
            {
                return ((BitmapTextNode2) gameComponent).FontName;
            }
            if (gameComponent is BitmapTextSceneObject)
            {
                return ((BitmapTextSceneObject) gameComponent).FontName;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetTextFontName' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Sets the name of the text font (V3.BitmapTextNode/ V3.BitmapTextNode2 / V2.BitmapTextSceneObject).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="fontName">Name of the font.</param>
        public static void SetTextFontName(this GameComponent gameComponent, string fontName)
        {
            // Same type order as GetTextFontName, so a font name that is set can be read back
            // through the same property.
            if (gameComponent is BitmapTextNode)
            {
                ((BitmapTextNode) gameComponent).FontName = fontName;
                return;
            }
            if (gameComponent is BitmapTextNode2)
            {
                ((BitmapTextNode2) gameComponent).FontName = fontName;
                return;
            }
            if (gameComponent is BitmapTextSceneObject)
            {
                ((BitmapTextSceneObject) gameComponent).FontName = fontName;
                return;
            }
            // The message names 'GetTextFontName' even though this is the setter.
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetTextFontName' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Gets the text's content  manager (V2.BitmapTextSceneObject.ContentManager / V3.BitmapTextNode.ContentManager / V3.BitmapTextNode2.ContentManager).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Content manager.</returns>
        public static IContentManager GetTextContentManager(this GameComponent gameComponent)
        {
            if (gameComponent is BitmapTextNode)
            {
                return ((BitmapTextNode) gameComponent).ContentManager;
            }
            if (gameComponent is BitmapTextNode2)
            {
                return ((BitmapTextNode2) gameComponent).ContentManager;
            }
            if (gameComponent is BitmapTextSceneObject)
            {
                return ((BitmapTextSceneObject) gameComponent).ContentManager;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetTextFontName' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Gets the formatted text line (V2.AbstractTextRendererSceneObject.TextRenderer / V3.AbstractTextRendererNode.TextRenderer).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Text renderer.</returns>
        public static ITextRenderer GetFormattedTextLine(this GameComponent gameComponent)
        {
            if (gameComponent is AbstractTextRendererSceneObject)
            {
                return ((AbstractTextRendererSceneObject) gameComponent).TextRenderer;
            }
            if (gameComponent is AbstractTextRendererNode)
            {
                return ((AbstractTextRendererNode) gameComponent).TextRenderer;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetFormattedTextLine' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Gets the formatted text line (V2.BitmapTextSceneObject.TextLineRenderer / V3.BitmapTextNode.TextLineRenderer).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Text renderer.</returns>
        public static ITextLineRenderer GetTextLineRenderer(this GameComponent gameComponent)
        {
            // BitmapTextNode2 is not handled here, unlike the font and content-manager methods, so
            // it throws.
            if (gameComponent is BitmapTextSceneObject)
            {
                return ((BitmapTextSceneObject) gameComponent).TextLineRenderer;
            }
            if (gameComponent is BitmapTextNode)
            {
                return ((BitmapTextNode) gameComponent).TextLineRenderer;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetFormattedTextLine' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    

        /// <summary>
        /// Starts the action asynchronously (V2.SceneObject.StartActionAsync / V3.AbstractNode.StartActionAsync).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="abstractAction">The abstract action.</param>
        /// <returns>Task.</returns>
        public static Task StartActionAsync(this GameComponent gameComponent, AbstractIntervalAction abstractAction)
        {
            if (gameComponent is SceneObject)
            {
                // The interval action is cast up to AbstractAction for the helpers. A null action
                // is passed on as null.
                return ActionHelpers.StartActionAsync((SceneObject) gameComponent, (AbstractAction) abstractAction);
            }
            if (gameComponent is AbstractNode)
            {
                return ActionExtensions.StartActionAsync((AbstractNode) gameComponent, (AbstractAction) abstractAction);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'StartActionAsync' { (gameComponent == null ? " Component is null" : string.Empty) }");
        }
    
        
        /// <summary>
        /// "Magic" method, that activates the Finate State Machine from current state to state with eventId using FSM's SendEvent(),
        /// i.e. skips FSM's events queue /
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="eventId">Id of the target state.</param>
        /// <param name="fromStateId">Id of the state that has to be active, or null.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void ToState(this GameComponent gameComponent, 
                                                      string eventId, string fromStateId = null)
        {

            // The target is looked up by eventId, so this assumes the state id equals the event
            // name that leads to it. A missing state throws before any event is sent.
            if (gameComponent is SceneObject)
            {
                SceneObject sceneObject = (SceneObject) gameComponent;
                
                // This dereferences StateMachine without a null check. A V2 object without a state
                // machine throws NullReferenceException.
                if (sceneObject.StateMachine.FindStateById(eventId) == null) {
                    throw new StateNotFoundException($"Can not find state with id \"{ eventId }\"");
                }
                
                // When fromStateId is given and that state is not active, or does not exist, the
                // call returns quietly without changing anything.
                if (fromStateId != null)
                {
                    
                    BaseState state = sceneObject.StateMachine.FindStateById<BaseState>(fromStateId);

                    // A missing fromStateId yields null, and the active states never contain null,
                    // so the call returns.
                    if (!sceneObject.StateMachine.GetActiveStates().Contains(state))
                    {
                        return;
                    }
                }
                // SendEvent acts right away instead of queueing like PostStateMachineEvent, so
                // this transition can jump ahead of events already posted.
                sceneObject.StateMachine.SendEvent(new ParamEvent<string>(eventId));
                return ;
            }

            // Only ControlNode carries a state machine on the V3 side. The steps are the same as
            // in the V2 branch.
            if (gameComponent is ControlNode)
            {
                ControlNode node = (ControlNode) gameComponent;
                
                if (node.StateMachine.FindStateById(eventId) == null) {
                    throw new StateNotFoundException($"Can not find state with id \"{ eventId }\"");
                }
                if (fromStateId != null)
                {
                    BaseState state = node.StateMachine.FindStateById<BaseState>(fromStateId);

                    if (!node.StateMachine.GetActiveStates().Contains(state))
                    {
                        return;
                    }
                }
                node.StateMachine.SendEvent(new ParamEvent<string>(eventId));
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'ToState'");
        }
    

        /// <summary>
        /// Starts the action (V2.SceneObject.Actions.Run / V3.AbstractNode.StartAction).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="abstractAction">The abstract action.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void StartAction(this GameComponent gameComponent, AbstractAction abstractAction)
        {
            // AbstractNode is checked first here, so a Node2SceneObject runs the action on its V3
            // side.
            if (gameComponent is AbstractNode)
            {
                ActionExtensions.StartAction((AbstractNode) gameComponent, abstractAction);
                return;
            }
            if (gameComponent is SceneObject)
            {
                ActionHelpers.StartAction((SceneObject) gameComponent, abstractAction);
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'StartAction'");
        }
    

        /// <summary>
        /// Gets numeric value (V2.Widgets.ProgressBar.Numeric / V3.Widgets.ProgressBarNode.Numeric).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>Numeric.</returns>
        /// <exception cref="ArgumentException"></exception>
        public static Numeric GetNumeric(this GameComponent gameComponent)
        {
            // The V3 check comes first. Each type reads its own Numeric property.
            if (gameComponent is ProgressBarNode)
            {
                return ((ProgressBarNode) gameComponent).Numeric;
            }
            if (gameComponent is ProgressBar)
            {
                return ((ProgressBar) gameComponent).Numeric;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetNumeric'");
        }
    

        /// <summary>
        /// Creates an action that moves the game component to the placeholder.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="placeholder">The placeholder game component.</param>
        /// <returns>Action.</returns>
        public static InterpolateIntervalAction<Vector2D> MoveToObject(this GameComponent gameComponent, GameComponent placeholder)
        {
            if (gameComponent is SceneObject)
            {
                // The "as" cast yields a null placeholder when the versions differ. The mismatch
                // is passed to the action rather than reported here.
                return new Evtero.Ext.MoveToObject((SceneObject) gameComponent, placeholder as SceneObject);
            }
            if (gameComponent is AbstractNode)
            {
                return new MoveToObjectV3((AbstractNode) gameComponent, placeholder as AbstractNode);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'MoveToObject'");
        }
    

        /// <summary>
        /// Gets the scene animation (V2.SceneObject.StateMachine.States[].EnterAction / V3.ControlNode.StateMachine.States[].EnterAction).
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="state">The state.</param>
        /// <returns>Action.</returns>
        public static AbstractIntervalAction GetAnimation(this GameComponent scene, string state)
        {
            // Unsupported types, null scenes and missing state machines all give a zero-length
            // empty action, so callers can always run the result.
            if (scene?.GetStateMachine() == null)
            {
                return new EmptyIntervalAction(0);
            }
            var animState = scene.GetStateMachine().FindStateById(state);

            if (animState == null)
            {
                return new EmptyIntervalAction(0);
            }
            // The EnterAction is returned as stored, which may be null if the state has none.
            return animState.EnterAction;
        }
    

        /// <summary>
        /// Gets the active state identifier.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <returns>Identifier.</returns>
        public static string GetActiveStateId(this GameComponent scene)
        {
            
            
            // Takes the first active state only. This throws if there is no state machine or no
            // active state.
            return scene.GetStateMachine().GetActiveStates()[0].Id;
        }
    

        /// <summary>
        /// Posts the finite state machine event and wait.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="duration">The duration.</param>
        /// <returns>Action.</returns>
        public static AbstractIntervalAction PostStateMachineEventAndWait(this GameComponent gameComponent, string actionName, float duration = 0)
        {
            // actionName is used both as the state id to look up and as the event to post, so the
            // two must match.
            var stateActionExists = gameComponent.GetStateMachine().FindStateById(actionName);

            if (stateActionExists != null)
            {
                // Builds a sequence that posts the event, then waits. A duration that rounds to
                // more than 0 is used in milliseconds, for example 149.6 gives 150. Otherwise the
                // wait is the target state's EnterAction duration, or 0 without one.
                return new SequenceInterval(new FuncIntervalAction(() => gameComponent.PostStateMachineEvent(actionName), true), new EmptyIntervalAction(0){DurationInMilliseconds = Math.Round(duration) > 0 ? (int)Math.Round(duration) : stateActionExists.EnterAction?.DurationInMilliseconds ?? 0});
            }
            // Null, not an empty action, when the state is missing, so callers have to check the
            // result.
            return null;
        }
    

        /// <summary>
        /// Restarts the finite state machine (V2.SceneObject.RestartStateMachine / V3.AbstractNode.RestartStateMachine).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void RestartStateMachineExt(this GameComponent gameComponent)
        {
            // The check is for ControlNode but the call goes through AbstractNode. Other V3 nodes
            // throw.
            if (gameComponent is ControlNode)
            {
                ((AbstractNode) gameComponent).RestartStateMachine();
                return;
            }
            if (gameComponent is SceneObject)
            {
                ((SceneObject) gameComponent).RestartStateMachine();
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetNumeric'");
        }
    

        /// <summary>
        /// Updates the game component (V2.SceneObject.Update / V3.AbstractNode.Update).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="gameTime">The game time.</param>
        /// <param name="transformModel">The transform model.</param>
        /// <param name="colorCorrectionModel">The color correction model.</param>
        public static void Update(this GameComponent gameComponent, GameTime gameTime, TransformModel transformModel, ColorCorrectionModel colorCorrectionModel)
        {
            // The V3 node ignores colorCorrectionModel and always receives an empty model
            // collection.
            if (gameComponent is AbstractNode)
            {
                ((AbstractNode) gameComponent).Update(gameTime, transformModel, SceneObject.EmptyModelCollection);
                return;
            }
            // V2 receives the color model passed in, plus an empty model collection.
            if (gameComponent is SceneObject)
            {
                ((SceneObject) gameComponent).Update(gameTime, transformModel, colorCorrectionModel, SceneObject.EmptyModelCollection);
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetNumeric'");
        }
    

        /// <summary>
        /// Gets color correction model (V3.ColorCorrectionNode.ColorCorrectionModel / V2.SceneObject.ColorCorrectionModel).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>ColorCorrectionModel.</returns>
        public static ColorCorrectionModel GetColorCorrectionModel(this GameComponent gameComponent) {
            // ColorCorrectionNode is the only V3 type that has a model here.
            if (gameComponent is ColorCorrectionNode) {
            
                return ((ColorCorrectionNode)gameComponent).ColorCorrectionModel;
            
            }
            if (gameComponent is SceneObject)
            {
                return ((SceneObject)gameComponent).ColorCorrectionModel;
            }
            
            // Any other type, including null, gets a fresh default model, so writes to it affect
            // nothing.
            return new ColorCorrectionModel();
        }
    

        /// <summary>
        /// Gets the render states component (V3.RenderStatesNode.RenderStates / V3.RenderStatesControlNode.RenderStates / V2.SceneObject.RenderStates).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <returns>RenderStatesComponent.</returns>
        public static RenderStatesComponent GetRenderStates(this GameComponent gameComponent)
        {
            // The two V3 types that hold render states are checked separately because each has its
            // own RenderStates property.
            if (gameComponent is RenderStatesNode) {
                return ((RenderStatesNode) gameComponent).RenderStates;
            }
            if (gameComponent is RenderStatesControlNode) {
                return ((RenderStatesControlNode) gameComponent).RenderStates;
            }
            if (gameComponent is SceneObject)
            {
                return ((SceneObject)gameComponent).RenderStates;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'GetRenderStates'");
        }
    

        /// <summary>
        /// Transforms poit from world coordinate to game component's local coordinate system.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="worldPos">The world position.</param>
        /// <returns>Vector2D.</returns>
        /// <exception cref="ArgumentException"></exception>
        public static Vector2D CalculateWorldToLocal(this GameComponent gameComponent, Vector2D worldPos) {
            // AbstractNode is checked first, so a Node2SceneObject converts using its V3
            // transform.
            if (gameComponent is AbstractNode)
            {
                return ((AbstractNode) gameComponent).CalculateWorldToLocal(worldPos);
            } 
            
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).CalculateWorldToLocal(worldPos);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'TransformWorldToLocal'");
        }
    

        /// <summary>
        /// Determines whether the specified world point is in game component (V2.SceneObject.IsInPoint / V3.Widgets.WidgetNode.IsInPoint).
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="worldPoint">The world point.</param>
        /// <returns><c>true</c> if the specified world point is in point; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentException"></exception>
        public static bool IsInPointExt(this GameComponent gameComponent, Point worldPoint)
        {
            // Hit testing on V3 needs a WidgetNode. Plain nodes throw.
            if (gameComponent is SceneObject)
            {
                return ((SceneObject) gameComponent).IsInPoint(worldPoint);
            }
            if (gameComponent is WidgetNode)
            {
                return ((WidgetNode) gameComponent).IsInPoint(worldPoint);
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'IsInPoint'");
        }
    

        /// <summary>
        /// Removes from parent.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public static void RemoveFromParentAndDispose(this GameComponent scene)
        {
            if (scene != null)
            {
                // A component with no parent returns before Dispose, so it is not disposed.
                var parent = scene.GetParent();

                if (parent == null)
                {
                    return;
                }
                // The child is only detached here and is disposed separately below. Using
                // RemoveAndDispose here would dispose it twice.
                parent.RemoveChild(scene, ComponentRemoveMode.Remove);
             
            }
            scene?.Dispose();
        }
    

        /// <summary>
        /// Sets the single child.
        /// </summary>
        /// <param name="gameComponent">The game component.</param>
        /// <param name="child">The child.</param>
        /// <exception cref="ArgumentException"></exception>
        public static void SetSingleChild(this GameComponent gameComponent, GameComponent child)
        {
            if (gameComponent is SceneObject)
            {
                // A child of the other version becomes null through the "as" cast. The behaviour
                // with null is up to the helper. The old children are removed without being
                // disposed.
                SceneObjectExtensions.SetSingleChild((SceneObject) gameComponent, child as SceneObject, ComponentRemoveMode.Remove, default(Vector2D));
                return;
            }
            if (gameComponent is ContainerNode)
            {
                // The same rules apply on the V3 side, and the target must be a ContainerNode.
                CommonNodeExtensions.SetSingleChild((ContainerNode) gameComponent, child as AbstractNode, ComponentRemoveMode.Remove, default(Vector2D));
                return;
            }
            throw new ArgumentException($"Can not cast.{ gameComponent } in 'SetSingleChild'");
        }
    
    }
}
