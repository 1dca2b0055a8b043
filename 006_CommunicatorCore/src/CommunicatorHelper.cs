/*
 * Turns the live Evtero game tree into serialisable snapshot objects, and finds components in it
 * by path or by predicate. ParseElement copies a component's type, properties, world position and
 * state machine into a SceneNode, recursing into child nodes. Each SceneNode carries the NodePath
 * of child indices that led to it. GetObjects resolves a NodeSelector in one of two ways. Path
 * selectors go to GetObjectByPath; predicate selectors are compiled by the GetPredicateFunc
 * overloads into a delegate and run through MultipleNodesBreadthFirstSearch over
 * ComponentChildrenFunc. GetPath and GetObjectByPath index the same way, with the first step into
 * game.Children and later steps through ComponentChildrenFunc, so a path from one resolves with
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Communicator.Core.Selectors.Predicates;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Utils;
using Point = Evtero.Point;
using Rectangle = Evtero.Rectangle;
using Size = Evtero.Size;

namespace Communicator.Core
{
    public static partial class CommunicatorHelper
    {
        #region Public Static Methods - Obsolete
        /// <summary>
        /// Obsolete with the error flag set, so any call site fails to compile. The body walks from
        /// Root, taking Children[step] at each step, and returns null as soon as a step is not
        /// below that level's child count.
        /// </summary>
        [Obsolete("This method is obsolete", true)]
        public static SceneNode GetNode(this Responses.SceneHierarchy response, NodePath nodePath)
        {
            var sceneNode = response.Root;

            for (var i = 0; i < nodePath.Steps.Length; i++)
            {
                var step = nodePath.Steps[i];
                if (sceneNode.Children.Count <= step)
                    return null;
                sceneNode = sceneNode.Children[step];
            }

            return sceneNode;
        }
        #endregion Public Static Methods - Obsolete

        #region Evtero Stuff

        /// <summary>
        /// Evtero value types that are swapped for plain substitute types so that snapshots
        /// serialise without engine types.
        /// </summary>
        private static readonly Dictionary<Type, Type> _evteroToSubstituteTypes = new Dictionary<Type, Type>
        {
            { typeof(Vector2D), typeof(Vector2DSubstitute) },
            { typeof(Color), typeof(ColorSubstitute) },
            { typeof(ColorF), typeof(ColorFSubstitute) },
            { typeof(Size), typeof(SizeSubstitute) },
            { typeof(Rectangle), typeof(RectangleSubstitute) }
        };

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so a change made by one caller is seen
        /// by every other caller.
        /// </summary>
        public static Dictionary<Type, Type> GetEvteroToSubstituteTypes()
        {
            return _evteroToSubstituteTypes;
        }

        #endregion Evtero Stuff

        #region State Machine & Actions
        public static StateMachineNode ParseStateMachine(BaseState stateMachine)
        {
            // A missing Id becomes an empty string, so the snapshot node's Id is not null.
            var node = new StateMachineNode { Id = stateMachine.Id != null ? stateMachine.Id : string.Empty };
            if (stateMachine.EnterAction != null)
                node.EnterAction = ParseAction(stateMachine.EnterAction);

            // Children stays null, not empty, when the state has no child collection. Only entries
            // that are BaseState are parsed, each recursively into its own StateMachineNode.
            if (stateMachine.Children != null)
            {
                node.Children = new List<StateMachineNode>();
                foreach (var child in stateMachine.Children.OfType<BaseState>())
                    node.Children.Add(ParseStateMachine(child));
            }

            // The cast carries the engine status over by its underlying numeric value, so both
            // enums must keep matching values.
            node.State = (StateMachineStatus)stateMachine.Status;
            // Each active state is stored as its index in the state's full Children list, and
            // IndexOf gives -1 for a state not in it. For example, active states that are the
            // second and fourth child give [1, 3].
            node.ActiveStates = stateMachine.GetActiveStates().Select(s => stateMachine.Children.ToList().IndexOf(s)).ToArray();

            return node;
        }

        public static ActionNode ParseAction(AbstractAction enterAction)
        {
            // Only interval actions have a duration, in milliseconds; any other action reports 0.
            // Inner actions recurse through ParseAction, so the result is a tree with the same
            // nesting as the actions.
            var intervalOne = enterAction as AbstractIntervalAction;
            return new ActionNode
            {
                Type = enterAction.GetType().Name,
                Duration = intervalOne != null ? intervalOne.DurationInMilliseconds : 0,
                Description = ToolData.GetDescription(enterAction),
                Children = enterAction.GetInnerActions().Select(ParseAction).ToList()
            };
        }
        #endregion State Machine & Actions

        #region Parse GameComponent
        public static SceneNode ParseElement(this GameComponent gc, NodePath withStep, ObjectState state)
        {
            // With the Properties flag, each key of the component's property map becomes an entry
            // whose value is passed through ConvertFromEvteroType. Without the flag the whole
            // dictionary is null, not empty.
            var properties =
                (state & ObjectState.Properties) == ObjectState.Properties
                    ? gc.GetPropertyMap()
                        .PropertyHolders.Keys.ToDictionary(k => k, k => ConvertFromEvteroType(gc.GetPropertyMap().GetPropertyHolder(k).GetObject(gc)))
                    : null;

            // Children is an empty list only when the Children flag is set. A null Children
            // therefore means it was not requested, while an empty list means none were found.
            var nodeResult = new SceneNode
            {
                Path = withStep,
                Type = gc.GetType().Name,
                Properties = properties,
                Children = (state & ObjectState.Children) == ObjectState.Children ? new List<SceneNode>() : null
            };

            // Non-node components keep Vector2D.Zero. A node gets its local origin transformed to
            // world space, which is its world position.
            var zeroPoint = Vector2D.Zero;

            if (gc is AbstractNode)
                zeroPoint = (gc as AbstractNode).CalculateLocalToWorld(Vector2D.Zero);

            // WorldPosition is added only when properties were requested. Dictionary.Add throws if
            // the property map already exposes a key of that name.
            if (properties != null)
            {
                properties.Add("WorldPosition", ConvertFromEvteroType(zeroPoint));
            }

            // A state machine is parsed for any ControlNode that has one, whether or not the
            // Children flag is set.
            if (gc is ControlNode)
            {
                var controlNode = gc as ControlNode;
                if (controlNode.StateMachine != null)
                {
                    nodeResult.StateMachine = ParseStateMachine(controlNode.StateMachine);
                }
            }

            // Without the Children flag the node is returned here, no child is visited, and
            // Children stays null.
            if ((state & ObjectState.Children) != ObjectState.Children)
                return nodeResult;

            #region For Node/NodeContainer only

            if (gc is AbstractNode)
            {
                var sceneObject = gc as AbstractNode;
                if (sceneObject != null)
                {
                    // Child i gets the parent's path plus step i. These are the same indices that
                    // GetObjectByPath walks for AbstractNode children, so a snapshot path resolves
                    // back to its component.
                    for (var i = 0; i < sceneObject.Children.Count; i++)
                    {
                        var child = sceneObject.Children[i];
                        nodeResult.Children.Add(child.ParseElement(withStep.WithStep(i), state));
                    }
                }
            }

            #endregion For Node/NodeContainer only

            return nodeResult;
        }

        /// <summary>
        /// Maps a point from projection-plane units to viewport pixels. It subtracts the plane
        /// origin, scales by viewport size over plane size, then offsets by the viewport's Left and
        /// Top.
        /// </summary>
        public static Point ToTouchCoordinates(Game game, Point p)
        {
            var gameView = game.GameView;

            var viewPort = game.RenderSupport.DefaultRasterizerContext.ViewPort;
            var planes = game.RenderSupport.DefaultProjectionState.Description.Planes;

            // Example: a viewport 800 wide at Left 10, planes X 0 and Width 400, and p.X 100.
            // 800*100 = 80000, /400 = 200, and adding Left gives 210. The int cast drops any
            // fraction.
            p.X = (int)((float)(viewPort.Width * (p.X - planes.X)) / planes.Width);
            p.Y = (int)((float)(viewPort.Height * (p.Y - planes.Y)) / planes.Height);
            p.X += viewPort.Left;
            p.Y += viewPort.Top;
            return p;
        }

        #endregion Parse GameComponent

        #region Using Selectors

        /// <summary>
        /// Each of Visible, Active and Hidden is checked only when the predicate sets it, so a
        /// predicate with all three null matches any component. A null component is rejected by the
        /// Visible check when Visible is set.
        /// </summary>
        public  static bool NodeMatchesVisibility(GameComponent gc, Selectors.Predicates.NodePredicateByVisibility visibility)
        {
            if (visibility.Visible != null && (gc== null || gc.Visible != visibility.Visible))
                    return false;

            if (visibility.Active != null && gc.Active != visibility.Active)
                return false;

            if (visibility.Hidden != null && gc.Hidden != visibility.Hidden)
                return false;

            return true;
        }

        /// <summary>
        /// Tries each top-level child of the game in order as step 0 and returns the first path
        /// found. Null means the component is not reachable from game.Children through
        /// ComponentChildrenFunc.
        /// </summary>
        public static NodePath GetPath(this GameComponent gameComponent)
        {
            // Starts from Game always
            var game = gameComponent.Game;

            var childCount = game.Children.Count;
            NodePath path = null;
            for (int i = 0; i < childCount; i++)
            {
                path = GePathByReference(game.Children[i], gameComponent, new NodePath().WithStep(i));
                if (path != null) return path;
            }
            return path;
        }

        /// <summary>
        /// Depth-first search by reference identity through the children that the search walks. The
        /// path returned lists the child index at each level, starting from the root passed in.
        /// </summary>
        private static NodePath GePathByReference(GameComponent gameComponent, GameComponent componentReference, NodePath path)
        {
            GameComponent result = null;
            var resultPath = path;

            var current = gameComponent;
            if (gameComponent == componentReference)
                return resultPath;

            // Children come from ComponentChildrenFunc, the function GetObjectByPath also uses, so
            // the indices recorded here resolve back to the same component.
            var children = ComponentChildrenFunc(current);
            if (result == null && children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    resultPath = GePathByReference(children[i], componentReference, path.WithStep(i));
                    if (resultPath != null) return resultPath;
                }
            }

            // Reached only when this component has no children or none of its subtrees held the
            // target, so this branch reports null.
            if (result == null) return null;

            return resultPath;
        }

        /// <summary>
        /// Step 0 indexes game.Children and every later step the children that the search walks. An
        /// out-of-range index or any other exception yields null. An empty path also yields null.
        /// </summary>
        public static GameComponent GetObjectByPath(this Game game, NodePath path)
        {
            try
            {
                if (path == null)
                    return null;


                if (path.Steps.Length == 0)
                {
                    // Should never happen
                }
                else
                {
                    var current = game.Children[path.Steps[0]];

                    for (var i = 1; i < path.Steps.Length; i++)
                    {
                        // A component with no walkable children before the path ends gives null.
                        var children = ComponentChildrenFunc(current);
                        if (children != null)
                            current = children[path.Steps[i]];
                        else
                            return null;
                    }

                    return current;
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        public static GameComponent GetObject(this Game game, NodeSelector selector)
        {
            // Asks for at most one result, so the lazy search stops at the first match. The result
            // is null when nothing matches.
            return game.GetObjects(selector, 1).FirstOrDefault();
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateByVisibility byVisibility)
        {
            return component => NodeMatchesVisibility(component, byVisibility);
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateById byId)
        {
            // Ordinal, case-sensitive equality. A component with a null Id never matches, even
            // when NodeId is null.
            return component => component.Id != null && string.Equals(component.Id, byId.NodeId, StringComparison.Ordinal);
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateByIdRegex byIdRegex)
        {
            // Regex.IsMatch finds the pattern anywhere in the Id unless the pattern anchors itself
            // with ^ and $.
            return component => component.Id != null && Regex.IsMatch(component.Id, byIdRegex.NodeIdRegex);
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateByType byType)
        {
            return component => TypeMatches(component, byType.Type, byType.CheckBaseTypes);
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateConjunction conjunction)
        {
            // The inner delegates are rebuilt from the predicate objects on each call. An empty
            // Predicates list makes the conjunction true, and All stops at the first false.
            return component => conjunction.Predicates.All(predicate => GetPredicateFunc(predicate)(component));
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateDisjunction disjunction)
        {
            // An empty Predicates list makes the disjunction false, and Any stops at the first
            // true.
            return component => disjunction.Predicates.Any(predicate => GetPredicateFunc(predicate)(component));
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateConst constPredicate)
        {
            return component => constPredicate.Value;
        }

        private static Func<GameComponent, bool> GetPredicateFunc(Selectors.Predicates.NodePredicateNegate predicate)
        {
            return component => !GetPredicateFunc(predicate.Predicate)(component);
        }

        private static Func<GameComponent, bool> GetPredicateFunc(NodePredicate nodePredicate)
        {
            // The casts are tried in this fixed order, and every later successful cast replaces
            // the earlier result. For an object that passes more than one cast, the last matching
            // block decides.
            Func<GameComponent, bool> predicate = null;

            {
                var byId = nodePredicate as Selectors.Predicates.NodePredicateById;
                if (byId != null)
                    predicate = GetPredicateFunc(byId);
            }

            {
                var byIdRegex = nodePredicate as Selectors.Predicates.NodePredicateByIdRegex;
                if (byIdRegex != null)
                    predicate = GetPredicateFunc(byIdRegex);
            }

            {
                var byType = nodePredicate as Selectors.Predicates.NodePredicateByType;
                if (byType != null)
                    predicate = GetPredicateFunc(byType);
            }

            {
                var constPredicate = nodePredicate as Selectors.Predicates.NodePredicateConst;
                if (constPredicate != null)
                    predicate = GetPredicateFunc(constPredicate);
            }

            {
                var conjunction = nodePredicate as Selectors.Predicates.NodePredicateConjunction;
                if (conjunction != null)
                    predicate = GetPredicateFunc(conjunction);
            }

            {
                var disjunction = nodePredicate as Selectors.Predicates.NodePredicateDisjunction;
                if (disjunction != null)
                    predicate = GetPredicateFunc(disjunction);
            }

            {
                var negate = nodePredicate as Selectors.Predicates.NodePredicateNegate;
                if (negate != null)
                    predicate = GetPredicateFunc(negate);
            }

            {
                var byVisibility = nodePredicate as Selectors.Predicates.NodePredicateByVisibility;
                if (byVisibility != null)
                    predicate = GetPredicateFunc(byVisibility);
            }

            // Any predicate type not handled above throws NotSupportedException, with the type
            // name as the message.
            if (predicate == null)
                throw new NotSupportedException(nodePredicate.GetType().Name);

            return predicate;
        }

        public static Func<GameComponent, bool> GetPredicateFunc(NodePredicate nodePredicate, Selectors.Predicates.NodePredicateByVisibility visibilityPredicate)
        {
            // A given visibility filter is joined to the predicate with And before compiling.
            // Without one, the predicate is compiled alone.
            return GetPredicateFunc(visibilityPredicate != null ? nodePredicate.And(visibilityPredicate) : nodePredicate);
        }

        public static GameComponent GetObjectByPredicate(this Game game, Func<GameComponent, bool> predicate, NodeSelector startFrom = null)
        {
            // Limits the search to one result, so the walk stops at the first match and null means
            // none.
            return game.GetObjectsByPredicate(predicate, startFrom, 1).FirstOrDefault();
        }

        public static T BreadthFirstSearch<T>(IReadOnlyList<T> roots, Func<T, bool> predicate, Func<T, IReadOnlyList<T>> childrenFunc) where T : class
        {
            return MultipleNodesBreadthFirstSearch(roots, predicate, childrenFunc, 1).FirstOrDefault();
        }

        /// <summary>
        /// This is an iterator method. Nothing runs until the result is enumerated, and each
        /// MoveNext resumes the walk, so a caller that takes one item stops it early. Nodes are
        /// held on a stack and visited last-in first-out. With roots [A, B] and A's children [A1,
        /// A2], the order is B and its subtree, then A, A2, A1.
        /// </summary>
        public static IEnumerable<T> MultipleNodesBreadthFirstSearch<T>(IReadOnlyList<T> roots, Func<T, bool> predicate, Func<T, IReadOnlyList<T>> childrenFunc, int maxObjects = int.MaxValue) where T : class
        {
            var stack = new Stack<T>(roots.Count);

            Func<T, T> processNode = node =>
            {
                // Null entries, such as a null child, are skipped and have no subtree to walk.
                if (node == null)
                    return null;

                var result = false;
                // A predicate that throws counts as no match, and a children function that throws
                // counts as no children, so one node that throws does not end the search.
                try
                {
                    result = predicate(node);
                }
                catch (Exception)
                {
                }

                IReadOnlyList<T> children = null;
                try
                {
                    children = childrenFunc(node);
                }
                catch (Exception)
                {
                }

                // Children are pushed before the result is returned, so the subtree of a matching
                // node is still searched and its descendants can match too.
                if (children != null)
                {
                    for (var i = 0; i < children.Count; i++)
                        stack.Push(children[i]);
                }

                if (result)
                    return node;

                return null;
            };

            for (var i = 0; i < roots.Count; i++)
                stack.Push(roots[i]);

            var resultsCount = 0;
            while (stack.Count > 0)
            {
                var result = processNode(stack.Pop());
                if (result != null)
                {
                    yield return result;
                    // The count is checked only after a match, so maxObjects 1 ends after the
                    // first hit. A value of 0 or less is never equalled by the count and sets no
                    // limit.
                    if (++resultsCount == maxObjects)
                        yield break;
                }
            }
        }

        /// <summary>
        /// A node's children; an older scene object's (a machine's scene) and the node that an adapter hosts in one (its
        /// footer) are searched too. Other components are leaves.
        /// </summary>
        private static readonly Func<GameComponent, IReadOnlyList<GameComponent>> ComponentChildrenFunc = c => c is AbstractNode ? ((AbstractNode)c).Children
            : c is Evtero.Scene.V2ToV3Migration.SceneObject2Node adapter ? new GameComponent[] { adapter.Node } : (c as Evtero.Scene.V2.SceneObject)?.Children;

        /// <summary>
        /// A predicate selector is compiled together with its visibility filter and searched from
        /// its StartFrom. A path selector is resolved directly.
        /// </summary>
        public static IEnumerable<GameComponent> GetObjects(this Game game, NodeSelector selector, int maxObjects = int.MaxValue)
        {
            var bySelectorByPredicate = selector as Selectors.NodeSelectorByPredicate;
            if (bySelectorByPredicate != null)
            {
                return game.GetObjectsByPredicate(
                    GetPredicateFunc(bySelectorByPredicate.Predicate, selector.VisibilityPredicate),
                    selector.StartFrom,
                    maxObjects
                );
            }

            var bySelectorByPath = selector as Selectors.NodeSelectorByPath;
            if (bySelectorByPath != null)
            {
                // A path is resolved from game.Children, so a path selector chained under
                // StartFrom is refused with InvalidOperationException.
                if (bySelectorByPath.StartFrom != null)
                    throw new InvalidOperationException();
                // The one-element array holds null when the path does not resolve, and maxObjects
                // does not apply here.
                return new[] { game.GetObjectByPath(bySelectorByPath.Path) };
            }

            // Any other selector type matches nothing.
            return Enumerable.Empty<GameComponent>();
        }

        /// <summary>
        /// Without base types, the runtime type's Name or FullName must equal type exactly. With
        /// base types, only Name is compared, at each level up to but not including object.
        /// Example: for class B : A, type "A" fails on B, moves to A and returns true.
        /// </summary>
        private static bool TypeMatches(object o, string type, bool includeBaseTypes)
        {
            if (!includeBaseTypes)
                return string.Equals(type, o.GetType().Name, StringComparison.Ordinal) || string.Equals(type, o.GetType().FullName, StringComparison.Ordinal);

            var ot = o.GetType();

            do
            {
                if (string.CompareOrdinal(ot.Name, type) == 0)
                    return true;
                ot = ot.GetTypeInfo().BaseType;
            }
            while (ot != null && ot != typeof(object));

            return false;
        }

        /// <summary>
        /// With StartFrom, the parent selector's first match becomes the single root and is itself
        /// tested by the predicate. If the parent matches nothing, the result is empty. Without
        /// StartFrom, every top-level child of the game is a root.
        /// </summary>
        public static IEnumerable<GameComponent> GetObjectsByPredicate(this Game game, Func<GameComponent, bool> predicate, NodeSelector startFrom = null, int maxObjects = int.MaxValue)
        {
            IReadOnlyList<GameComponent> roots;

            if (startFrom == null)
            {
                roots = game.Children;
            }
            else
            {
                var startNode = game.GetObject(startFrom);
                if (startNode == null)
                    return new GameComponent[0];

                roots = new[] { startNode };
            }

            return MultipleNodesBreadthFirstSearch(roots, predicate, ComponentChildrenFunc, maxObjects);
        }
        #endregion Using Selectors
    }
}
