/*
 * Keeps the numbers drawn on cash icons in step with the current bet. Initialize builds one value
 * holder for each engine and cash icon, pairing it with that icon's position in the cash icon
 * list. The state machine's init-entry and request-exit events then push the value provider's
 * results into every holder.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot77;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>
    /// The values on the cash icons of the engines given (their still and animated icons), as the value provider gives
    /// them for the bet: drawn at the start and again after each spin's request.
    /// </summary>
    public class Slot137IconsCashComponent : EnvironmentComponent
    {
        private readonly Slot137IconsValueProvider _valueProvider;
        private readonly int[] _cashIcons;
        private readonly int[] _engines;
        /// <summary>
        /// One entry for each engine and cash icon: for example, 2 engines and 3 cash icons give 6
        /// entries, with indices 0, 1, 2 repeated for each engine.
        /// </summary>
        private readonly List<(int CashIconIndex, JekyllsJackpotIconsValueProvider Icon)> _icons = new List<(int, JekyllsJackpotIconsValueProvider)>();

        public Slot137IconsCashComponent(Slot137IconsValueProvider valueProvider, int[] cashIcons, int[] engines)
        {
            _valueProvider = valueProvider;
            _cashIcons = cashIcons;
            _engines = engines;
        }

        public override void Initialize()
        {
            // The cast requires a multi-engine environment; any other environment throws here.
            var iconModels = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiIconModels;
            foreach (var engine in _engines)
            {
                for (var i = 0; i < _cashIcons.Length; i++)
                {
                    var staticIcon = iconModels[engine].Icon(_cashIcons[i], false, 0);
                    var animIcon = iconModels[engine].Icon(_cashIcons[i], true, 0);
                    // The stored index is the position in _cashIcons, not the icon id, so the
                    // value provider always sees 0-based places.
                    _icons.Add((i, new JekyllsJackpotIconsValueProvider(staticIcon, animIcon, MachineEnvironment.SlotParams.SceneVersion)));
                }
            }

            // Both handlers read _icons, which is filled above, so the list must be built before
            // these subscriptions.
            GameStateMachine.InitGame.ParamedEntering += UpdateValues;
            GameStateMachine.MakeRequest.ParamedExited += UpdateValues;
        }

        public override void Unsubscribe()
        {
            // The guard skips event removal when no state machine is set, so Unsubscribe still
            // reaches the base call.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= UpdateValues;
                GameStateMachine.MakeRequest.ParamedExited -= UpdateValues;
            }

            base.Unsubscribe();
        }

        private void UpdateValues(SpinResponse current, SpinResponse previous)
        {
            foreach (var (cashIconIndex, icon) in _icons)
            {
                // Only the current response's bet is used, and previous is ignored; with bet 2 and
                // index 1 the provider gives 2 * (1 + 1) = 4.
                icon.SetValue(_valueProvider.GetValue(cashIconIndex, current.Bet.Value));
            }
        }
    }
}
