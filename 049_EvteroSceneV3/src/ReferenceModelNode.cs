/*
 * Publishes this node's TransformModel in the transform slot of the custom models, so descendants
 * can find it as a reference frame. The caller's array is copied first, which leaves the models
 * seen by siblings unchanged.
 */
using Evtero.Models;

namespace Evtero.Scene.V3 {
  public class ReferenceModelNode : ContainerNode {
    private readonly AbstractModel[] _customModels;

    public ReferenceModelNode(Game game, int capacity = 0)
      : base(game, capacity)
    {
      _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
    }


    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
      _customModels.CopyFrom(customModels);
      _customModels[TransformModel.IntType] = TransformModel;

      base.Update(time, transformModel, _customModels);
    }
  }
}
