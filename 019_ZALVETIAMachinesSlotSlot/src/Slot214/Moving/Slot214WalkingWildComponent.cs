/*
 * Drives the Slot214 walking-wild display. Sticky positions from each response are sorted into two
 * character lists, shown on the reels, then animated off on the next spin request. Where the
 * response holds the collide icon, a collision animation replaces the characters after a
 * frame-pulse timer delay. OnInitGame and OnMakeRequest fill the shared lists. Run shows them at
 * once when there is no collision; otherwise the timer callback shows them, and every step is
 * gated by the detector passed in.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot182.Bugs;
using ZALVETIA.Machines.Slot.Slot.Slot214.Moving;
using ZALVETIA.Machines.Slot.Components;
using Evtero;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    class Slot214WalkingWildComponent : ListenerSlotComponent, IRunnerComponent, IListener<FreeSpins.End>
    {
        private readonly string _sceneId;
        private readonly IActivityEngineDetector _detector;
        private readonly int _collideIconId;
        private readonly int _moveToCollideDelay;

        private readonly ReplaceableIconFactory _iconFactory = new ReplaceableIconFactory(10);
        /// <summary>
        /// Reel positions, numbered reel + line * 10, of character icons on screen; a position can
        /// be in both lists.
        /// </summary>
        private readonly IList<int> _sherlockIconsOnReels = new List<int>();
        private readonly IList<int> _ireneIconsOnReels = new List<int>();

        private Slot214FeatureSoundsController _soundController;
        private IMovableIconsController _sherlockIconsController;
        private IMovableIconsController _ireneIconsController;
        private IMovableIconsController _bothIconsController;

        /// <summary>
        /// Collide icons from the latest spin request, kept until the next request so
        /// HideCollideIcons can remove them and ShowCharacterIcons can skip their positions.
        /// </summary>
        private IList<ReplaceableIcon> _collides = new List<ReplaceableIcon>();
        private GameTimer _timer;

        public Slot214WalkingWildComponent(string sceneId, IActivityEngineDetector detector, int collideIconId, int moveToCollideDelay)
        {
            _sceneId = sceneId;
            _detector = detector;
            _collideIconId = collideIconId;
            _moveToCollideDelay = moveToCollideDelay;
        }

        public override void Initialize()
        {
            var scene = MachineEnvironment.SlotScene.FindById<Evtero.Scene.V3.AbstractNode>(_sceneId);

            _sherlockIconsController = new SherlockIconsController(scene, new CharacterNameConvention("sherlock"));
            _sherlockIconsController.Initialize();

            _ireneIconsController = new IreneIconsController(scene, new CharacterNameConvention("irene"));
            _ireneIconsController.Initialize();

            // The collision animations use the SherlockIconsController type with the collision
            // name convention.
            _bothIconsController = new SherlockIconsController(scene, new CharacterNameConvention("collision"));
            _bothIconsController.Initialize();

            _soundController = new Slot214FeatureSoundsController(scene);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnInitGame;
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnInitGame;
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
            }
            base.Unsubscribe();
        }

        /// <summary>
        /// A null or empty sticky list means no character is on the reels.
        /// </summary>
        public bool IsActive(List<int> stickies)
        {
            return stickies != null && stickies.Count != 0;
        }

        private void OnInitGame(SpinResponse current, SpinResponse previous)
        {
            // On game load, icons are only restored when stickies exist and the detector reports
            // the engine active.
            if (!IsActive(current.StickyIndexes) || !_detector.IsActive(current.ViewReels, current, previous))
                return;

            FillCharacterIcons(current);
            ShowCharacterIcons();
        }

        private void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (!_detector.IsActive(current.ViewReels, current, previous))
                return;

            // Removes the previous spin's collision icons before the characters move.
            HideCollideIcons();

            if (!_sherlockIconsOnReels.IsNullOrEmpty() || !_ireneIconsOnReels.IsNullOrEmpty())
            {
                _soundController.PlayMoveSound();
            }

            // Each list is emptied after its move and leave animations, so the refill below starts
            // from nothing.
            MoveCharacterIcons(_sherlockIconsController, _sherlockIconsOnReels);
            MoveCharacterIcons(_ireneIconsController, _ireneIconsOnReels);

            // Collide positions come from CurrentResponse and are wrapped by the icon factory for
            // the change animation.
            _collides = CurrentResponse.FindIcons(_collideIconId).Select(x => _iconFactory.Create(x, _collideIconId)).ToList();

            // With collisions, showing the icons waits for the timer, and Run skips its own
            // refresh.
            if (!_collides.IsNullOrEmpty())
            {
                CreateTimer();
            }

            // Refills the cleared lists from the new stickies, ready for Run or the timer to show
            // them.
            if (IsActive(current.StickyIndexes))
            {
                FillCharacterIcons(current);
            }
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (!_detector.IsActive(CurrentResponse.ViewReels, CurrentResponse, PreviousResponse))
                return;

            // Plays the start sound only on the spin where respins begin, e.g. a previous count of
            // 0 and a current count of 3.
            if (CurrentResponse.ReSpinCount > 0 && PreviousResponse.ReSpinCount == 0)
            {
                _soundController.PlayFeatureStartSound();
            }

            // Without collisions the icons are shown here; otherwise ShowCollideIcons refreshes
            // them once the delay ends.
            if (_collides.IsNullOrEmpty())
            {
                RefreshCharacterIcons();
            }
        }

        private void RefreshCharacterIcons()
        {
            HideCharacterIcons();
            ShowCharacterIcons();
        }

        private void CreateTimer()
        {
            _timer = new GameTimer(_moveToCollideDelay, MachineEnvironment.Game.FramePulse);
            _timer.Elapsed += ShowCollideIcons;
        }

        private void ShowCollideIcons()
        {
            // Unsubscribing first makes this handler run once per timer.
            _timer.Elapsed -= ShowCollideIcons;
            // The refresh runs before the collision animations, and ShowCharacterIcons leaves
            // collide positions empty for them.
            RefreshCharacterIcons();
            _soundController.PlayCollisionSound();

            foreach (var collide in _collides)
            {
                _bothIconsController.ShowChangeAnimation(collide);
            }
        }

        private void HideCollideIcons()
        {
            foreach (var collide in _collides)
            {
                _bothIconsController.HideIconOnPosition(collide.Position);
            }
        }

        private void FillCharacterIcons(SpinResponse response)
        {
            foreach (var col in response.StickyIndexes)
            {
                // Positions decode as reel = p % 10 and line = p / 10. An icon of 2 or 21 goes to
                // the first list, 15 or 22 to the second, and anything else to both.
                if (IsCharacterIcon(response.ViewReels, col, new[] {2, 21}))
                {
                    _sherlockIconsOnReels.Add(col);
                    continue;
                }
                if (IsCharacterIcon(response.ViewReels, col, new[] {15, 22}))
                {
                    _ireneIconsOnReels.Add(col);
                    continue;
                }
                _sherlockIconsOnReels.Add(col);
                _ireneIconsOnReels.Add(col);
            }
        }

        private bool IsCharacterIcon(List<List<int>> icons, int position, IEnumerable<int> characterIconIds)
        {
            // Example: position 23 reads ViewReels[3][2].
            return characterIconIds.Contains(icons[position % 10][position / 10]);
        }

        private void MoveCharacterIcons(IMovableIconsController controller, IList<int> icons)
        {
            foreach (var icon in icons)
            {
                controller.ShowMoveAnimation(icon);
            }
            // The leave animation receives the whole list before it is cleared.
            controller.ShowLeaveAnimation(icons);
            icons.Clear();
        }

        private void ShowCharacterIcons()
        {
            var collides = _collides.Select(x => x.Position).ToList();

            // Positions taken by a collision are excluded so character and collision icons do not
            // overlap.
            _sherlockIconsController.ShowIconsOnPosition(_sherlockIconsOnReels.Except(collides).ToList());
            _ireneIconsController.ShowIconsOnPosition(_ireneIconsOnReels.Except(collides).ToList());
        }

        private void HideCharacterIcons()
        {
            // Hides positions 0 through 29 on both controllers, whether or not they are tracked.
            for (int i = 0; i < 30; i++)
            {
                _sherlockIconsController.HideIconOnPosition(i);
                _ireneIconsController.HideIconOnPosition(i);
            }
        }

        public void Handle(FreeSpins.End message)
        {
            // With the lists cleared, the next spin request has nothing to move and plays no move
            // sound.
            RemoveIcons();
        }

        private void RemoveIcons()
        {
            _sherlockIconsOnReels.Clear();
            _ireneIconsOnReels.Clear();
        }

        public override void Deinitialize()
        {
            // The timer is null until the first collision, which the conditional call covers.
            _timer?.Stop();
            base.Deinitialize();
        }
    }
}
