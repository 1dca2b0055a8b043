/*
 * Movement styles; Jump has underlying value 0, Smoothly has 1.
 */
namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character
{
    public enum MovingType
    {
        Jump,
        Smoothly
    }
}
