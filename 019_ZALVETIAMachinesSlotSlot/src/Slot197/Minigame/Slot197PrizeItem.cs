/*
 * Represents one prize cell of the minigame, bound to a scene object. It holds a state name and a
 * value, and writes the value in shortened form into every text field that the name convention
 * finds. It switches visuals by posting state-machine events built from State plus a convention
 * suffix. BindSceneObject must run before UpdateValue, since the text field list is null until
 * then. The visual methods do nothing while unbound, because the null-conditional call skips
 * evaluating its arguments.
 */
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Scene.V2;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    internal class Slot197PrizeItem
    {
        public string State { get; private set; }
        public long Value { get; private set; }
        public int Index { get; set; }
        public bool IsLast { get; set; }
        public bool IsWin { get; set; }

        private SceneObject _sceneObject;
        private IList<BitmapTextSceneObject> _textField;
        private IAutoPlayMiniGameNameConvention _names;

        public Slot197PrizeItem(string state, long value = 0)
        {
            State = state;
            Value = value;
        }

        public void BindSceneObject(SceneObject sceneObject, IAutoPlayMiniGameNameConvention names)
        {
            _names = names;
            _sceneObject = sceneObject;
            _textField = new List<BitmapTextSceneObject>();
            // Ids that match no text object are skipped, so a cell may have fewer fields than the
            // convention lists.
            foreach (var id in _names.TextFieldIds)
            {
                var textScene = _sceneObject.FindById<BitmapTextSceneObject>(id);
                if (textScene != null)
                    _textField.Add(textScene);
            }
            UpdateText();
        }

        public void UpdateValue(long value)
        {
            Value = value;
            UpdateText();
        }

        private void UpdateText()
        {
            foreach (var field in _textField)
            {
                field.TextRenderer.Text = Value.ToShortenedString();
            }
        }

        public void SetStatic()
        {
            // Each state has its own static, last and win events, named as State followed by the
            // convention's matching suffix.
            _sceneObject?.PostStateMachineEvent(State + _names.StaticSuffixId);
        }

        public void SetLast()
        {
            _sceneObject?.PostStateMachineEvent(State + _names.LastSuffixId);
        }

        public void SetWin()
        {
            _sceneObject?.PostStateMachineEvent(State + _names.WinSuffixId);
        }

        public void Hide()
        {
            // Hide and Reset post fixed event names that do not depend on State.
            _sceneObject?.PostStateMachineEvent("hide");
        }

        public void Reset()
        {
            _sceneObject?.PostStateMachineEvent("default");
        }
    }
}
