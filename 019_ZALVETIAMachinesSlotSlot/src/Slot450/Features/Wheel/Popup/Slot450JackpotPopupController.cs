/*
 * Turns the jackpot id the wheel reports into a queued jackpot popup, and works out jackpot
 * amounts both for that popup and for other callers. AddJackpotPopupAsync checks the id against
 * the type-to-id mapping and prices it through GetJackpotValue. It then puts a JackpotPopupDto on
 * the shared popup data queue, plays the social jackpot win for battle types and finally awaits
 * the popup. GetJackpotValue takes regular amounts from the jackpot panel data, scaled by the
 * multiplier, and the BATTLE amount from the current spin response. Both paths resolve the id to a
 * NamedJackpot through the same mapping lookup.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    public class Slot450JackpotPopupController
    {
        private readonly IJackpotPopupController _jackpotPopupController;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
        private readonly IJackpotPanelDataProvider _panelDataProvider;
        private readonly ISlot450WheelDataProvider _wheelDataProvider;
        private readonly ISocialJackpotItemController _socialJackpotController;
        /// <summary>
        /// Gives the current spin model; only its social jackpot data is read, and only for the
        /// BATTLE type.
        /// </summary>
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;

        public Slot450JackpotPopupController(IJackpotPopupController jackpotPopupController,
            JackpotPopupDataQueue jackpotPopupDataQueue,
            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            IJackpotPanelDataProvider panelDataProvider,
            ISlot450WheelDataProvider wheelDataProvider,
            ISocialJackpotItemController socialJackpotController,
            IResponseProvider<Slot450MaasSpinModel> responseProvider)
        {
            _jackpotPopupController = jackpotPopupController;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _typeToIdMappingConfig = typeToIdMappingConfig;
            _panelDataProvider = panelDataProvider;
            _wheelDataProvider = wheelDataProvider;
            _socialJackpotController = socialJackpotController;
            _responseProvider = responseProvider;
        }

        /// <summary>
        /// Does nothing when the won id is not a value of the mapping, so no data is queued and no
        /// popup opens. The DTO is queued before any awaiting, and for BATTLE and FULL_BATTLE the
        /// popup is shown only once the social jackpot win has finished playing.
        /// </summary>
        public async Task AddJackpotPopupAsync(CancellationToken token, int multiplier = 1)
        {
            var wonJackpotId = _wheelDataProvider.GetWonJackpotId();

            if (!_typeToIdMappingConfig.TypeToIdMapping.Values.Contains(wonJackpotId))
            {
                return;
            }

            var jackpotValue = GetJackpotValue(wonJackpotId, multiplier);

            var popupData = new JackpotPopupDto(wonJackpotId, multiplier, jackpotValue);

            _jackpotPopupDataQueue.Put(popupData);

            var jackpotType = GetNamedJackpotType(wonJackpotId);

            if (jackpotType == NamedJackpot.BATTLE || jackpotType == NamedJackpot.FULL_BATTLE)
            {
                await _socialJackpotController.PlayCurrentWinAsync(jackpotValue, token);
            }

            await _jackpotPopupController.ShowPopupAsync(token);
        }

        /// <summary>
        /// Only BATTLE is read from the spin response: it is the first social jackpot entry's
        /// JackpotWin cast to long, with the multiplier ignored, or 0 when the response has no
        /// social jackpot data. Every other type, FULL_BATTLE included, is the panel amount times
        /// the multiplier; for example an amount of 500 with multiplier 2 gives 1000.
        /// </summary>
        public long GetJackpotValue(int jackpotId, int multiplier = 1)
        {
            var namedJackpotType = GetNamedJackpotType(jackpotId);

            if (namedJackpotType != NamedJackpot.BATTLE)
            {
                return _panelDataProvider.GetDataForType(namedJackpotType).Amount * multiplier;
            }

            var data = _responseProvider.Current.SocialJackpot;
            if (data != null)
                return (long)data.SocialJackpots.First().JackpotWin;

            return 0;
        }

        /// <summary>
        /// An unmapped id (the wheel's -1 where it awarded no jackpot) gives None, which no panel item has:
        /// its amount is 0.
        /// </summary>
        private NamedJackpot GetNamedJackpotType(int jackpotId) =>
            _typeToIdMappingConfig.TypeToIdMapping.Where(p => p.Value == jackpotId).Select(p => p.Key).DefaultIfEmpty(NamedJackpot.None).First();
    }
}
