/*
 * Shows a scatter pick popup in which each button reveals a free-spin count.
 * ConfigurePopupComponents must run first; it stores the current free spins and writes them, with
 * the total win, into the popup texts. On a click, the chosen button shows "+N" and a particle
 * flies from it to the free-spin text. That text then shows the new sum. The finish sequence
 * reveals and dims every other button, then waits HIDE_POPUP_DELAY before returning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using Slots.Common.Machines;
using Slots.Common.API.Model.Machine;
using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

using ReelsEngine.V2ToV3Migration;
using MoveToObject = Evtero.Actions.Interval.MoveToObject;
namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    public class HalloweenPumpkinsMinigamePopup : ScatterMinigamePopup
    {
        /// <summary>
        /// Milliseconds, since it is used as DurationInMilliseconds.
        /// </summary>
        private const int FLY_DURATION = 650;
        private const int HIDE_POPUP_DELAY = 3000;
        
        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dim";
        private const string FLY_STATE = "on";
        private const string OFF_STATE = "off";

        private const string FLY_PARTICAL = "light";
        private const string TOTAL_WIN_TEXT = "total_win";
        private const string FREE_SPINS_TEXT = "fs_txt";
        private const string FLY_SOUND = "fly_sound";

        /// <summary>
        /// Read by the click handler as the starting count, so it is 0 if ConfigurePopupComponents
        /// has not run.
        /// </summary>
        private int _freeSpins;

        public HalloweenPumpkinsMinigamePopup(IResourceFactory resourceFactory, string scenePath,
            IScatterGameRequestor scatterGameRequest, SceneVersion version) 
            : base(resourceFactory, scenePath, scatterGameRequest, version)
        {
        }

        protected override async Task ProcessButtonClick(ScatterResponse result)
        {
            // The response entries must be in the same order as Buttons, since the pressed
            // button's position selects its entry.
            var freeSpinCount = result.ScatterInfos[Buttons.IndexOf(PressedButton)].FreeSpinCount;
            SetObjectText(PressedButton as SceneObject, $"+{freeSpinCount}");
            var particle = RootSceneObject.BfSearch<SceneObject>(FLY_PARTICAL);
            var freeSpinsObject = RootSceneObject.BfSearch<SceneObject>(FREE_SPINS_TEXT);
            // First() throws InvalidOperationException if no sound player sits under the fly_sound
            // object.
            var flySound = RootSceneObject.BfSearch<SceneObject>(FLY_SOUND).FindByType<SoundPlayerSceneObject>().First();
            
            // Awaited, so the flight starts only after this win-state call completes.
            await PressedButton.PostStateMachineEventAsync(WIN_STATE);
            var actions = new List<AbstractIntervalAction>();
            // A 10 ms move puts the particle on the pressed button, so the flight below starts
            // from there.
            actions.Add(new MoveToObject(particle, PressedButton as SceneObject) {DurationInMilliseconds = 10}.WithInterpolateFunction(Vector2D.LinearInterpolation));
            actions.Add(new FuncIntervalAction(() => { particle.PostStateMachineEvent(FLY_STATE); }));
            // Stopping before Play makes a sound that is still running start again from the
            // beginning.
            actions.Add(new FuncIntervalAction(flySound.Stop));
            actions.Add(new FuncIntervalAction(() => { flySound.Play(); }));
            actions.Add(new MoveToObject(particle, freeSpinsObject) {DurationInMilliseconds = FLY_DURATION}.WithInterpolateFunction(Vector2D.LinearInterpolation));
            actions.Add(new FuncIntervalAction(() => { particle.PostStateMachineEvent(OFF_STATE); }));
            actions.Add(new FuncIntervalAction(() =>
            {
                // Only the text changes and _freeSpins stays as it was; for example, 8 stored
                // spins and a pick of 5 display 13.
                SetObjectText(freeSpinsObject, StringFormater.StringSeparatedByCommaFromNumber(_freeSpins + freeSpinCount));
            }));
            
            await StartActionAsync(new SequenceInterval(actions));
        }

        protected override Task ProcessFinishSequence(ScatterResponse clickResult, int selectedIndex)
        {
            // Reveals every button except the selected one, which already shows its count.
            // ScatterInfos must have at least as many entries as Buttons.
            for (int i = 0; i < Buttons.Count; i++)
            {
                if (i != selectedIndex)
                {
                    SetObjectText(Buttons[i] as SceneObject, $"+{clickResult.ScatterInfos[i].FreeSpinCount}");
                    (Buttons[i] as SceneObject).PostStateMachineEvent(DIMMED_STATE);
                }
            }

            // Returns the timer task, so the caller waits out the delay before continuing.
            return GameTimer.Wait(HIDE_POPUP_DELAY);
        }

        public override void ConfigurePopupComponents(SpinResult response)
        {
            _freeSpins = response.freeSpins;
            SetObjectText(RootSceneObject.BfSearch<SceneObject>(FREE_SPINS_TEXT), StringFormater.StringSeparatedByCommaFromNumber(_freeSpins));
            SetObjectText(RootSceneObject.BfSearch<SceneObject>(TOTAL_WIN_TEXT), StringFormater.StringSeparatedByCommaFromNumber(response.freeSpinsAmount));
        }

        private void SetObjectText(SceneObject so, string text)
        {
            // Sets the same text on every bitmap text under the object, not only the first.
            foreach (var textObject in so.FindByType<BitmapTextSceneObject>())
            {
                textObject.TextRenderer.Text = text;
            }
        }
    }
}
