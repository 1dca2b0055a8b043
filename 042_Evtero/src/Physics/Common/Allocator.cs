/*
 * Keeps one shared pool for each kind of array or object the physics code reuses, and empties them
 * all through Destroy. Arrays of structs, preallocated class arrays, single class objects and
 * arrays of class references each use their own pool type. Destroy passes each field to the
 * private overload that matches that field's static type. Each overload writes the pool's name and
 * its ToString summary to the debug log, then clears that pool's stacks or list, so the allocator
 * no longer holds the pooled items.
 */
using System.Collections.Generic;
using Evtero.Physics.Collision;
using Evtero.Physics.Common.Pools;
using Evtero.Physics.Dynamics;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;

namespace Evtero.Physics.Common
{

    public class Allocator
    {

        internal readonly StructArrayPool<Vector2D> VectorArrays = new StructArrayPool<Vector2D>();

        internal readonly StructArrayPool<Pair> PairArrays = new StructArrayPool<Pair>();
        internal readonly StructArrayPool<int> IntArrays = new StructArrayPool<int>();

        internal readonly StructArrayPool<Position> PositionArrays = new StructArrayPool<Position>();
        internal readonly StructArrayPool<Velocity> VelocityArrays = new StructArrayPool<Velocity>();

        internal readonly StructArrayPool<ClipVertex> ClipVertexArrays = new StructArrayPool<ClipVertex>();

        internal readonly StructArrayPool<ContactPositionConstraint> ContactPositionConstraintArrays = new StructArrayPool<ContactPositionConstraint>();
        internal readonly StructArrayPool<ContactVelocityConstraint> ContactVelocityConstraintArrays = new StructArrayPool<ContactVelocityConstraint>();

        /// <summary>
        /// This pool is emptied by clearing its Arrays collection rather than bucket stacks.
        /// </summary>
        internal readonly PreallocatedClassArrayPool<TreeNode> TreeNodeArrays = new PreallocatedClassArrayPool<TreeNode>();

        /// <summary>
        /// The object pools below are all emptied by clearing their Objects collection.
        /// </summary>
        internal readonly ClassObjectPool<Stack<int>> StackOfIntObjects = new ClassObjectPool<Stack<int>>();
        internal readonly ClassObjectPool<Stack<Body>> StackOfBodyObjects = new ClassObjectPool<Stack<Body>>();

        internal readonly ClassObjectPool<ContactSolver> ContactSolverObjects = new ClassObjectPool<ContactSolver>();
        internal readonly ClassObjectPool<ContactEdge> ContactEdgeObjects = new ClassObjectPool<ContactEdge>();
        internal readonly ClassObjectPool<ProfileTimer> ProfileTimerObjects = new ClassObjectPool<ProfileTimer>();
        internal readonly ClassObjectPool<UniversalContact> UniversalContactObjects = new ClassObjectPool<UniversalContact>();
        internal readonly ClassObjectPool<Island> IslandObjects = new ClassObjectPool<Island>();
        internal readonly ClassObjectPool<Simplex> SimplexObjects = new ClassObjectPool<Simplex>();
        internal readonly ClassObjectPool<DistanceProxy> DistanceProxyObjects = new ClassObjectPool<DistanceProxy>();
        internal readonly ClassObjectPool<EPCollider> EPColliderObjects = new ClassObjectPool<EPCollider>();
        internal readonly ClassObjectPool<WorldRayCastWrapper> WorldRayCastWrapperObjects = new ClassObjectPool<WorldRayCastWrapper>();
        internal readonly ClassObjectPool<WorldQueryWrapper> WorldQueryWrapperObjects = new ClassObjectPool<WorldQueryWrapper>();

        /// <summary>
        /// These pools group arrays into 16 stacks by capacity, as ClassArrayPool does.
        /// </summary>
        internal readonly ClassArrayPool<Body> BodyArrays = new ClassArrayPool<Body>();
        internal readonly ClassArrayPool<Contact> ContactArrays = new ClassArrayPool<Contact>();
        internal readonly ClassArrayPool<Joint> JointArrays = new ClassArrayPool<Joint>();

        /// <summary>
        /// Each call touches only its own pool, so the order here only decides the order of the log
        /// lines between the two separators.
        /// </summary>
        internal void Destroy()
        {
            Dev.Log.Debug("-----------------");

            Destroy("VectorArrays", VectorArrays);

            Destroy("PairArrays", PairArrays);
            Destroy("IntArrays", IntArrays);

            Destroy("PositionArrays", PositionArrays);
            Destroy("VelocityArrays", VelocityArrays);

            Destroy("ContactPositionConstraintArrays", ContactPositionConstraintArrays);
            Destroy("ContactVelocityConstraintArrays", ContactVelocityConstraintArrays);

            Destroy("ClipVertexArrays", ClipVertexArrays);

            Destroy("TreeNodeArrays", TreeNodeArrays);

            Destroy("StackOfIntObjects", StackOfIntObjects);
            Destroy("StackOfBodyObjects", StackOfBodyObjects);

            Destroy("ContactSolverObjects", ContactSolverObjects);
            Destroy("ContactEdgeObjects", ContactEdgeObjects);
            // The log line for this pool is labelled "TimerObjects", not the field's name.
            Destroy("TimerObjects", ProfileTimerObjects);
            Destroy("UniversalContactObjects", UniversalContactObjects);
            Destroy("IslandObjects", IslandObjects);
            Destroy("SimplexObjects", SimplexObjects);
            Destroy("DistanceProxyObjects", DistanceProxyObjects);
            Destroy("EPColliderObjects", EPColliderObjects);
            Destroy("WorldRayCastWrapperObjects", WorldRayCastWrapperObjects);
            Destroy("WorldQueryWrapperObjects", WorldQueryWrapperObjects);

            Destroy("BodyArrays", BodyArrays);
            Destroy("ContactArrays", ContactArrays);
            Destroy("JointArrays", JointArrays);

            Dev.Log.Debug("-----------------");
        }

        /// <summary>
        /// Only the contents of each bucket are dropped. The bucket stacks themselves stay in
        /// place.
        /// </summary>
        private static void Destroy<T>(string name, StructArrayPool<T> pool)
            where T : struct
        {
            Dev.Log.Debug(name + ": " + pool);

            foreach (Stack<T[]> stack in pool.Buckets)
            {
                stack.Clear();
            }
        }

        /// <summary>
        /// The summary is logged first, so it reports what the pool held before clearing.
        /// </summary>
        private static void Destroy<T>(string name, PreallocatedClassArrayPool<T> pool)
            where T : class, new()
        {
            Dev.Log.Debug(name + ": " + pool);

            pool.Arrays.Clear();
        }

        /// <summary>
        /// With a ClassArrayPool that was never asked for an array, _total is 0 and the logged
        /// percentage is 0.0 / 0, which prints as NaN.
        /// </summary>
        private static void Destroy<T>(string name, ClassArrayPool<T> pool)
            where T : class
        {
            Dev.Log.Debug(name + ": " + pool);

            foreach (Stack<T[]> stack in pool.Buckets)
            {
                stack.Clear();
            }
        }

        /// <summary>
        /// Clearing the list drops the allocator's references to the idle objects.
        /// </summary>
        private static void Destroy<T>(string name, ClassObjectPool<T> pool)
            where T : class, new()
        {
            Dev.Log.Debug(name + ": " + pool);

            pool.Objects.Clear();
        }

    }

}
