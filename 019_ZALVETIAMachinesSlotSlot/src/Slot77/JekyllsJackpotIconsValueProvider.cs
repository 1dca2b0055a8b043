using ContentSystem.Scenes;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The value a cash icon shows (122's bet-times-multiplier cash icons, 128's cash wins): written, comma
    /// separated, in every text of the icon's still and animated scenes (V2 or V3, as the slot's scenes are).
    /// </summary>
    public class JekyllsJackpotIconsValueProvider
    {
        private readonly GameComponent _staticIcon;
        private readonly GameComponent _animIcon;
        private readonly SceneVersion _sceneVersion;

        public JekyllsJackpotIconsValueProvider(GameComponent staticIcon, GameComponent animIcon, SceneVersion sceneVersion)
        {
            _staticIcon = staticIcon;
            _animIcon = animIcon;
            _sceneVersion = sceneVersion;
        }

        public void SetValue(double value)
        {
            var text = StringFormater.StringSeparatedByCommaFromNumber(value);
            SetText(_staticIcon, text);
            SetText(_animIcon, text);
        }

        private void SetText(GameComponent icon, string text)
        {
            if (icon == null)
            {
                return;
            }

            if (_sceneVersion == SceneVersion.V3)
            {
                icon.FindByType<BitmapTextNode>().ForEach(textNode => textNode.ChangeText(text));
            }
            else
            {
                icon.FindByType<BitmapTextSceneObject>().ForEach(textObject => textObject.ChangeText(text));
            }
        }
    }
}
