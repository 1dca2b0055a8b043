using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>A progress panel: the progress a machine's icons bring after each spin, shown on its view.</summary>
    public interface IProgressPanel
    {
        void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment);

        /// <summary>Finds the view's panel in the game's scene before the game starts (see ProgressPanelView.FindPanel).</summary>
        void FindPanel(MachineEnvironment machineEnvironment);

        /// <summary>Shows the spin's progress; tells whether the panel filled (its bonus is due).</summary>
        Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState);

        /// <summary>Starts the panel over, at 0 of a new size.</summary>
        void Reset(int size);

        void SetLock(bool isLocked);

        void SkipAnimation();
    }

    /// <summary>
    /// The progress panel over its view: the progress is the server's current progress within the
    /// panel's size (23 of 10 shows 3); a value below the one shown, or the server's full mark (the
    /// size itself), means the bar filled this spin, so it is shown full and the bonus is due. The icons that bring progress are the spin's progress icons.
    /// </summary>
    public class ProgressPanel<TProgressPanelView> : IProgressPanel where TProgressPanelView : IProgressPanelView
    {
        protected readonly TProgressPanelView _view;
        protected readonly List<int> _progressIcons;

        public ProgressPanel(TProgressPanelView view, List<int> progressIcons)
        {
            _view = view;
            _progressIcons = progressIcons;
        }

        /// <summary>The progress shown.</summary>
        protected int Current { get; set; }

        /// <summary>
        /// Whether a spin that fills the bar leaves out its first icons, as many as the progress it starts
        /// the next bar with (Slot156's panels read it so; a panel whose every icon flies says false).
        /// </summary>
        protected virtual bool IsNeedSkipNextIcon => true;

        public virtual void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment)
        {
            _view.Initialize(new ProgressPanelViewParameters(machineEnvironment));
            if (progressiveState == null)
            {
                return;
            }

            Current = progressiveState.currentProgress % progressiveState.progressiveSize;
            _view.InitProgress(Current, progressiveState.progressiveSize, progressiveState.coinsPrizePool);
        }

        public void FindPanel(MachineEnvironment machineEnvironment)
        {
            (_view as ProgressPanelView)?.FindPanel(machineEnvironment.GameScene);
        }

        public virtual async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState)
        {
            var next = progressiveState.currentProgress % progressiveState.progressiveSize;
            var result = new ProgressResult { IsBonus = Current > next || progressiveState.currentProgress == progressiveState.progressiveSize };
            Current = result.IsBonus ? progressiveState.progressiveSize : next;

            var icons = FindProgressIcons(spinResult);
            if (result.IsBonus && IsNeedSkipNextIcon)
            {
                icons = icons.Skip(next).ToList();
            }

            await _view.IncrementProgress(Current, progressiveState.progressiveSize, progressiveState.coinsPrizePool, icons);

            // A full bar starts over once shown.
            if (result.IsBonus)
            {
                Current = next;
            }

            return result;
        }

        public virtual void Reset(int size)
        {
            Current = 0;
        }

        public virtual void SetLock(bool isLocked)
        {
            _view.SetActive(!isLocked);
        }

        public virtual void SkipAnimation()
        {
            _view.Skip();
        }

        /// <summary>The spin's progress icons (the view's rows hold the reels' icons: viewReels[row][reel]).</summary>
        protected List<IconIndex> FindProgressIcons(SpinResult spinResult)
        {
            var icons = new List<IconIndex>();
            var viewReels = spinResult.viewReels;
            for (var line = 0; viewReels != null && line < viewReels.Count; line++)
            {
                for (var reel = 0; reel < viewReels[line].Count; reel++)
                {
                    if (_progressIcons.Contains(viewReels[line][reel]))
                    {
                        icons.Add(new IconIndex(reel, line, viewReels[line][reel]));
                    }
                }
            }

            return icons;
        }
    }

    /// <summary>A progress panel over any view.</summary>
    public class ProgressPanel : ProgressPanel<IProgressPanelView>
    {
        public ProgressPanel(IProgressPanelView view, List<int> progressIcons) : base(view, progressIcons)
        {
        }
    }
}
