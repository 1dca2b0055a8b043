/*
 * Random-wild feature that runs after every stop whatever the free-spins type, and is skipped when
 * the spin won nothing. It darkens the slot with a fader, lifts the icon animation holder between
 * the fader and the slot border, and plays the border's "in" state. It then transforms the random
 * wilds, fades back out, and waits for the bell's "anim" state before restoring visibility and
 * draw order. It also sets the bell's state on entering free spins and on leaving the end of free
 * spins, and its wilds are not reset when free spins end.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestRandomWildsComponent : BeerFestBaseWildsComponent
    {
        private SceneObject _bell;
        private SceneObject _iconsAnimHolder;
        private FaderSceneObject _fader;
        private SceneObject _border;

        private int _iconsNormalDrawOrder;
        private int _workDrawOrder;
        private ActionActivator _activator;

        /// <summary>
        /// Offset added to draw orders to lift the bell and the working layer above their normal
        /// positions.
        /// </summary>
        private const int DRAW_ORDER_UPPER = 100;

        private const string FADE_IN = "in";
        private const string FADE_OUT = "out";

        protected override int WildIndex => BeerFestConstants.RANDOM_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.RANDOM_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.None;

        protected override bool IsRun(BeerFestFreeSpinsType currentFreeSpinsType)
        {
            return true;
        }

        /// <summary>
        /// Left empty so that random wilds are not reset to the ordinary icon at the end of free
        /// spins.
        /// </summary>
        protected override void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {

        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // The fade animations are driven by the game's frame pulse through this activator.
            _activator = new ActionActivator(context.Game.FramePulse);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndOfFreeSpins.Exited += EndOfFreeSpinsOnExited;
            GameStateMachine.FreeSpin.Entered += FreeSpinOnEntered;
        }

        public override void Initialize()
        {
            base.Initialize();

            _bell = _slotScene.BfSearch<SceneObject>("bell");
            _iconsAnimHolder = _slotScene.BfSearch<SceneObject>("anim_icons_holder");
            _border = _slotScene.BfSearch<SceneObject>("top_slot");

            // Layering example: with the border at 10, the working order is 110, the border moves
            // to 111, the fader to 109 and, during the feature, the icon holder to 110. This keeps
            // the fader below the animated icons and the icons below the border.
            _bell.DrawOrder += DRAW_ORDER_UPPER;
            _iconsNormalDrawOrder = _iconsAnimHolder.DrawOrder;
            _workDrawOrder = _border.DrawOrder + DRAW_ORDER_UPPER;
            _border.DrawOrder = _workDrawOrder + 1;


            var slotScene = _slotScene.Game;
            var parentForFader = _bell.Parent;

            // The fader's duration matches the border's "in" state, so darkening and the border
            // animation take the same time.
            var fadeOutDelay = _border.FindStateDuration(FADE_IN);

            _fader = new FaderSceneObject(slotScene).WithDuration(fadeOutDelay);
            parentForFader.AddChild(_fader);
            _fader.DrawOrder = _workDrawOrder - 1;
            // The fader stays hidden until FeatureAnimation shows it.
            _fader.SetVisibility(false);

            _additionalSound = (_sounds.BfSearch<SceneObject>("special_feature").Children[0] as SoundPlayerSceneObject);
        }

        private void FreeSpinOnEntered()
        {
            _bell.PostStateMachineEvent("dis");
        }

        private void EndOfFreeSpinsOnExited()
        {
            _bell.PostStateMachineEvent("default");
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.Exited -= EndOfFreeSpinsOnExited;
                GameStateMachine.FreeSpin.Entered -= FreeSpinOnEntered;
            }
        }

        protected override async Task FeatureAnimation(List<Evtero.Entities.Entity> entities, SpinResponse response)
        {
            // No animation plays when the spin paid nothing, even if random wilds were found.
            if (_cancellationTokenSource.Token.IsCancellationRequested || response.WinAmount == 0) return;

            // The bell animation is started without waiting and is awaited only at the end, so it
            // runs alongside the rest of the sequence.
            var bellTask = _bell.PostStateMachineEventAsync("anim");

            _fader.SetVisibility(true);
            _iconsAnimHolder.DrawOrder = _workDrawOrder;

            _additionalSound.Play();

            //Запускаем затемнение слота
            _activator.Action = _fader.GetShowFadeAnimation();
            _activator.Start();
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            await _border.PostStateMachineEventAsync(FADE_IN);
            // The ordinary icon's sound plays only if the icon model returned one.
            _iconSound?.Play();
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            await TransformationIcon(entities);
            // The show animation is stopped before the hide animation takes its place on the same
            // activator.
            _activator.Stop();

            _activator.Action = _fader.GetHideFadeAnimation();
            _activator.Start();

            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            await _border.PostStateMachineEventAsync(FADE_OUT);
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            await bellTask;

            // Restores the visibility and layering from before the feature once the bell animation
            // has finished.
            _fader.SetVisibility(false);
            _iconsAnimHolder.DrawOrder = _iconsNormalDrawOrder;
        }
    }
}
