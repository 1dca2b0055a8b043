/*
 * Combines a single mask (MaskModel) with a multi-mask model built around it, and exposes the
 * mask's settings by name through the property map. During Update the node merges any incoming
 * MultiMaskModel into its own one and passes its own instance on in that slot. After each update
 * or recalculation it recomputes the mask's world parameters from the node's TransformModel, and
 * initialization or a change of active state flags the mask for recalculation.
 */
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Models;
using Evtero.Graphics.Effects;
using Evtero.Graphics;
using System.Threading.Tasks;

namespace Evtero.Scene.V3
{
    public class MultiMaskModelNode : RenderStatesNode
    {
        public readonly MultiMaskModel MultiMaskModel;
        public readonly MaskModel MaskModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Built once per type; GetPropertyMap hands this same map to every instance.
        /// </summary>
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MultiMaskModelNode, float>("MaskAngle",
                (o, v) => o.MaskModel.Angle = v,
                o => o.MaskModel.Angle);
            map.Register<MultiMaskModelNode, Vector2D>("MaskOrigin",
                (o, v) => o.MaskModel.Origin = v,
                o => o.MaskModel.Origin);
            map.Register<MultiMaskModelNode, Vector2D>("MaskPosition",
                (o, v) => o.MaskModel.Position = v,
                o => o.MaskModel.position);
            map.Register<MultiMaskModelNode, Vector2D>("MaskSkew",
                (o, v) => o.MaskModel.Skew = v,
                o => o.MaskModel.skew);
            map.Register<MultiMaskModelNode, Vector2D>("MaskScale",
                (o, v) => o.MaskModel.Scale = v,
                o => o.MaskModel.scale,
                Vector2D.One);
            // Exposed as int; the setter casts to MaskMode without checking that the value is a
            // defined member.
            map.Register<MultiMaskModelNode, int>("MaskMode",
                (o, v) => o.MultiMaskModel.MaskMode = (MaskMode)v,
                o => (int)o.MultiMaskModel.MaskMode);
            map.Register<MultiMaskModelNode, bool>("MaskEnable",
                (o, v) => o.MaskModel.Enable = v,
                o => o.MaskModel.Enable);
            map.Register<MultiMaskModelNode, bool>("MaskNearest",
                (o, v) => o.MaskModel.Nearest = v,
                o => o.MaskModel.Nearest);
            // Appends the properties registered by AbstractNode after the mask ones, so one map
            // holds both.
            return AbstractNode.RegisterProperties(map);
        }

        public MultiMaskModelNode(Game game, int capacity = 0) : base(game, capacity)
        {
            MaskModel = new MaskModel();
            // MaskModel has to exist first because the multi-mask model is constructed around it.
            MultiMaskModel = new MultiMaskModel(MaskModel);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            MaskModel.Flags |= BaseModelFlags.Recalculate;
        }
        protected override Task OnInitializeAsync()
        {
            MaskModel.Flags |= BaseModelFlags.Recalculate;
            return base.OnInitializeAsync();
        }
        protected override void OnActiveChanged()
        {
            MaskModel.Flags |= BaseModelFlags.Recalculate;
            base.OnActiveChanged();
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            // Works on the copy held in _customModels, so the slot swap below changes that array
            // rather than customModels.
            ArrayExtension.CopyFrom(_customModels, customModels);
            var model = _customModels[MultiMaskModel.IntType] as MultiMaskModel;
            if (model != null)
            {
                MultiMaskModel.AppendFrom(model);
            }
            // Whatever came in, the base update and everything after it see this node's
            // MultiMaskModel in that slot.
            _customModels[MultiMaskModel.IntType] = MultiMaskModel;
            base.Update(time, transformModel, _customModels);
            MaskModel.CalculateWorldParams(TransformModel);
        }
        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            base.CalculateModels(transformModel, _customModels);
            MaskModel.CalculateWorldParams(TransformModel);
        }
    }
}
