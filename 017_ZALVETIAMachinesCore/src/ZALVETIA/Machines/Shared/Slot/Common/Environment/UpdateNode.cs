/*
 * A scene node that also carries a plain list of updatables. Each scene update first calls Update
 * on every list entry, in list order, and then continues with the node's base update.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Models;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Common.Environment
{
    public class UpdateNode : AbstractNode, IUpdatableCollection
    {
        public List<IUpdatable> UpdateList { get; } = new List<IUpdatable>();

        public UpdateNode(Game game) : base(game) { }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            foreach (var upd in UpdateList)
                upd.Update(time);

            base.Update(time, transformModel, customModels);
        }
    }
}
