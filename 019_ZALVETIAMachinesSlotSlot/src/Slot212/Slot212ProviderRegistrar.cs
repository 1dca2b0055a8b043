/*
 * Registers this slot's converters from server messages to engine responses. The start-game and
 * spin converters are swapped for versions that fill in the scatter flag, and the dance-board
 * scatter mini-game message gets its own converter on top of the base scatter set.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212ProviderRegistrar : CommonProviderRegistrar
    {
        private readonly ICondition<SpinResponse> _scatterCondition;

        /// <summary>
        /// The one condition passed in is shared by both converters, so start-game and spin
        /// responses are judged by the same scatter rule.
        /// </summary>
        public Slot212ProviderRegistrar(ICondition<SpinResponse> scatterCondition)
        {
            _scatterCondition = scatterCondition;
        }

        protected override void RegisterStartGameProvider(IProviderFactory factory)
        {
            factory.Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
                new Slot212StartGameResponseProvider(_scatterCondition));
        }

        protected override void RegisterSpinProvider(IProviderFactory factory)
        {
            factory.Register<SpinGameResponse, SpinResponse>(new Slot212SpinResponseProvider(_scatterCondition));
        }

        protected override void RegisterScatterGameProvider(IProviderFactory factory)
        {
            base.RegisterScatterGameProvider(factory);

            factory.Register<DanceBoardScatterMiniGameMessage, DanceBoardScatterResponse>(
                new DanceBoardScatterResponseProvider());
        }
    }
}
