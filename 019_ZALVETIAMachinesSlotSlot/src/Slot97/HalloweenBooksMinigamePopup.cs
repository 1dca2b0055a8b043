/*
 * Runs a pick-a-book minigame popup. ConfigurePopupComponents shows the pool size before any pick,
 * and the bg sounds start once the "intro" state's enter action finishes. On a click, the picked
 * book shows its multiplier and a particle flies from it to the total-win object, which then shows
 * the progressive prize. The finish sequence then reveals and dims the other books, waits, stops
 * the bg sounds and publishes the results through the public properties.
 */
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using MigrationExt = ReelsEngine.V2ToV3Migration.GameComponentExtensions;
using V2ToV3Migration = ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using SceneObject = Evtero.Scene.V2.SceneObject;
using MoveToObject = Evtero.Actions.Interval.MoveToObject;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    public class HalloweenBooksMinigamePopup : ScatterMinigamePopup
    {
        /// <summary>
        /// Milliseconds, because it is used as the particle's DurationInMilliseconds.
        /// </summary>
        private const int FLY_DURATION = 700;
        private const int SHOW_WIN_POPUP_DELAY = 3000;

        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dimmed";
        private const string FLY_STATE = "fly";
        private const string DEFAULT_STATE = "default";

        private const string TOTAL_WIN_OBJECT = "total_win";
        private const string FLY_PARTICAL = "fly_partical";
        private const string TOTAL_WIN_TEXT = "totalwin_text";
        private const string BG_SOUNDS = "bg_sounds";
        private const string BG_SPEAK_SOUND = "shoose_a_book";
        private const string PLAY_STATE = "play";
        private const string BOOK_SOUNDS = "sounds_books";
        private const string DOWN_STATE = "down";
        private const string PARTICLE_SOUND = "partkl_sound";

        private const string SCENE_PATH = "slot/popups/progressbar/multiplayer/scene.object";
        /// <summary>
        /// Stored by ConfigurePopupComponents and copied to WinAmount only at the end of
        /// ProcessFinishSequence.
        /// </summary>
        private double _winAmount;
        public double ProgressiveMultiplier { get; private set; }
        public double ProgressivePrize { get; private set; }
        public double WinAmount { get; private set; }

        public HalloweenBooksMinigamePopup(IResourceFactory resourceFactory, IScatterGameRequestor scatterGameRequest, ContentSystem.Scenes.SceneVersion version) : base(resourceFactory, SCENE_PATH, scatterGameRequest, version)
        {
            InitIntroScene();
        }

        /// <summary>
        /// The handler removes itself from Done, so the background sounds start only after the
        /// first completed intro. It is declared as null first so the lambda can refer to itself.
        /// </summary>
        private void InitIntroScene()
        {
            var introState = MigrationExt.GetStateMachine(RootSceneObject).FindStateById("intro");

            System.Action onEndIntroState = null;
            onEndIntroState = () =>
            {
                introState.EnterAction.Done -= onEndIntroState;
                PlayBgSounds();
            };

            introState.EnterAction.Done += onEndIntroState;
        }

        private void PlayBgSounds()
        {
            V2ToV3Migration.GameComponentExtensions.BfSearch<SceneObject>(RootSceneObject, BG_SOUNDS)
                .PostStateMachineEvent(PLAY_STATE);
            V2ToV3Migration.GameComponentExtensions.BfSearch<SceneObject>(RootSceneObject, BG_SPEAK_SOUND)
                .PostStateMachineEvent(PLAY_STATE);
        }

        /// <summary>
        /// Looks up the multiplier by the pressed button's position in Buttons, so ScatterInfos
        /// must be in the same order as Buttons.
        /// </summary>
        protected override Task ProcessButtonClick(ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse result)
        {
            var mul = result.ScatterInfos[Buttons.IndexOf(PressedButton)].ProgressiveMultiplier;
            SetButtonText(PressedButton as Button, $"X{mul}");

            var particle = MigrationExt.BfSearch<SceneObject>(RootSceneObject, FLY_PARTICAL);
            var totalWin = MigrationExt.BfSearch<SceneObject>(RootSceneObject, TOTAL_WIN_OBJECT);
            var bookSounds = MigrationExt.BfSearch<SceneObject>(RootSceneObject, BOOK_SOUNDS);
            var particleSound = MigrationExt.BfSearch<SceneObject>(RootSceneObject, PARTICLE_SOUND);

            // The sequence runs in this order. The book sounds go "down", then after 50 ms "win".
            // The book enters "win" and the sequence waits for that state's length. The particle
            // snaps to the book in 10 ms, flies with its sound, waits 500 ms and moves to the
            // total-win object in FLY_DURATION. The total-win object then plays "win", shows the
            // prize, and the particle resets.
            var actions = new AbstractIntervalAction[]
            {
                new FuncIntervalAction(() => {bookSounds.PostStateMachineEvent(DOWN_STATE);},true),
                new EmptyIntervalAction(50),
                new FuncIntervalAction(() => {bookSounds.PostStateMachineEvent(WIN_STATE);},true),

                new FuncIntervalAction(() => { (PressedButton as SceneObject).PostStateMachineEvent(WIN_STATE); }, true),
                new EmptyIntervalAction(((PressedButton as SceneObject).FindStateDuration(WIN_STATE))),
                new MoveToObject(particle, PressedButton as SceneObject)
                {
                    DurationInMilliseconds = 10
                }.WithInterpolateFunction(Vector2D.LinearInterpolation),

                new FuncIntervalAction(()=>particle.PostStateMachineEvent(FLY_STATE), true),
                new FuncIntervalAction(()=>particleSound.PostStateMachineEvent(PLAY_STATE), true),
                new EmptyIntervalAction(500),
                new MoveToObject(particle,
                    MigrationExt.BfSearch<SceneObject>(RootSceneObject, TOTAL_WIN_OBJECT))
                { DurationInMilliseconds = FLY_DURATION }.WithInterpolateFunction(Evtero.Vector2D.LinearInterpolation),
                new FuncIntervalAction(()=>totalWin.PostStateMachineEvent(WIN_STATE),true),
                new FuncIntervalAction(() =>
                {
                    // This replaces the pool size that ConfigurePopupComponents set with the
                    // response's progressive prize.
                    totalWin.BfSearch<BitmapTextSceneObject>(TOTAL_WIN_TEXT).TextRenderer.Text =Machines.StringFormater.StringSeparatedByCommaFromNumber(result.ProgressivePrize);
                }, true),
                new FuncIntervalAction(()=>particle.PostStateMachineEvent(DEFAULT_STATE),true),
                new EmptyIntervalAction(totalWin.FindStateDuration(WIN_STATE))
            };

            return StartActionAsync(new SequenceInterval(actions));
        }

        /// <summary>
        /// Unpicked books get their multipliers from the same ScatterInfos index and are dimmed.
        /// The picked book already shows its multiplier from ProcessButtonClick.
        /// </summary>
        protected override async Task ProcessFinishSequence(ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse clickResult, int selectedIndex)
        {
            for (var i = 0; i < Buttons.Count; i++)
            {
                if (i != selectedIndex)
                {
                    SetButtonText(Buttons[i] as Button, $"X{clickResult.ScatterInfos[i].ProgressiveMultiplier}");
                    (Buttons[i] as SceneObject).PostStateMachineEvent(DIMMED_STATE);
                }
            }

            await GameTimer.Wait(SHOW_WIN_POPUP_DELAY);

            // Putting bg_sounds back into the default state ends the background loop that
            // PlayBgSounds started.
            MigrationExt.BfSearch<SceneObject>(RootSceneObject, BG_SOUNDS).PostStateMachineEvent(DEFAULT_STATE);

            // The public result properties are set only here, after the delay, so callers read
            // valid values only once this task has completed.
            ProgressiveMultiplier = clickResult.ScatterInfos[selectedIndex].ProgressiveMultiplier;
            ProgressivePrize = clickResult.ProgressivePrize;
            WinAmount = _winAmount;
        }

        public override void ConfigurePopupComponents(SpinResult response)
        {
            _winAmount = response.minigamePoolSize;
            // Shows the pool size in the total-win text before a book is picked.
            MigrationExt.BfSearch<BitmapTextSceneObject>(RootSceneObject, TOTAL_WIN_TEXT).TextRenderer.Text = _winAmount.ToCommaSeparatedString();
        }

        private void SetButtonText(Button btn, string text)
        {
            // Every bitmap text under the button gets the same text.
            foreach (var textSceneObject in btn.FindByType<BitmapTextSceneObject>())
            {
                textSceneObject.TextRenderer.Text = text;
            }
        }
    }
}
