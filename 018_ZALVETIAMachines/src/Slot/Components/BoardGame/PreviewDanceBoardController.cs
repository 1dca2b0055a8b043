/*
 * Preview board controller that moves every chip's character straight to that chip's current
 * position. For each chip it gets the path length from the character's current index to the target
 * and takes that many steps at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class PreviewDanceBoardController : DanceBoardControllerBase<BetDanceBoardGameItem>
    {
        public PreviewDanceBoardController(
            IDanceBoardConfig config,
            IDanceBoardMapController map,
            IReadOnlyList<IDanceBoardCharacterController> characters)
            : base(config, map, characters)
        {
        }

        public override Task UpdateAsync(BetDanceBoardGameItem model, CancellationToken token = default(CancellationToken))
        {
            // The token is checked only here, so a cancel during the loop doesn't stop it.
            if (token.IsCancellationRequested)
                return Task.CompletedTask;

            foreach (ChipItem chip in model.ChipDanceBoardGameMessages)
            {
                // First throws when no character has the chip's id.
                IDanceBoardCharacterController character = Characters.First(i => i.Id == chip.ChipId);
                // The steps counted from the current index make the character land on the chip's
                // current position.
                int steps = Map.GetPathLength(character.CurrentPosition.Index, chip.currentPosition);
                character.MoveForward(steps);
            }

            return Task.CompletedTask;
        }
    }
}
