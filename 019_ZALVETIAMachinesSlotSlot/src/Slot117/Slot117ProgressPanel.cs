/*
 * Updates a progress bar after each spin. It finds progress icons on the reels and orders them by
 * descending DrawableIndex. It then wraps the server's progress by the bar size and decides the
 * shown value and the icons that feed the animation. Current keeps the shown value between spins.
 * A spin that fills the bar sets Current to the size and flags the bonus, and the next spin drops
 * it to the wrapped value. GetCurrentIcons chooses the icons for a filling spin or for the spin
 * after a full bar.
 */
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
  class Slot117ProgressPanel : Components.ProgressPanel.ProgressPanel
  {
    public Slot117ProgressPanel(IProgressPanelView view, List<int> progressIcons) : base(view, progressIcons)
    {
    }

    public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult,
      ProgressiveState progressiveState)
    {
      var result = new ProgressResult();

      var icons = spinResult.FindIcons(_progressIcons);
      icons.Sort((a, b) => b.DrawableIndex.CompareTo(a.DrawableIndex));

      // Example: with size 10, server progress 13 gives 3, and server progress 10 gives 0.
      var progress = progressiveState.currentProgress % progressiveState.progressiveSize;
      List<IconIndex> currentIcons;
      // A bar told full again on the spin after a full one was filled from empty.
      if (Current == progressiveState.progressiveSize && progressiveState.currentProgress == progressiveState.progressiveSize)
        Current = 0;
      if (Current != progressiveState.progressiveSize)
      {
        // A wrapped value below the shown one, or the server's full mark (the size itself, 0 round
        // it), means the bar filled this spin: it is shown full first and the bonus is flagged.
        if (Current > progress || progressiveState.currentProgress == progressiveState.progressiveSize)
        {
          result.IsBonus = true;
          currentIcons = GetCurrentIcons(icons, progressiveState.progressiveSize, progressiveState.currentProgress,
            progress, true);
          Current = progressiveState.progressiveSize;
        }
        else
        {
          Current = progress;
          currentIcons = icons;
        }
      }
      else
      {
        // The bar was full on the last spin, so only the icons toward the new wrapped value are
        // animated, and then Current drops to that value.
        currentIcons = GetCurrentIcons(icons, progressiveState.progressiveSize, progressiveState.currentProgress,
          progress, false);
        Current = progress;
      }

      await _view.IncrementProgress(Current, progressiveState.progressiveSize,
        progressiveState.coinsPrizePool, currentIcons);

      return result;
    }

    private List<IconIndex> GetCurrentIcons(List<IconIndex> icons, int progressiveSize, int currentProgress, int next,
      bool fromBegin)
    {
      // With no icon of DrawableIndex 17, a filling spin skips the first next icons (5 icons with
      // next 2 leave the last 3), and the spin after a full bar takes the first next ones.
      if (!icons.Exists(icon => icon.DrawableIndex == 17))
      {
        if (fromBegin)
          return icons.Skip(next).ToList();
        return icons.Take(next).ToList();
      }

      var result = new List<IconIndex>();
      if (Current != progressiveSize)
      {
        // Example: size 20 and Current 12 give leftToFinish 8, so 8-5+1 = 4 icons are taken; a
        // leftToFinish of 5 or less keeps only the first icon.
        var leftToFinish = progressiveSize - Current;
        if (leftToFinish <= 5)
          return new List<IconIndex> {icons[0]};
        return icons.Take(leftToFinish - 5 + 1).ToList();
      }

      // Walks from the end and adds one icon per remaining unit of next, so the last next icons
      // come back in reverse order, and all icons are returned when next is at least the count.
      for (var i = icons.Count - 1; i >= 0; i--)
      {
        next--;
        if (next >= 0)
          result.Add(icons[i]);
      }

      return result;
    }
  }
}
