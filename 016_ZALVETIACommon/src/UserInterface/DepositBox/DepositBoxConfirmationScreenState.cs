/*
 * Lists the two outcomes passed to the try-again screen's Init, with unsuccessful as the zero
 * default.
 */
namespace ZALVETIA.Common.UserInterface.DepositBox
{
    public enum DepositBoxConfirmationScreenState
    {
        unsuccessful,
        successful
    }
}
