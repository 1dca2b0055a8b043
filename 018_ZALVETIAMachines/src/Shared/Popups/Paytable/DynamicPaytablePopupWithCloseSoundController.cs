using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Popups.Paytable
{
    /// <summary>
    /// The paytable whose pages' arrows play their sound (TPopup names the arrows and their sound) and whose closing
    /// plays the close sound, each a sound node of the slot's sounds scene played by its "sound" event.
    /// </summary>
    public class DynamicPaytablePopupWithCloseSoundController<TPopup> : PaytablePopupController
        where TPopup : DynamicPaytablePopupWithArrowSounds, new()
    {
        private readonly TPopup _popupSounds = new TPopup();
        private GameComponent _soundsScene;

        protected override void OnLoaded(LoadContext context, GameComponent popup)
        {
            _soundsScene = context.SoundsScene;
            foreach (var arrow in _popupSounds.ArrowButtonNames)
            {
                popup.BfSearch<GameComponent>(arrow)?.SubscribeOnClicked(() => PlaySound(_popupSounds.ArrowSoundId));
            }
        }

        public override async Task ShowAsync(LoadContext context, CancellationToken token)
        {
            await base.ShowAsync(context, token);
            PlaySound(_popupSounds.CloseSoundId);
        }

        private void PlaySound(string soundId)
        {
            _soundsScene?.BfSearch<ControlNode>(soundId)?.PostStateMachineEvent("sound");
        }
    }

    /// <summary>The dynamic paytable's arrows (its pages' buttons) and the sounds its arrows and its closing play.</summary>
    public class DynamicPaytablePopupWithArrowSounds
    {
        public virtual string[] ArrowButtonNames { get; } = { "arrow_left.button", "arrow_right.button" };

        public virtual string ArrowSoundId => "paytable_arrow";

        public virtual string CloseSoundId => "paytable_close";
    }
}
