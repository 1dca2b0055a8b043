/*
 * Runs a dance-board bonus round inside a popup. It shows the popup, then gives one turn to each
 * chip message with an available step, in ascending Priority order. Each turn finds the character
 * controller with the matching Id and has a turn processor play it with the popup's dice area and
 * dice button. Cancelling any turn closes the popup, sends SlotCanceled and ends the round.
 * Otherwise the popup closes after the last turn and a FeatureWon event is sent if any turn
 * returned a feature index of zero or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Scatter;
using JetBrains.Annotations;
using ReelsEngine;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
    public class Slot212DanceBoardController : DanceBoardControllerBase<BetDanceBoardGameItem>
    {
        [NotNull]
        private readonly SlotPopupController _popupController;

        [NotNull]
        private readonly Slot212DanceBoardPopup _popup;

        [NotNull]
        private readonly IMachineServiceFacade _serviceFacade;

        [NotNull]
        private readonly IEventAggregator _eventAggregator;

        [NotNull]
        private readonly IDanceBoardDiceArea<ISlot212Dice> _diceArea;

        [NotNull]
        private readonly ISlot212DiceButton _diceButton;

        [NotNull]
        private readonly ScatterRequestParamsBuilder _paramsBuilder;

        public Slot212DanceBoardController(
            [NotNull] IDanceBoardConfig config,
            [NotNull] Slot212DanceBoardPopup popup,
            [NotNull] IDanceBoardMapController map,
            [NotNull] IReadOnlyList<IDanceBoardCharacterController> characters,
            [NotNull] IMachineServiceFacade serviceFacade,
            [NotNull] IEventAggregator eventAggregator,
            [NotNull] ScatterRequestParamsBuilder paramsBuilder
        ) : base(config, map, characters)
        {
            _popup = popup;
            _serviceFacade = serviceFacade;
            _eventAggregator = eventAggregator;
            _paramsBuilder = paramsBuilder;
            // The dice area and dice button are read from the popup once, so every turn processor
            // created below shares the same instances.
            _diceArea = _popup.DiceArea;
            _diceButton = _popup.DiceButton;
            _popupController = new SlotPopupController(_eventAggregator);
        }

        public override async Task UpdateAsync(BetDanceBoardGameItem model, CancellationToken token = new CancellationToken())
        {
            _popupController.ShowAsyncV3(_popup);

            await _popup.ShowAsync();

            object winEvent = null;

            // Only chips with availableStep take a turn; OrderBy is stable, so chips with equal
            // Priority keep their message order, e.g. priorities 2, 1, 2 run the second chip, then
            // the first, then the third.
            foreach (var charModel in model.ChipDanceBoardGameMessages.Where(i => i.availableStep).OrderBy(i => i.Priority))
            {
                // First throws InvalidOperationException if no character has the chip's Id.
                var controller = Characters.First(i => i.Id == charModel.ChipId);

                // The processor is given the popup's cancellation token, not this method's token
                // parameter.
                var turnProcessor = new Slot212DanceBoardTurnProcessor(_serviceFacade, _paramsBuilder, Map, controller, _diceArea, Config, _diceButton,
                    charModel, _popup.CancellationToken);

                int featureIndex;

                try
                {
                    featureIndex = await turnProcessor.ProcessAsync();
                }
                catch (OperationCanceledException)
                {
                    // A cancelled turn ends the whole round, so no FeatureWon is sent even if an
                    // earlier turn won; the finally block still disposes the processor before the
                    // return.
                    _popup.Close();
                    _eventAggregator.SendMessage<SlotEvents.SlotCanceled>();
                    return;
                }
                finally
                {
                    turnProcessor.Dispose();
                }

                // A negative index means the turn won nothing; a later win overwrites an earlier
                // one, so results 3, -1, 5 send FeatureWon(5).
                if (featureIndex >= 0)
                {
                    winEvent = new DanceBoardEvents.FeatureWon(featureIndex);
                }
            }

            // The popup is closed before the win event goes out.
            _popup.Close();

            if (winEvent == null)
            {
                return;
            }

            _eventAggregator.SendMessage<object>(winEvent);
        }
    }
}
