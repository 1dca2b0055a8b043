/*
 * Holds a SoundModel and hands it down to child nodes as their parent sound model. On both Update
 * and CalculateModels the incoming per-type model array is copied into this node's own array.
 * World sound parameters are then derived from the parent SoundModel found in that array, or from
 * SoundModel.Identity when the slot holds none. Finally the SoundModel slot is replaced with this
 * node's model before the array reaches the base container, so the caller's array is never written
 * here.
 */
using Evtero.AudioPlayers;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Models;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class SoundModelNode : ContainerNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        /// <summary>
        /// Private array allocated once per node, so that overwriting the SoundModel slot affects
        /// only this node's subtree and not its siblings.
        /// </summary>
        private readonly AbstractModel[] _customModels;

        public readonly SoundModel SoundModel;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SoundModelNode, float>("Volume", (o, v) => o.SoundModel.Volume = v, o => o.SoundModel.Volume, 1.0f);

            return AbstractNode.RegisterProperties(map);
        }

        public SoundModelNode(Game game, int capacity = 0)
            : base(game, capacity)
        {
            SoundModel = new SoundModel();
            // Sized to the default registrator's model count, so every model type index,
            // SoundModel.IntType included, has a slot.
            _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            _customModels.CopyFrom(customModels);

            SoundModel.CalculateWorldParams(_customModels[SoundModel.IntType] as SoundModel ?? SoundModel.Identity);
            // This must run after CalculateWorldParams, which still needs the parent's model from
            // this slot.
            _customModels[SoundModel.IntType] = SoundModel;

            base.Update(time, transformModel, _customModels);
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            _customModels.CopyFrom(customModels);

            SoundModel.CalculateWorldParams(_customModels[SoundModel.IntType] as SoundModel ?? SoundModel.Identity);
            _customModels[SoundModel.IntType] = SoundModel;

            base.CalculateModels(transformModel, _customModels);
        }
    }
}
