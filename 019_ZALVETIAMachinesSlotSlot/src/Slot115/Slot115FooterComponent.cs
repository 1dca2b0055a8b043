using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// 115's footer (its builder's parameters ask for the simple footer): the framework's footer, as no
    /// file gives it more.
    /// </summary>
    internal class Slot115FooterComponent : FooterComponent
    {
    }
}
