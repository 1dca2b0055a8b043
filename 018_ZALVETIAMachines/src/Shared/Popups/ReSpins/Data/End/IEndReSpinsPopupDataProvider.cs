namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End
{
    /// <summary>
    /// A machine's data for its re-spins' end popup, read from its last answer.
    /// </summary>
    public interface IEndReSpinsPopupDataProvider
    {
        EndReSpinPopupDto GetPopupData();
    }
}
