using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Jackpots
{
    /// <summary>
    /// The family's won jackpots (as 450's controller; Slot414's re-spins' flows use it): a
    /// jackpot's value as its panel shows it, and its popup queued and shown for a jackpot's id.
    /// </summary>
    public class Slot367JackpotPopupController
    {
        private readonly IJackpotPopupController _jackpotPopupController;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
        private readonly IJackpotPanelDataProvider _panelDataProvider;

        public Slot367JackpotPopupController(IJackpotPopupController jackpotPopupController,
            JackpotPopupDataQueue jackpotPopupDataQueue,
            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            IJackpotPanelDataProvider panelDataProvider)
        {
            _jackpotPopupController = jackpotPopupController;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _typeToIdMappingConfig = typeToIdMappingConfig;
            _panelDataProvider = panelDataProvider;
        }

        /// <summary>Shows the popup of a won jackpot; an id of no jackpot of the machine shows none.</summary>
        public Task AddJackpotPopupAsync(int jackpotId, CancellationToken token)
        {
            if (!_typeToIdMappingConfig.TypeToIdMapping.Values.Contains(jackpotId))
            {
                return Task.CompletedTask;
            }

            _jackpotPopupDataQueue.Put(new JackpotPopupDto(jackpotId, 1, GetJackpotValue(jackpotId)));
            return _jackpotPopupController.ShowPopupAsync(token);
        }

        /// <summary>The value the jackpot's panel shows for its id.</summary>
        public long GetJackpotValue(int jackpotId)
        {
            var type = _typeToIdMappingConfig.TypeToIdMapping.FirstOrDefault(p => p.Value == jackpotId).Key;
            return _panelDataProvider.GetDataForType(type).Amount;
        }
    }
}
