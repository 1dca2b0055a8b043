/*
 * Quest win popup that finds its "monster" node after base initialization. SetMonster then
 * switches that node to a monster chosen by id through its state machine.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common.Scene.Resources.Slot;

    [SlotResource("slot/popups/monopoly/popup_quest.object")]
    public class MonopolyMonsterWinPopup : MonopolyWinPopup
    {
        private AbstractNode _monster;

        public MonopolyMonsterWinPopup(ContainerNode node)
            : base(node) { }

        public override void PostInitialize()
        {
            base.PostInitialize();
            this._monster = this.FindById<AbstractNode>("monster");
        }

        public void SetMonster(int id)
        {
            // PostInitialize must have run first, or _monster is still null; SetMonster(4) posts
            // "monster_4".
            this._monster.PostStateMachineEvent($"monster_{id}");
        }
    }
}
