/*
 * Implicit values: Up is 0, MaxedOut 1 and Disabled 2.
 */
namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public enum PetTreatsButtonState
    {
        Up,
        MaxedOut,
        Disabled
    }
}
