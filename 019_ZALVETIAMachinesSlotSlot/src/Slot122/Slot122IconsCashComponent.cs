/*
 * Keeps cash icons showing a value equal to the bet times a multiplier. Initialize builds one
 * value provider per cash icon, from the first icon model that has both static and animated
 * variants. It then subscribes to game initialisation and to the end of each spin request, and
 * both handlers refresh every value. ProcessEnvironment must run first, because Initialize reads
 * the icon models it stores.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot77;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122IconsCashComponent : EnvironmentComponent
    {
        private MultiEngineSlotParams _multiSlotParams;

        private ReadOnlyCollection<IIconModel> _iconModels;
        private Dictionary<int, JekyllsJackpotIconsValueProvider> _icons;

        private readonly List<int> _cashIcons;

        /// <summary>
        /// Indexed by the icon's position within whichever helper progressive list contains it.
        /// </summary>
        private readonly int[] multipliers = new int[] { 1, 2, 5, 10 };

        public Slot122IconsCashComponent(List<int> cashIcons)
        {
            _cashIcons = cashIcons;
        }

        public override void ProcessEnvironment()
        {
            var multiMachineEnvironment = MachineEnvironment as MultiEngineMachineEnvironment;
            _iconModels = multiMachineEnvironment.MultiIconModels;
            _multiSlotParams = multiMachineEnvironment.MultiSlotParams;
        }

        public override void Initialize()
        {
            _icons = new Dictionary<int, JekyllsJackpotIconsValueProvider>();
            for (int i = 0; i < _iconModels.Count; i++)
            {
                for (int j = 0; j < _cashIcons.Count; j++)
                {
                    var staticIcon = _iconModels[i].Icon(_cashIcons[j], false, 0);
                    var animIcon = _iconModels[i].Icon(_cashIcons[j], true, 0);

                    // Duplicate icon indexes are skipped, so the first engine whose model has both
                    // variants provides the icon.
                    if (staticIcon != null && animIcon != null && !_icons.ContainsKey(_cashIcons[j]))
                    {
                        _icons.Add(_cashIcons[j], new JekyllsJackpotIconsValueProvider(staticIcon, animIcon, MachineEnvironment.SlotParams.SceneVersion));
                    }
                }
            }

            // Subscription happens here rather than in Subscribe, and Unsubscribe removes both
            // handlers.
            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            GameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntered;
        }

        /// <summary>
        /// Searches four helper lists in a fixed order and uses the first hit. For example, an icon
        /// at index 2 of RightSlotProgressiveIcons that is absent from the earlier lists gets 5; an
        /// icon found in none of the lists gets 1.
        /// </summary>
        private int GetMultiplier(int icon)
        {
            int index = 0;

            index = Slot122Helper.LeftSlotProgressiveIcons.IndexOf(icon);
            if (index != -1)
            {
                return multipliers[index];
            }

            index = Slot122Helper.LeftSlotProgressiveEmptyIcons.IndexOf(icon);
            if (index != -1)
            {
                return multipliers[index];
            }

            index = Slot122Helper.RightSlotProgressiveIcons.IndexOf(icon);
            if (index != -1)
            {
                return multipliers[index];
            }

            index = Slot122Helper.RightSlotProgressiveEmptyIcons.IndexOf(icon);
            if (index != -1)
            {
                return multipliers[index];
            }

            return multipliers[0];
        }

        /// <summary>
        /// Bound to InitGame's ParamedEntering event; it sets the starting values, for example a
        /// bet value of 20 and multiplier 10 show 200.
        /// </summary>
        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            foreach (var icon in _icons)
            {
                icon.Value.SetValue(current.Bet.Value * GetMultiplier(icon.Key));
            }
        }

        /// <summary>
        /// Recomputes the values from the bet of each new response, so a bet change shows up once
        /// the request completes.
        /// </summary>
        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            foreach (var icon in _icons)
            {
                icon.Value.SetValue(current.Bet.Value * GetMultiplier(icon.Key));
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
                GameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntered;
            }

            base.Unsubscribe();
        }
    }
}
