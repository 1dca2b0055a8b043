using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Icons
{
    /// <summary>
    /// Slot377's engines' icon enumerators: each engine's, its view's rows reversed as the start's initial reels give
    /// them (as 417's, whose module the machine's derives from). Its module gives it as the slot's icon enumerator too,
    /// and its builder lists it again under its own name, so it sets the enumerators up once.
    /// </summary>
    public class Slot377EnumeratorComponent : MultiEngineModifiableIconEnumeratorComponent
    {
        public Slot377EnumeratorComponent() : base(new ReverseViewReelsModifier(), new NullViewReelsModifier())
        {
        }

        public override void ProcessEnvironment()
        {
            if (_multiEnvironment != null)
            {
                return;
            }
            base.ProcessEnvironment();
        }
    }
}
