/*
 * Builds one value provider per reel cell for icon 20 and, after each spin request exits, writes
 * each fast cash line's win amount to the provider at that line's cell. Load stores the slot
 * params and reels game and ProcessEnvironment takes the icon model, and Initialize needs all of
 * them to size the array as columns times rows. IsFastCashLine, meaning line id 0 with exactly one
 * icon, is also used by Slot128SlotGame.
 */
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot77;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    internal class Slot128FastCashComponent : EnvironmentComponent
    {
        private IGraphicsSlotParams _slotParams;
        private ReelsEngine.IIconModel _iconModel;
        private JekyllsJackpotIconsValueProvider[] _icons;

        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;

        public override void Load(LoadContext context)
        {
            _slotParams = context.SlotParams;
            _reelsGame = context.ReelsGame;
        }

        public override void ProcessEnvironment()
        {
            _iconModel = ((GameEnvironment) MachineEnvironment).IconModel;
        }

        public override void Initialize()
        {
            _icons = new JekyllsJackpotIconsValueProvider[_slotParams.SlotColumns*_slotParams.SlotRows];
            for (var index = 0; index < _icons.Length; index++)
            {
                // The reel used is the cell index modulo SlotColumns; with 6 columns, index 13
                // gets reel 1's static and animated icon 20.
                var list = index%_slotParams.SlotColumns;
                _icons[index] = new JekyllsJackpotIconsValueProvider(_iconModel.Icon(20, false, list) as Evtero.Scene.V2.SceneObject, _iconModel.Icon(20, true, list) as Evtero.Scene.V2.SceneObject, ContentSystem.Scenes.SceneVersion.V2);
            }

            SubscribeEvents();
        }

        private void MakeRequestOnParamedExited()
        {
            var winLines = SpinResult.winLines.Where(IsFastCashLine);
            foreach (var winLineResult in winLines)
            {
                // The single icon entry of a fast cash line serves as the cell index into _icons.
                _icons[winLineResult.icons[0]].SetValue(winLineResult.winAmount);
            }
        }

        protected virtual void SubscribeEvents()
        {
            _reelsGame.GameLogic.MakeRequest.Exited += MakeRequestOnParamedExited;
        }

        public override void Unsubscribe()
        {
            // GameLogic may already be null at teardown, in which case unsubscribing is skipped.
            if (_reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Exited -= MakeRequestOnParamedExited;
            }
        }

        public static bool IsFastCashLine(Slots.Common.API.Model.Machine.WinLineResult line)
        {
            return line.lineId == 0 && line.icons.Count == 1;
        }
    }
}
