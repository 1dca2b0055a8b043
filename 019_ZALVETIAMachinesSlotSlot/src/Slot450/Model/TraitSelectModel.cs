namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model
{
    /// <summary>
    /// An answer's trait selection, as the spin model reads it; nothing reads its members, so it holds none. Its
    /// model imports it from ZALVETIA.Machines.Slot.Slot.Shared.Content.Model, a namespace no file holds: one there
    /// would hide the machines' own imports of ZALVETIA.Machines.Shared (421's, 67's), so it stands beside its reader.
    /// </summary>
    public class TraitSelectModel
    {
    }
}
