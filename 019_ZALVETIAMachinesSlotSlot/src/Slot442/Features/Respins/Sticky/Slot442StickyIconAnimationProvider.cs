/*
 * SetStatic and SetLinkedAsync record a CurrentState on the control, and that recorded state later
 * chooses which upgrade animation UpgradeAction and SurroundingUpgradeAction build. They must
 * therefore run before those calls for the right variant to play. An icon counts as an upgrade
 * icon when its drawable index equals the config's UpgradeIcon or appears in UpgradeIcons.
 * LandingAsync decides gold or plain landing from that test on the icon index, not from the stored
 * state. The asynchronous methods run their action on the frame pulse and honour the token.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    /// <summary>
    /// The sticky icons' looks: an upgrade icon is
    /// gold, a re-spins plus icon a plus, the others plain; a linked icon keeps its linked look, and each upgrade plays
    /// the state of the icon's look.
    /// </summary>
    public class Slot442StickyIconAnimationProvider : ISlot442StickyIconAnimationProvider
    {
        private readonly Slot442IconsConfig _iconsConfig;
        private readonly IFramePulse _framePulse;

        public Slot442StickyIconAnimationProvider(Slot442MainConfig mainConfig, IFramePulse framePulse)
        {
            // Only the Icons section of the main config is kept.
            _iconsConfig = mainConfig.Icons;
            _framePulse = framePulse;
        }

        public void SetStatic(Slot442StickyIconUiControl uiControl, IconIndex iconIndex)
        {
            // The upgrade test comes first, so an icon listed both as an upgrade icon and in
            // RespinPlusIcons gets the gold look.
            if (IsUpgradeIcon(iconIndex.DrawableIndex))
            {
                uiControl.CurrentState = Slot442StickyIconDefaultState.GoldStatic;
                uiControl.SetGoldStatic();
            }
            else if (_iconsConfig.RespinPlusIcons?.Contains(iconIndex.DrawableIndex) == true)
            {
                uiControl.CurrentState = Slot442StickyIconDefaultState.PlusStatic;
                uiControl.SetPlusStatic();
            }
            else
            {
                uiControl.CurrentState = Slot442StickyIconDefaultState.Static;
                uiControl.SetStatic();
            }
        }

        public void SetCreditValue(Slot442StickyIconUiControl stickyIconUiControl, long value) =>
            stickyIconUiControl.SetCreditValue(value);

        public Task SetLinkedAsync(Slot442StickyIconUiControl stickyIconUiControl, bool isPlayAnimation, CancellationToken token)
        {
            // The state is set before the animation starts, so a cancelled link animation still
            // leaves the control marked as linked.
            stickyIconUiControl.CurrentState = Slot442StickyIconDefaultState.LinkStatic;
            return _framePulse.StartActionSafeAsync(stickyIconUiControl.LinkAction(isPlayAnimation), token).WithCancellation(token);
        }

        /// <summary>
        /// Only GoldStatic picks the gold upgrade. PlusStatic, Static and LinkStatic all get the
        /// plain UpgradeAction.
        /// </summary>
        public AbstractIntervalAction UpgradeAction(Slot442StickyIconUiControl stickyIconUiControl) =>
            stickyIconUiControl.CurrentState == Slot442StickyIconDefaultState.GoldStatic
                ? stickyIconUiControl.GoldUpgradeAction()
                : stickyIconUiControl.UpgradeAction();

        public AbstractIntervalAction SurroundingUpgradeAction(Slot442StickyIconUiControl stickyIconUiControl,
            IconIndex upgradedCreditIconIndex, string direction, long upgradedCreditValue)
        {
            AbstractIntervalAction upgrade;
            // PlusStatic and Static share the default branch, so a plus icon upgrades like a plain
            // one here.
            switch (stickyIconUiControl.CurrentState)
            {
                case Slot442StickyIconDefaultState.LinkStatic:
                    upgrade = stickyIconUiControl.SurroundingUpgradeLinkedCreditAction(direction);
                    break;
                case Slot442StickyIconDefaultState.GoldStatic:
                    upgrade = stickyIconUiControl.SurroundingUpgradeGoldCreditAction(direction);
                    break;
                default:
                    upgrade = stickyIconUiControl.SurroundingUpgradeCreditAction(direction);
                    break;
            }

            // The new credit value is written only after the upgrade animation ends. Example: with
            // upgradedCreditValue 500, the old value stays visible until the animation finishes,
            // then 500 is shown.
            return new SequenceInterval(upgrade,
                new FuncIntervalAction(() => stickyIconUiControl.SetCreditValue(upgradedCreditValue), true));
        }

        public AbstractIntervalAction PlusAwardAction(Slot442StickyIconUiControl stickyIconUiControl) =>
            stickyIconUiControl.PlusAwardAction();

        public Task LandingAsync(Slot442StickyIconUiControl stickyIconUiControl, IconIndex iconIdex, CancellationToken token)
        {
            // The choice is made again from the icon index, so it holds even before SetStatic has
            // given the control a state.
            var landing = IsUpgradeIcon(iconIdex.DrawableIndex)
                ? stickyIconUiControl.GoldLandingAction()
                : stickyIconUiControl.LandingAction();
            return _framePulse.StartActionSafeAsync(landing, token).WithCancellation(token);
        }

        /// <summary>
        /// When UpgradeIcons is null, only the single UpgradeIcon counts.
        /// </summary>
        private bool IsUpgradeIcon(int iconId) =>
            iconId == _iconsConfig.UpgradeIcon || _iconsConfig.UpgradeIcons?.Contains(iconId) == true;
    }
}
