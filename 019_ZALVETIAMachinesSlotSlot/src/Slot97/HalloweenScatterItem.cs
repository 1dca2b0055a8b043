/*
 * Wraps one pickable object of the scatter mini-game. It finds the object's "pick_bonus" button
 * and all of its "labels" children, and re-raises button clicks through Clicked with itself as the
 * sender. The owning scene drives its state machine in order: ToStart, then ToCycle, then
 * ToResult, then Hide.
 */
using System;
using System.Collections.Generic;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenScatterItem
    {
        private readonly SceneObject _scene;
        private readonly Button _button;
        private readonly List<SceneObject> _labels;

        /// <summary>
        /// The empty default handler lets Clicked be raised without a null check.
        /// </summary>
        public event Action<HalloweenScatterItem> Clicked = a => { };

        public HalloweenScatterItem(SceneObject scene)
        {
            _scene = scene;
            _button = scene.FindById<Button>("pick_bonus");
            _labels = scene.FindAllById<SceneObject>("labels");

            _button.Clicked += ButtonOnClicked;
        }

        private void ButtonOnClicked()
        {
            Clicked(this);
        }

        public void ToStart(int line)
        {
            // Labels return to "default" before the start state, so a name set by an earlier
            // ToResult is cleared.
            foreach (var label in _labels) label.PostStateMachineEvent("default");
            _scene.PostStateMachineEvent($"start_{line}");
        }

        public void ToCycle()
        {
            _scene.PostStateMachineEvent("cycle");
        }

        public void ToResult(bool isWin, int id)
        {
            var name = GetName(id);
            foreach (var label in _labels) label.PostStateMachineEvent(name);

            _scene.PostStateMachineEvent(isWin ? "win" : "dim");
        }

        public void Hide()
        {
            _scene.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Ids 0 to 2 map to label states; any other id falls back to "default", the same state
        /// ToStart resets labels to.
        /// </summary>
        private static string GetName(int id)
        {
            switch (id)
            {
                case 0: return "haunted_helper";
                case 1: return "sticky_pumpkin";
                case 2: return "magic_orb";
                default: return "default";
            }
        }
    }
}
