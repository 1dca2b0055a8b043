/*
 * Two container nodes apply an inverse-kinematics component to their own transform model, which is
 * the component's first bone. They differ only in the component type and the options exposed as
 * properties. Update solves against the parent model, but only once both that model and the IK
 * target carry the current frame id. Until then the whole update is deferred to the game's
 * post-update pass. CalculateModels solves without any frame check before the base calculation.
 */
using Evtero.Scene.Components;
using Evtero.Models;

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Scene.V3
{
    public class InverseKinematic3Node : ContainerNode
    {
        public readonly InverseKinematic3Component InverseKinematic;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // BendDirection is stored as an int and cast to the enum, with a default of 1.
            // CompressStretchMode is also stored as an int and defaults to 0.
            map.Register<InverseKinematic3Node, int>(
                "BendDirection",
                (o, v) => { o.InverseKinematic.BendDirection = (BendDirection)v; },
                o => (int)o.InverseKinematic.BendDirection,
                1);

            map.Register<InverseKinematic3Node, bool>(
                "Stretch",
                (o, v) => { o.InverseKinematic.Stretch = v; },
                o => o.InverseKinematic.Stretch);

            map.Register<InverseKinematic3Node, int>(
                "CompressStretchMode",
                (o, v) => { o.InverseKinematic.Mode = (CompressStretchMode)v; },
                o => (int)o.InverseKinematic.Mode,
                0);

            return AbstractNode.RegisterProperties(map);
        }

        public InverseKinematic3Node(Game game, int capacity = 0)
            : base(game, capacity)
        {
            InverseKinematic = new InverseKinematic3Component();
            InverseKinematic.Bone1 = TransformModel;
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            // The node's own ParentTransformModel takes precedence over the model passed in by the
            // caller.
            var parentModel = ParentTransformModel ?? transformModel;

            // Continue the parent flow
            if (!UpdateInternal(time, parentModel, customModels))
            {
                // If the inputs are not yet current, the same check is queued for later in the
                // frame. The queued lambda captures this call's parentModel and customModels and
                // receives the post-update pass's time.
                Game.PostUpdatePass.Add(t => UpdateInternal(t, parentModel, customModels));
            }
        }

        /// <summary>
        /// Returns false without updating anything when a target is set and either frame id lags,
        /// for example a parent stamped 41 while time.FrameId is 42. With no target, it just runs
        /// the base update. On success, the solve runs before base.Update.
        /// </summary>
        private bool UpdateInternal(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            if (InverseKinematic.Target != null)
            {
                if (transformModel.FrameId != time.FrameId || InverseKinematic.Target.FrameId != time.FrameId)
                    return false;

                InverseKinematic.Calculate(transformModel);
            }

            base.Update(time, transformModel, customModels);
            return true;
        }

        /// <summary>
        /// Unlike Update, this does not wait for current frame ids; it solves against the parent
        /// model immediately and then runs the base calculation.
        /// </summary>
        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            InverseKinematic.Calculate(ParentTransformModel ?? transformModel);
            base.CalculateModels(transformModel, customModels);
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    }

    /// <summary>
    /// Uses the same update and deferral scheme as InverseKinematic3Node, but exposes Compress and
    /// Stretch instead of BendDirection.
    /// </summary>
    public class InverseKinematic2Node : ContainerNode
    {
        public readonly InverseKinematic2Component InverseKinematic;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<InverseKinematic2Node, bool>(
                "Compress",
                (o, v) => { o.InverseKinematic.Compress = v; },
                o => o.InverseKinematic.Compress);

            map.Register<InverseKinematic2Node, bool>(
                "Stretch",
                (o, v) => { o.InverseKinematic.Stretch = v; },
                o => o.InverseKinematic.Stretch);

            // Mode is stored as an int and cast to CompressStretchMode, with a default of 0.
            map.Register<InverseKinematic2Node, int>(
                "CompressStretchMode",
                (o, v) => { o.InverseKinematic.Mode = (CompressStretchMode)v; },
                o => (int)o.InverseKinematic.Mode,
                0);

            return AbstractNode.RegisterProperties(map);
        }

        public InverseKinematic2Node(Game game, int capacity = 0)
            : base(game, capacity)
        {
            InverseKinematic = new InverseKinematic2Component();
            InverseKinematic.Bone1 = TransformModel;
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            var parentModel = ParentTransformModel ?? transformModel;

            // Continue the parent flow
            if (!UpdateInternal(time, parentModel, customModels))
            {
                Game.PostUpdatePass.Add(t => UpdateInternal(t, parentModel, customModels));
            }
        }

        private bool UpdateInternal(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            if (InverseKinematic.Target != null)
            {
                // Bails out unless both the parent model and the target have been updated in this
                // frame; Update then retries in the post-update pass.
                if (transformModel.FrameId != time.FrameId || InverseKinematic.Target.FrameId != time.FrameId)
                    return false;

                InverseKinematic.Calculate(transformModel);
            }

            base.Update(time, transformModel, customModels);
            return true;
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            // Solves against ParentTransformModel when one is set, otherwise against the passed
            // model, before the base calculation.
            InverseKinematic.Calculate(ParentTransformModel ?? transformModel);
            base.CalculateModels(transformModel, customModels);
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    }
}
