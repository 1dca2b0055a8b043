/*
 * Keeps the shared RobinHoodReelParams in step with the server: Character holds the active
 * character symbol and With2WildReels marks the two-wild free-spin mode. ProcessEnvironment sets
 * them once from the last spin result at load. The subscribed handlers refresh them after each
 * spin request, after game init, and on entering free spins. The character comes either from the
 * free-spin mode id or from the first character symbol found in the view reels.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    using EnvironmentComponents;

    internal class RobinHoodCharacterProviderComponent : EnvironmentComponent
    {
        private readonly List<int> _characters;
        private readonly RobinHoodReelParams _parameters;

        private LoadContext _loadContext;

        public RobinHoodCharacterProviderComponent(RobinHoodReelParams parameters)
        {
            _parameters = parameters;
            _characters = parameters.Characters;
        }

        public override void Load(LoadContext context)
        {
            _loadContext = context;
        }

        public override void ProcessEnvironment()
        {
            var spinResult = _loadContext.ResponseWrapper.GameResponse.lastSpinResult;

            // During free spins the mode id decides. Otherwise only Character is refreshed, and
            // With2WildReels keeps its current value.
            if (spinResult.freeSpins > 0)
            {
                // Mode ids wrap modulo With2WildModeId, so with 4 the two-wild mode 4 maps to
                // 0 and uses Marian.
                _parameters.Character = GetCharacter(spinResult.freeSpinModeId % _parameters.With2WildModeId);
                _parameters.With2WildReels = spinResult.freeSpinModeId == _parameters.With2WildModeId;
            }
            else
            {
                _parameters.Character = GetCharacter(spinResult.viewReels);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            GameStateMachine.InitGame.ParamedExited += MakeRequestOnParamedExited;
            GameStateMachine.FreeSpin.ParamedEntered += FreeSpinOnParamedEntered;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
                GameStateMachine.InitGame.ParamedExited -= MakeRequestOnParamedExited;
                GameStateMachine.FreeSpin.ParamedEntered -= FreeSpinOnParamedEntered;
            }
        }

        /// <summary>
        /// Refreshes both values. The flag is true only when the mode id equals With2WildModeId
        /// exactly.
        /// </summary>
        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            _parameters.Character = GetCharacter(current.ViewReels);
            _parameters.With2WildReels = current.freeSpinModeId == _parameters.With2WildModeId;
        }

        private void FreeSpinOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            _parameters.Character = GetCharacter(current.freeSpinModeId % _parameters.With2WildModeId);
            _parameters.With2WildReels = current.freeSpinModeId == _parameters.With2WildModeId;
        }

        /// <summary>
        /// Scans the columns in order and returns the first symbol listed in Characters. If no
        /// character is shown, the current Character is kept, so such a view never resets it.
        /// </summary>
        private int GetCharacter(List<List<int>> viewReels)
        {
            foreach (var column in viewReels)
                foreach (var i in column)
                {
                    if (_characters.Contains(i)) return i;
                }

            return _parameters.Character;
        }

        /// <summary>
        /// Mode ids 0 to 3 pick a fixed character, and any other id keeps the current one.
        /// </summary>
        private int GetCharacter(int freeSpinModeId)
        {
            switch (freeSpinModeId)
            {
                case 0:
                    return _parameters.Marian;
                case 1:
                    return _parameters.Robin;
                case 2:
                    return _parameters.Sheriff;
                case 3:
                    return _parameters.Tuck;
                default:
                    return _parameters.Character;
            }
        }
    }
}
