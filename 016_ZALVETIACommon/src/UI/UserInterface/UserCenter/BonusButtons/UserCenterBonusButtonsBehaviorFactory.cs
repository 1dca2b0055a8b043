/*
 * Chooses how the bonus buttons behave from the exact flag combination and the number of buttons.
 * A single Awm or Gw flag pins that button only when there are exactly two buttons. Either Ttb
 * flag alone pins the Ttb button. Everything else rotates.
 */
namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class UserCenterBonusButtonsBehaviorFactory
  {
    public IUserCenterBonusButtonsBehavior GetBehavior(BonusButtonsBehaviorFlags stateMask, int buttonsCount)
    {
      switch (stateMask)
      { 
        case BonusButtonsBehaviorFlags.Awm:
          // With exactly two buttons, the Awm button becomes the fixed default. Any other count,
          // for example three, gets rotation instead.
          return buttonsCount == 2 ? new AwmPriorityBehavior() : (IUserCenterBonusButtonsBehavior) new RotationBehavior();
        case BonusButtonsBehaviorFlags.Gw:
          return buttonsCount == 2 ? new GwPriorityBehavior() : (IUserCenterBonusButtonsBehavior) new RotationBehavior();
        case BonusButtonsBehaviorFlags.TtbFree:
        case BonusButtonsBehaviorFlags.TtbOwning: 
          return new TtbPriorityBehavior();
        // Combined masks must match exactly. Any other combination, such as TtbFree together with
        // Gw, falls through to the default rotation.
        case BonusButtonsBehaviorFlags.TtbOwning | BonusButtonsBehaviorFlags.Gw:
        case BonusButtonsBehaviorFlags.TtbOwning | BonusButtonsBehaviorFlags.Awm:
        case BonusButtonsBehaviorFlags.TtbOwning | BonusButtonsBehaviorFlags.Gw | BonusButtonsBehaviorFlags.Awm:
        case BonusButtonsBehaviorFlags.Gw | BonusButtonsBehaviorFlags.Awm:
          return new RotationBehavior();
        default:
          return new RotationBehavior();
      }
    }
  }
}
