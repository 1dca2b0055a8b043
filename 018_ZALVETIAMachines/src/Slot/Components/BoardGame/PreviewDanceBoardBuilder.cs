using System.Linq;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Builds the board's preview in the slot's scene: the root its preview name convention names, its map and a
    /// character for each character node the convention numbers from 0 on (the number is the chip's id, as in the
    /// board's popup), standing on its chip's point (the first point for a chip the board does not hold).
    /// </summary>
    public class PreviewDanceBoardBuilder : IDanceBoardBuilder<BetDanceBoardGameItem>
    {
        private readonly IDanceBoardConfig _config;
        private readonly GameComponent _scene;

        public PreviewDanceBoardBuilder(IDanceBoardConfig config, GameComponent scene)
        {
            _config = config;
            _scene = scene;
        }

        public Task<IDanceBoardController<BetDanceBoardGameItem>> BuildAsync(BetDanceBoardGameItem model)
        {
            var nameConvention = _config.PreviewNameConvention;
            var board = _scene.FindById<AbstractNode>(nameConvention.RootBoardName);
            var map = new DanceBoardMapBuilder(board, _config, nameConvention).Build();
            var characters = board.GetAllChildByPattern<AbstractNode>(nameConvention.CharacterNamePattern).Select((node, id) =>
                (IDanceBoardCharacterController)new PreviewDanceBoardCharacterController(id, node, map, _config,
                    model.ChipDanceBoardGameMessages.FirstOrDefault(chip => chip.ChipId == id)?.currentPosition ?? 0)).ToList();
            return Task.FromResult<IDanceBoardController<BetDanceBoardGameItem>>(new PreviewDanceBoardController(_config, map, characters));
        }
    }
}
