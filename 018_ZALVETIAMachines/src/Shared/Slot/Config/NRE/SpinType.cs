namespace ZALVETIA.Machines.Shared.Slot.Config.NRE
{
    /// <summary>
    /// The kinds of spin a MAAS machine keys its spin action providers by (its stop worker takes the provider of its
    /// kind). The names are those the machines' modules key by (411's its regular stop by WHERE_REGULAR); their values are no server's.
    /// </summary>
    public enum SpinType
    {
        Default,
        Regular,
        RegularSpin,
        Respin,
        Bonus,
        KSRegularGame,
        KSFreeGame,
        WHERE_REGULAR,
    }
}
