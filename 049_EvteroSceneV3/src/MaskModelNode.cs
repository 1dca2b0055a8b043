/*
 * Gives a scene node a MaskModel whose angle, origin, position, skew, scale, enable and nearest
 * values can be set by name through a static PropertyMap. Each update copies the incoming custom
 * models and puts the mask model in its own slot before the base node updates. Afterwards the
 * mask's world parameters are recomputed from this node's TransformModel. Initialization and
 * activation changes set the RecalculateWorldParams flag on the mask.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class MaskModelNode : RenderStatesNode
    {
        /// <summary>
        /// Built once, when the class is first used. This class's own entries are added first, then
        /// the RenderStatesNode entries through the chained call.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly MaskModel MaskModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Hides the base method with `new static` so each subclass can build its own map and then
        /// chain to its parent's registration. Each Register call takes a name, a setter, a getter
        /// and a default value.
        /// </summary>
        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MaskModelNode, float>(
                "MaskAngle",
                (o, v) => o.MaskModel.Angle = v,
                o => o.MaskModel.Angle,
                NumericExtension.DegreeToRadian(0f)
            );
            map.Register<MaskModelNode, Vector2D>(
                "MaskOrigin",
                (o, v) => o.MaskModel.Origin = v,
                o => o.MaskModel.Origin,
                new Vector2D(0.0f, 0.0f)
            );
            map.Register<MaskModelNode, Vector2D>(
                "MaskPosition",
                (o, v) => o.MaskModel.Position = v,
                o => o.MaskModel.position,
                new Vector2D(0.0f, 0.0f)
            );
            map.Register<MaskModelNode, Vector2D>(
                "MaskSkew",
                (o, v) => o.MaskModel.Skew = v,
                o => o.MaskModel.skew,
                new Vector2D(0.0f, 0.0f)
            );
            map.Register<MaskModelNode, Vector2D>(
                "MaskScale",
                (o, v) => o.MaskModel.Scale = v,
                o => o.MaskModel.scale,
                Vector2D.One
            );
            map.Register<MaskModelNode, bool>(
                "MaskEnable",
                (o, v) => o.MaskModel.Enable = v,
                o => o.MaskModel.Enable,
                false
            );
            map.Register<MaskModelNode, bool>(
                "MaskNearest",
                (o, v) => o.MaskModel.Nearest = v,
                o => o.MaskModel.Nearest,
                false
            );
            // Chains to RenderStatesNode.RegisterProperties, so the properties registered by
            // RenderStatesNode are added to this map.
            return RenderStatesNode.RegisterProperties(map);
        }

        public MaskModelNode(Game game, int capacity = 0) 
            : base(game, capacity)
        {
            MaskModel = new MaskModel();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // In the sync path the flag is set after base initialization; in the async override it
            // is set before the base task starts.
            MaskModel.Flags |= BaseModelFlags.RecalculateWorldParams;
        }

        protected override Task OnInitializeAsync()
        {
            MaskModel.Flags |= BaseModelFlags.RecalculateWorldParams;
            return base.OnInitializeAsync();
        }

        protected override void OnActiveChanged()
        {
            MaskModel.Flags |= BaseModelFlags.RecalculateWorldParams;
            base.OnActiveChanged();
        }

        /// <summary>
        /// Substitutes a working model array in which the mask occupies its slot, so the base
        /// update sees this node's mask instead of any mask passed in from above.
        /// </summary>
        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            // Copies into the node's own _customModels rather than writing into the caller's
            // array.
            _customModels.CopyFrom(customModels);
            // MaskModel.IntType is the slot index for mask models, so any mask already in the
            // copied array at that index is replaced.
            _customModels[MaskModel.IntType] = MaskModel;
            base.Update(time, transformModel, _customModels);
            // Runs after base.Update, so it reads whatever TransformModel the base update leaves.
            MaskModel.CalculateWorldParams(TransformModel);
        }

        /// <summary>
        /// Passes the node's _customModels to the base, not the customModels argument, then
        /// recomputes the mask's world parameters from TransformModel in the same way Update does.
        /// </summary>
        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            base.CalculateModels(transformModel, _customModels);
            MaskModel.CalculateWorldParams(TransformModel);
        }
    }
}
