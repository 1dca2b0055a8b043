namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// The auto spins' listener under the name machines 113 and 120 give it: what made theirs their own stands in no
    /// file, so it runs the auto spins as the common one does.
    /// </summary>
    public class CustomAutoSpinsListener : AutoSpinGameLogicComponentListener
    {
        public CustomAutoSpinsListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }
    }
}
